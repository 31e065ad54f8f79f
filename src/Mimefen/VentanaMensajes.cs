/*
 * A fixed-size dialog centred on screen. A bold title sits over a read-only text box that scrolls
 * vertically. The one OK button is both the accept and the cancel button, so Enter and Esc both
 * close it with DialogResult.OK when it is shown modally.
 */
namespace Mimefen {
    // The window of the message dialog CLibMensajes: its title (control 51301) and text (control 51300).
    public class VentanaMensajes : System.Windows.Forms.Form {
        public System.Windows.Forms.Label labelTitulo;
        public System.Windows.Forms.TextBox textBoxMensaje;
        public System.Windows.Forms.Button buttonAceptar;
        private System.ComponentModel.Container components = null;

        public VentanaMensajes() {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.labelTitulo = new System.Windows.Forms.Label();
            this.textBoxMensaje = new System.Windows.Forms.TextBox();
            this.buttonAceptar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.labelTitulo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelTitulo.Location = new System.Drawing.Point(12, 12);
            this.labelTitulo.Name = "labelTitulo";
            this.labelTitulo.Size = new System.Drawing.Size(400, 20);
            this.labelTitulo.TabIndex = 0;
            this.labelTitulo.Tag = 51301;
            this.textBoxMensaje.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxMensaje.Location = new System.Drawing.Point(12, 38);
            this.textBoxMensaje.MaxLength = 500;
            this.textBoxMensaje.Multiline = true;
            this.textBoxMensaje.Name = "textBoxMensaje";
            this.textBoxMensaje.ReadOnly = true;
            this.textBoxMensaje.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMensaje.Size = new System.Drawing.Size(400, 96);
            this.textBoxMensaje.TabIndex = 1;
            this.textBoxMensaje.TabStop = false;
            this.textBoxMensaje.Tag = 51300;
            this.buttonAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAceptar.Location = new System.Drawing.Point(337, 144);
            this.buttonAceptar.Name = "buttonAceptar";
            this.buttonAceptar.Size = new System.Drawing.Size(75, 23);
            this.buttonAceptar.TabIndex = 2;
            this.buttonAceptar.Text = "OK";
            this.AcceptButton = this.buttonAceptar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonAceptar;
            this.ClientSize = new System.Drawing.Size(424, 179);
            this.Controls.Add(this.labelTitulo);
            this.Controls.Add(this.textBoxMensaje);
            this.Controls.Add(this.buttonAceptar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VentanaMensajes";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mimefen";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
