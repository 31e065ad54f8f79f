/*
 * A WinForms user control that shows a flow-laid toolstrip of thirteen fixed-size image buttons.
 * Each button click sends window message 1028 to a handle read from the object Abuelo points to.
 * The wParam is a per-button code from 1 to 13 and lParam is 0. When the mouse enters the strip,
 * Papa is passed to Module1.SetFocus.
 */
namespace Mimefen {
    public class ToolBarEditTrails : System.Windows.Forms.UserControl {
        /// <summary>
        /// Each click reads an int at byte offset 32 of this object as the message target, so it
        /// must point to a valid object whenever a button can be clicked.
        /// </summary>
        public unsafe CWnd* Abuelo;
        public unsafe CWnd* Papa;
        public System.Windows.Forms.ToolStrip toolStrip1;
        public System.Windows.Forms.ToolStripButton buttonCreate;
        public System.Windows.Forms.ToolStripButton buttonSeleccionar;
        public System.Windows.Forms.ToolStripButton buttonMoveVertex;
        public System.Windows.Forms.ToolStripButton buttonWaypoint;
        public System.Windows.Forms.ToolStripButton buttonDeleteWayPoint;
        public System.Windows.Forms.ToolStripButton buttonDelete;
        public System.Windows.Forms.ToolStripButton buttonPrevious;
        public System.Windows.Forms.ToolStripButton buttonNext;
        public System.Windows.Forms.ToolStripButton buttonMove;
        public System.Windows.Forms.ToolStripButton buttonInvert;
        public System.Windows.Forms.ToolStripButton buttonBreak;
        public System.Windows.Forms.ToolStripButton buttonJoin;
        public System.Windows.Forms.ToolStripButton buttonExit;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Both pointers start null. InitializeComponent only wires the handlers that read them
        /// later.
        /// </summary>
        public unsafe ToolBarEditTrails() {
            Abuelo = null;
            Papa = null;
            this.InitializeComponent();
        }

        private void DisposeComponents()  {
            var container1 = components;
            if (container1 != null) {
                ((System.IDisposable)container1).Dispose();
            }

        }

        /// <summary>
        /// Layout is suspended while items are added and resumed once at the end. The AddRange
        /// order sets the on-screen order and matches codes 1 to 13. Each image is loaded under the
        /// key "&lt;button name&gt;.Image", so renaming a button needs a matching resource key.
        /// AutoSize false keeps every button at 35 by 35.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolBarEditTrails));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.buttonCreate = new System.Windows.Forms.ToolStripButton();
            this.buttonSeleccionar = new System.Windows.Forms.ToolStripButton();
            this.buttonMoveVertex = new System.Windows.Forms.ToolStripButton();
            this.buttonWaypoint = new System.Windows.Forms.ToolStripButton();
            this.buttonDeleteWayPoint = new System.Windows.Forms.ToolStripButton();
            this.buttonDelete = new System.Windows.Forms.ToolStripButton();
            this.buttonPrevious = new System.Windows.Forms.ToolStripButton();
            this.buttonNext = new System.Windows.Forms.ToolStripButton();
            this.buttonMove = new System.Windows.Forms.ToolStripButton();
            this.buttonInvert = new System.Windows.Forms.ToolStripButton();
            this.buttonBreak = new System.Windows.Forms.ToolStripButton();
            this.buttonJoin = new System.Windows.Forms.ToolStripButton();
            this.buttonExit = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            this.toolStrip1.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.toolStrip1.AllowItemReorder = true;
            this.toolStrip1.AllowMerge = false;
            this.toolStrip1.BackColor = System.Drawing.Color.White;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.buttonCreate,
                this.buttonSeleccionar,
                this.buttonMoveVertex,
                this.buttonWaypoint,
                this.buttonDeleteWayPoint,
                this.buttonDelete,
                this.buttonPrevious,
                this.buttonNext,
                this.buttonMove,
                this.buttonInvert,
                this.buttonBreak,
                this.buttonJoin,
                this.buttonExit
            });
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Location = new System.Drawing.Point( 0,  0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size( 487,  38);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "ToolStrip1";
            this.toolStrip1.MouseEnter += new System.EventHandler(this.toolStrip1_MouseEnter);
            this.buttonCreate.AutoSize = false;
            this.buttonCreate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonCreate.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCreate.ForeColor = System.Drawing.Color.Red;
            this.buttonCreate.Image = ((System.Drawing.Image)(resources.GetObject("buttonCreate.Image")));
            this.buttonCreate.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonCreate.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Size = new System.Drawing.Size( 35,  35);
            this.buttonCreate.Text = "Create";
            this.buttonCreate.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonCreate.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonCreate.ToolTipText = "Create Trail";
            this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
            this.buttonSeleccionar.AutoSize = false;
            this.buttonSeleccionar.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonSeleccionar.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSeleccionar.ForeColor = System.Drawing.Color.Red;
            this.buttonSeleccionar.Image = ((System.Drawing.Image)(resources.GetObject("buttonSeleccionar.Image")));
            this.buttonSeleccionar.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonSeleccionar.Name = "buttonSeleccionar";
            this.buttonSeleccionar.Size = new System.Drawing.Size( 35,  35);
            this.buttonSeleccionar.Text = "Select";
            this.buttonSeleccionar.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonSeleccionar.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonSeleccionar.ToolTipText = "Select Trail/WayPoint";
            this.buttonSeleccionar.Click += new System.EventHandler(this.buttonSeleccionar_Click);
            this.buttonMoveVertex.AutoSize = false;
            this.buttonMoveVertex.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonMoveVertex.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMoveVertex.ForeColor = System.Drawing.Color.Red;
            this.buttonMoveVertex.Image = ((System.Drawing.Image)(resources.GetObject("buttonMoveVertex.Image")));
            this.buttonMoveVertex.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonMoveVertex.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonMoveVertex.Name = "buttonMoveVertex";
            this.buttonMoveVertex.Size = new System.Drawing.Size( 35,  35);
            this.buttonMoveVertex.Text = "move vertex";
            this.buttonMoveVertex.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonMoveVertex.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonMoveVertex.ToolTipText = "Activate move vertex";
            this.buttonMoveVertex.Click += new System.EventHandler(this.buttonMoveVertex_Click);
            this.buttonWaypoint.AutoSize = false;
            this.buttonWaypoint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonWaypoint.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonWaypoint.ForeColor = System.Drawing.Color.Red;
            this.buttonWaypoint.Image = ((System.Drawing.Image)(resources.GetObject("buttonWaypoint.Image")));
            this.buttonWaypoint.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonWaypoint.Name = "buttonWaypoint";
            this.buttonWaypoint.Size = new System.Drawing.Size( 35,  35);
            this.buttonWaypoint.Text = "waypoint";
            this.buttonWaypoint.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonWaypoint.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonWaypoint.ToolTipText = "New WayPoint";
            this.buttonWaypoint.Click += new System.EventHandler(this.buttonWaypoint_Click);
            this.buttonDeleteWayPoint.AutoSize = false;
            this.buttonDeleteWayPoint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDeleteWayPoint.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonDeleteWayPoint.ForeColor = System.Drawing.Color.Red;
            this.buttonDeleteWayPoint.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteWayPoint.Image")));
            this.buttonDeleteWayPoint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonDeleteWayPoint.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonDeleteWayPoint.Name = "buttonDeleteWayPoint";
            this.buttonDeleteWayPoint.Size = new System.Drawing.Size( 35,  35);
            this.buttonDeleteWayPoint.Text = "Delete WayPoint";
            this.buttonDeleteWayPoint.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonDeleteWayPoint.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonDeleteWayPoint.ToolTipText = "Delete WayPoint";
            this.buttonDeleteWayPoint.Click += new System.EventHandler(this.buttonDeleteWayPoint_Click);
            this.buttonDelete.AutoSize = false;
            this.buttonDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDelete.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonDelete.ForeColor = System.Drawing.Color.Red;
            this.buttonDelete.Image = ((System.Drawing.Image)(resources.GetObject("buttonDelete.Image")));
            this.buttonDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size( 35,  35);
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonDelete.ToolTipText = "Delete Trail/vertex";
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            this.buttonPrevious.AutoSize = false;
            this.buttonPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonPrevious.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonPrevious.ForeColor = System.Drawing.Color.Red;
            this.buttonPrevious.Image = ((System.Drawing.Image)(resources.GetObject("buttonPrevious.Image")));
            this.buttonPrevious.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonPrevious.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonPrevious.Name = "buttonPrevious";
            this.buttonPrevious.Size = new System.Drawing.Size( 35,  35);
            this.buttonPrevious.Text = "Previous";
            this.buttonPrevious.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonPrevious.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonPrevious.ToolTipText = "Previous vertex";
            this.buttonPrevious.Click += new System.EventHandler(this.buttonPrevious_Click);
            this.buttonNext.AutoSize = false;
            this.buttonNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonNext.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonNext.ForeColor = System.Drawing.Color.Red;
            this.buttonNext.Image = ((System.Drawing.Image)(resources.GetObject("buttonNext.Image")));
            this.buttonNext.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonNext.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size( 35,  35);
            this.buttonNext.Text = "Next";
            this.buttonNext.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonNext.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonNext.ToolTipText = "Next vertex";
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            this.buttonMove.AutoSize = false;
            this.buttonMove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonMove.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMove.ForeColor = System.Drawing.Color.Red;
            this.buttonMove.Image = ((System.Drawing.Image)(resources.GetObject("buttonMove.Image")));
            this.buttonMove.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonMove.Name = "buttonMove";
            this.buttonMove.Size = new System.Drawing.Size( 35,  35);
            this.buttonMove.Text = "Move";
            this.buttonMove.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonMove.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonMove.ToolTipText = "Move Trail/WayPoint selected";
            this.buttonMove.Click += new System.EventHandler(this.buttonMove_Click);
            this.buttonInvert.AutoSize = false;
            this.buttonInvert.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonInvert.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonInvert.ForeColor = System.Drawing.Color.Red;
            this.buttonInvert.Image = ((System.Drawing.Image)(resources.GetObject("buttonInvert.Image")));
            this.buttonInvert.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonInvert.Name = "buttonInvert";
            this.buttonInvert.Size = new System.Drawing.Size( 35,  35);
            this.buttonInvert.Text = "Invert";
            this.buttonInvert.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonInvert.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonInvert.ToolTipText = "Invert Trail";
            this.buttonInvert.Click += new System.EventHandler(this.buttonInvert_Click);
            this.buttonBreak.AutoSize = false;
            this.buttonBreak.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonBreak.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonBreak.ForeColor = System.Drawing.Color.Red;
            this.buttonBreak.Image = ((System.Drawing.Image)(resources.GetObject("buttonBreak.Image")));
            this.buttonBreak.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonBreak.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonBreak.Name = "buttonBreak";
            this.buttonBreak.Size = new System.Drawing.Size( 35,  35);
            this.buttonBreak.Text = "Break";
            this.buttonBreak.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonBreak.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonBreak.ToolTipText = "Break Trail";
            this.buttonBreak.Click += new System.EventHandler(this.buttonBreak_Click);
            this.buttonJoin.AutoSize = false;
            this.buttonJoin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonJoin.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonJoin.ForeColor = System.Drawing.Color.Red;
            this.buttonJoin.Image = ((System.Drawing.Image)(resources.GetObject("buttonJoin.Image")));
            this.buttonJoin.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonJoin.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonJoin.Name = "buttonJoin";
            this.buttonJoin.Size = new System.Drawing.Size( 35,  35);
            this.buttonJoin.Text = "Join";
            this.buttonJoin.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonJoin.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonJoin.ToolTipText = "Join with other trail";
            this.buttonJoin.Click += new System.EventHandler(this.buttonJoin_Click);
            this.buttonExit.AutoSize = false;
            this.buttonExit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonExit.Font = new System.Drawing.Font("Times New Roman", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonExit.ForeColor = System.Drawing.Color.Red;
            this.buttonExit.Image = ((System.Drawing.Image)(resources.GetObject("buttonExit.Image")));
            this.buttonExit.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.buttonExit.ImageTransparentColor = System.Drawing.Color.White;
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size( 35,  35);
            this.buttonExit.Text = "Exit";
            this.buttonExit.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.buttonExit.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
            this.buttonExit.ToolTipText = "Exit/Save edition";
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip1);
            this.Name = "ToolBarEditTrails";
            this.Size = new System.Drawing.Size( 458,  37);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Code 1. The handlers below send 2 through 13 in strip order, ending with Exit at 13.
        /// </summary>
        private unsafe void buttonCreate_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  1,  0);
        }

        private unsafe void buttonSeleccionar_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  2,  0);
        }

        private unsafe void buttonMoveVertex_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  3,  0);
        }

        private unsafe void buttonWaypoint_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  4,  0);
        }

        private unsafe void buttonDeleteWayPoint_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  5,  0);
        }

        private unsafe void buttonDelete_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  6,  0);
        }

        private unsafe void buttonPrevious_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  7,  0);
        }

        private unsafe void buttonNext_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  8,  0);
        }

        private unsafe void buttonMove_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  9,  0);
        }

        private unsafe void buttonInvert_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  10,  0);
        }

        private unsafe void buttonBreak_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  11,  0);
        }

        private unsafe void buttonJoin_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  12,  0);
        }

        private unsafe void buttonExit_Click(object sender, System.EventArgs e) {
            Module1.SendMessageW(*(int*)((nint)Abuelo+32),  1028,  13,  0);
        }

        /// <summary>
        /// Papa must be assigned before the mouse first enters the strip.
        /// </summary>
        private unsafe void toolStrip1_MouseEnter(object sender, System.EventArgs e) {
            Module1.SetFocus(Papa);
        }

        /// <summary>
        /// The finally block makes base.Dispose(true) run even if disposing components throws. On
        /// the finalizer path, only base.Dispose(false) runs.
        /// </summary>
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    DisposeComponents();
                } finally{
                    base.Dispose(true);
                }
            } else {
                base.Dispose(false);
            }

        }

    }

}
