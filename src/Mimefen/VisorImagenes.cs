/*
 * A resizable window that shows one photo, zoomed to fit on black, above a strip docked at the
 * bottom. The strip holds Previous, Next and Delete buttons and a label that stretches with the
 * width and ends in an ellipsis. The buttons only pass dlg on to Module1, so dlg must be set
 * before the window is used.
 */
namespace Mimefen {
    // The images viewer (AbrirCerrarVisor): the active photo of the table's active trail or waypoint, with previous, next,
    // delete and "n of total"; Module1.MostrarVisor fills it.
    public unsafe class VisorImagenes : System.Windows.Forms.Form {
        internal CMimefenDlg* dlg;
        public System.Windows.Forms.PictureBox pictureBoxFoto;
        public System.Windows.Forms.Panel panelBotones;
        public System.Windows.Forms.Button buttonAnterior;
        public System.Windows.Forms.Button buttonSiguiente;
        public System.Windows.Forms.Button buttonBorrar;
        public System.Windows.Forms.Label labelNumero;

        public VisorImagenes() {
            this.InitializeComponent();
        }

        private void buttonAnterior_Click(object sender, System.EventArgs e) => Module1.PasarFoto(dlg, false);

        private void buttonSiguiente_Click(object sender, System.EventArgs e) => Module1.PasarFoto(dlg, true);

        private void buttonBorrar_Click(object sender, System.EventArgs e) => Module1.BorrarFoto(dlg);

        /// <summary>
        /// Unchecks the toolbar's viewer button so the toolbar matches the closed window.
        /// </summary>
        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e) {
            Module1.GetControl((CWinFormsControl_ToolBarMimefen*)((byte*)dlg + 1380)).buttonViewer.Checked = false;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The form owns the image it shows and disposes it along with itself.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && pictureBoxFoto.Image != null) {
                pictureBoxFoto.Image.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.pictureBoxFoto = new System.Windows.Forms.PictureBox();
            this.panelBotones = new System.Windows.Forms.Panel();
            this.buttonAnterior = new System.Windows.Forms.Button();
            this.buttonSiguiente = new System.Windows.Forms.Button();
            this.buttonBorrar = new System.Windows.Forms.Button();
            this.labelNumero = new System.Windows.Forms.Label();
            this.panelBotones.SuspendLayout();
            this.SuspendLayout();
            this.panelBotones.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBotones.Name = "panelBotones";
            this.panelBotones.Size = new System.Drawing.Size(420, 35);
            this.pictureBoxFoto.BackColor = System.Drawing.Color.Black;
            this.pictureBoxFoto.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxFoto.Name = "pictureBoxFoto";
            this.pictureBoxFoto.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.buttonAnterior.Location = new System.Drawing.Point(6, 6);
            this.buttonAnterior.Name = "buttonAnterior";
            this.buttonAnterior.Size = new System.Drawing.Size(70, 23);
            this.buttonAnterior.Text = "< Previous";
            this.buttonAnterior.Click += new System.EventHandler(this.buttonAnterior_Click);
            this.buttonSiguiente.Location = new System.Drawing.Point(80, 6);
            this.buttonSiguiente.Name = "buttonSiguiente";
            this.buttonSiguiente.Size = new System.Drawing.Size(70, 23);
            this.buttonSiguiente.Text = "Next >";
            this.buttonSiguiente.Click += new System.EventHandler(this.buttonSiguiente_Click);
            this.buttonBorrar.Location = new System.Drawing.Point(154, 6);
            this.buttonBorrar.Name = "buttonBorrar";
            this.buttonBorrar.Size = new System.Drawing.Size(60, 23);
            this.buttonBorrar.Text = "Delete";
            this.buttonBorrar.Click += new System.EventHandler(this.buttonBorrar_Click);
            this.labelNumero.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
            this.labelNumero.AutoEllipsis = true;
            this.labelNumero.Location = new System.Drawing.Point(220, 10);
            this.labelNumero.Name = "labelNumero";
            this.labelNumero.Size = new System.Drawing.Size(194, 18);
            this.panelBotones.Controls.Add(this.buttonAnterior);
            this.panelBotones.Controls.Add(this.buttonSiguiente);
            this.panelBotones.Controls.Add(this.buttonBorrar);
            this.panelBotones.Controls.Add(this.labelNumero);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 360);
            this.Controls.Add(this.pictureBoxFoto);
            this.Controls.Add(this.panelBotones);
            this.MinimizeBox = false;
            this.Name = "VisorImagenes";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(620, 120);
            this.Text = "Images viewer";
            this.panelBotones.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
