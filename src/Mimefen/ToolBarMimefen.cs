/*
 * A user control with a strip of eleven image-only buttons that perform no work themselves. Each
 * click forwards a command to a native parent window. Every handler sends message 1029 to Papa's
 * m_hWnd, with lParam 0 and a wParam that names the button. The codes run from 1 for Save to 11
 * for MapEdition, in the same order the buttons are added to the strip. The owner must set Papa
 * before any button can be clicked, because the constructor stores null and each handler
 * dereferences it.
 */
namespace Mimefen
{
    public class ToolBarMimefen : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Native window that receives every button command; only its m_hWnd is read, on each
        /// click.
        /// </summary>
        public unsafe CWnd* Papa;
        public System.Windows.Forms.ToolStrip toolStrip1;
        public System.Windows.Forms.ToolStripButton buttonTrails;
        public System.Windows.Forms.ToolStripButton buttonSave;
        public System.Windows.Forms.ToolStripButton buttonImport;
        public System.Windows.Forms.ToolStripButton buttonExport;
        public System.Windows.Forms.ToolStripButton buttonChangeData;
        public System.Windows.Forms.ToolStripButton buttonTrackPoints;
        public System.Windows.Forms.ToolStripButton buttonWayPoints;
        public System.Windows.Forms.ToolStripButton buttonCapture;
        public System.Windows.Forms.ToolStripButton buttonViewer;
        public System.Windows.Forms.ToolStripButton buttonProfile;
        public System.Windows.Forms.ToolStripButton buttonMapEdition;
        private System.ComponentModel.Container components = null;

        public unsafe ToolBarMimefen()
        {
            Papa = null;
            InitializeComponent();
        }

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!(components is null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
            return;
        }

        /// <summary>
        /// Each button image is loaded from resources by the key "&lt;button name&gt;.Image", so
        /// renaming a button means renaming its resource too. Because AllowItemReorder is on, the
        /// user can drag buttons around, but each button keeps its own code, since the code is
        /// fixed in its handler.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolBarMimefen));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.buttonSave = new System.Windows.Forms.ToolStripButton();
            this.buttonImport = new System.Windows.Forms.ToolStripButton();
            this.buttonExport = new System.Windows.Forms.ToolStripButton();
            this.buttonChangeData = new System.Windows.Forms.ToolStripButton();
            this.buttonTrails = new System.Windows.Forms.ToolStripButton();
            this.buttonTrackPoints = new System.Windows.Forms.ToolStripButton();
            this.buttonWayPoints = new System.Windows.Forms.ToolStripButton();
            this.buttonCapture = new System.Windows.Forms.ToolStripButton();
            this.buttonViewer = new System.Windows.Forms.ToolStripButton();
            this.buttonProfile = new System.Windows.Forms.ToolStripButton();
            this.buttonMapEdition = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.toolStrip1.AllowItemReorder = true;
            this.toolStrip1.AllowMerge = false;
            this.toolStrip1.BackColor = System.Drawing.Color.White;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(60, 60);
            this.toolStrip1.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonSave,
            this.buttonImport,
            this.buttonExport,
            this.buttonChangeData,
            this.buttonTrails,
            this.buttonTrackPoints,
            this.buttonWayPoints,
            this.buttonCapture,
            this.buttonViewer,
            this.buttonProfile,
            this.buttonMapEdition});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(680, 48);
            this.toolStrip1.TabIndex = 6;
            this.toolStrip1.Text = "ToolStrip1";
            // 
            // buttonSave
            // 
            this.buttonSave.AutoSize = false;
            this.buttonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonSave.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonSave.ForeColor = System.Drawing.Color.White;
            this.buttonSave.Image = (System.Drawing.Image)resources.GetObject("buttonSave.Image");
            this.buttonSave.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(59, 45);
            this.buttonSave.Text = "Create";
            this.buttonSave.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonSave.ToolTipText = "Save trail file";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.AutoSize = false;
            this.buttonImport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonImport.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonImport.ForeColor = System.Drawing.Color.Red;
            this.buttonImport.Image = (System.Drawing.Image)resources.GetObject("buttonImport.Image");
            this.buttonImport.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(59, 45);
            this.buttonImport.Text = "Create";
            this.buttonImport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonImport.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonImport.ToolTipText = "Import";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.AutoSize = false;
            this.buttonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonExport.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonExport.ForeColor = System.Drawing.Color.Red;
            this.buttonExport.Image = (System.Drawing.Image)resources.GetObject("buttonExport.Image");
            this.buttonExport.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(59, 45);
            this.buttonExport.Text = "Create";
            this.buttonExport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonExport.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonExport.ToolTipText = "Export";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonChangeData
            // 
            this.buttonChangeData.AutoSize = false;
            this.buttonChangeData.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonChangeData.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonChangeData.ForeColor = System.Drawing.Color.Red;
            this.buttonChangeData.Image = (System.Drawing.Image)resources.GetObject("buttonChangeData.Image");
            this.buttonChangeData.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonChangeData.Name = "buttonChangeData";
            this.buttonChangeData.Size = new System.Drawing.Size(59, 45);
            this.buttonChangeData.Text = "Create";
            this.buttonChangeData.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonChangeData.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonChangeData.ToolTipText = "Change data in the rows selected";
            this.buttonChangeData.Click += new System.EventHandler(this.buttonChangeData_Click);
            // 
            // buttonTrails
            // 
            this.buttonTrails.AutoSize = false;
            this.buttonTrails.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonTrails.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonTrails.ForeColor = System.Drawing.Color.Red;
            this.buttonTrails.Image = (System.Drawing.Image)resources.GetObject("buttonTrails.Image");
            this.buttonTrails.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonTrails.Name = "buttonTrails";
            this.buttonTrails.Size = new System.Drawing.Size(59, 45);
            this.buttonTrails.Text = "Create";
            this.buttonTrails.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonTrails.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonTrails.ToolTipText = "Select all trails";
            this.buttonTrails.Click += new System.EventHandler(this.buttonTrails_Click);
            // 
            // buttonTrackPoints
            // 
            this.buttonTrackPoints.AutoSize = false;
            this.buttonTrackPoints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonTrackPoints.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonTrackPoints.ForeColor = System.Drawing.Color.Red;
            this.buttonTrackPoints.Image = (System.Drawing.Image)resources.GetObject("buttonTrackPoints.Image");
            this.buttonTrackPoints.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonTrackPoints.Name = "buttonTrackPoints";
            this.buttonTrackPoints.Size = new System.Drawing.Size(59, 45);
            this.buttonTrackPoints.Text = "Create";
            this.buttonTrackPoints.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonTrackPoints.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonTrackPoints.ToolTipText = "Select all Track Points";
            this.buttonTrackPoints.Click += new System.EventHandler(this.buttonTrackPoints_Click);
            // 
            // buttonWayPoints
            // 
            this.buttonWayPoints.AutoSize = false;
            this.buttonWayPoints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonWayPoints.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonWayPoints.ForeColor = System.Drawing.Color.Red;
            this.buttonWayPoints.Image = (System.Drawing.Image)resources.GetObject("buttonWayPoints.Image");
            this.buttonWayPoints.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonWayPoints.Name = "buttonWayPoints";
            this.buttonWayPoints.Size = new System.Drawing.Size(59, 45);
            this.buttonWayPoints.Text = "Create";
            this.buttonWayPoints.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonWayPoints.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonWayPoints.ToolTipText = "Select all Way Points";
            this.buttonWayPoints.Click += new System.EventHandler(this.buttonWayPoints_Click);
            // 
            // buttonCapture
            // 
            this.buttonCapture.AutoSize = false;
            this.buttonCapture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonCapture.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonCapture.ForeColor = System.Drawing.Color.Red;
            this.buttonCapture.Image = (System.Drawing.Image)resources.GetObject("buttonCapture.Image");
            this.buttonCapture.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.buttonCapture.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonCapture.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonCapture.Name = "buttonCapture";
            this.buttonCapture.Size = new System.Drawing.Size(58, 45);
            this.buttonCapture.Text = "Create";
            this.buttonCapture.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonCapture.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonCapture.ToolTipText = "Capture map graphic";
            this.buttonCapture.Click += new System.EventHandler(this.buttonCapture_Click);
            // 
            // buttonViewer
            // 
            this.buttonViewer.AutoSize = false;
            this.buttonViewer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonViewer.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonViewer.ForeColor = System.Drawing.Color.Red;
            this.buttonViewer.Image = (System.Drawing.Image)resources.GetObject("buttonViewer.Image");
            this.buttonViewer.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonViewer.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonViewer.Name = "buttonViewer";
            this.buttonViewer.Size = new System.Drawing.Size(59, 45);
            this.buttonViewer.Text = "Create";
            this.buttonViewer.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonViewer.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonViewer.ToolTipText = "Images viewer";
            this.buttonViewer.Click += new System.EventHandler(this.buttonViewer_Click);
            // 
            // buttonProfile
            // 
            this.buttonProfile.AutoSize = false;
            this.buttonProfile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonProfile.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonProfile.ForeColor = System.Drawing.Color.Red;
            this.buttonProfile.Image = (System.Drawing.Image)resources.GetObject("buttonProfile.Image");
            this.buttonProfile.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonProfile.Name = "buttonProfile";
            this.buttonProfile.Size = new System.Drawing.Size(59, 45);
            this.buttonProfile.Text = "Create";
            this.buttonProfile.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonProfile.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonProfile.ToolTipText = "Longitudinal profile";
            this.buttonProfile.Click += new System.EventHandler(this.buttonProfile_Click);
            // 
            // buttonMapEdition
            // 
            this.buttonMapEdition.AutoSize = false;
            this.buttonMapEdition.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonMapEdition.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)(0));
            this.buttonMapEdition.ForeColor = System.Drawing.Color.Red;
            this.buttonMapEdition.Image = (System.Drawing.Image)resources.GetObject("buttonMapEdition.Image");
            this.buttonMapEdition.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonMapEdition.Name = "buttonMapEdition";
            this.buttonMapEdition.Size = new System.Drawing.Size(59, 45);
            this.buttonMapEdition.Text = "Create";
            this.buttonMapEdition.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonMapEdition.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonMapEdition.ToolTipText = "Edition toolbar";
            this.buttonMapEdition.Click += new System.EventHandler(this.buttonMapEdition_Click);
            // 
            // ToolBarMimefen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip1);
            this.Name = "ToolBarMimefen";
            this.Size = new System.Drawing.Size(663, 50);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Botón de grabar un fichero
        private unsafe void buttonSave_Click(object sender, System.EventArgs e)
        {
            // SendMessageW is synchronous, so this click returns only after the parent window has
            // handled command 1.
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 1u, 0);
        }

        // Botón de importar
        private unsafe void buttonImport_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 2u, 0);
        }

        // Botón de exportar
        private unsafe void buttonExport_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 3u, 0);
        }

        // Botón de cambiar datos en las filas seleccionadas
        private unsafe void buttonChangeData_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 4u, 0);
        }

        // Botón de seleccionar todas las rutas
        private unsafe void buttonTrails_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 5u, 0);
        }

        // Botón de seleccionar todos los Track Points
        private unsafe void buttonTrackPoints_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 6u, 0);
        }

        // Botón de seleccionar todos los Way Points
        private unsafe void buttonWayPoints_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 7u, 0);
        }

        // Botón de capturar la imagen del mapa
        private unsafe void buttonCapture_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 8u, 0);
        }

        // Botón del visor de imágenes
        private unsafe void buttonViewer_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 9u, 0);
        }

        // Botón del perfil longitudinal
        private unsafe void buttonProfile_Click(object sender, System.EventArgs e)
        {
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 10u, 0);
        }

        // Botón de la barra de edición
        private unsafe void buttonMapEdition_Click(object sender, System.EventArgs e)
        {
            // Code 11 closes the sequence; it matches this button's last place in the AddRange
            // list.
            Module1.SendMessageW(Papa->m_hWnd, 1029u, 11u, 0);
        }
    }

}
