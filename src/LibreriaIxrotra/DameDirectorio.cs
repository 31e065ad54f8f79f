/*
 * A user control that wraps a FolderBrowserDialog so a caller can ask the user for a folder in one
 * call. The constructor builds the dialog through InitializeComponent. SeleccionarDirectorio
 * presets the prompt text and starting folder, shows the dialog modally and returns the chosen
 * path. Any result other than OK gives an empty string.
 */
namespace LibreriaIxrotra {
    // Librería para elegir un directorio
    public class DameDirectorio : System.Windows.Forms.UserControl {
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.ComponentModel.Container components = null;
        public DameDirectorio() {
            try
            {
                this.InitializeComponent();
            }
            catch
            {
                // If component setup throws, the control is disposed before the exception is
                // rethrown, so no half-built control stays alive.
                base.Dispose(true);
                throw;
            }
        }

        // Función para que el usuario pueda elegir un directorio
        public string SeleccionarDirectorio(string descripcion, string dirActivo) {
            folderBrowserDialog1.Description = descripcion;
            folderBrowserDialog1.SelectedPath = dirActivo;
            var resultado = folderBrowserDialog1.ShowDialog();
            if (resultado != System.Windows.Forms.DialogResult.OK) {
                return "";
            }
            else {
                return folderBrowserDialog1.SelectedPath;
            }
        }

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
        }

        private void InitializeComponent()
        {
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // DameDirectorio
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DameDirectorio";
            this.ResumeLayout(false);
        }
    }
}
