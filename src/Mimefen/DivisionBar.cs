/*
 * A vertical track bar running from 0 to 1000, with no buttons, fills this control. Releasing the
 * mouse over it sends message 1124 to the window handle stored in the native object that Papa
 * points to, so Papa must be set before the bar is used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;


namespace Mimefen
{
	public class DivisionBar : UserControl
	{
		/// <summary>
		/// Starts as null. The mouse-up handler reads a window handle 32 bytes into it.
		/// </summary>
		public unsafe CWnd* Papa;
		
		public UltraTrackBar ultraTrackBar1;
		
		private Container components;
		
		public unsafe DivisionBar()
		{
			bool flag = false;
			try
			{
				Papa = null;
				InitializeComponent();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}
		
		private void DisposeComponents()
		{
			Container container = components;
			if (container != null)
			{
				container.Dispose();
			}
		}
		
		private void InitializeComponent()
		{
			Infragistics.Win.Appearance appearance = new Infragistics.Win.Appearance();
			UltraTrackBar ultraTrackBar = new UltraTrackBar();
			ultraTrackBar1 = ultraTrackBar;
			((ISupportInitialize)ultraTrackBar).BeginInit();
			base.SuspendLayout();
			appearance.BackColor = SystemColors.Control;
			appearance.BackColor2 = SystemColors.ControlLight;
			appearance.BackGradientStyle = GradientStyle.GlassRight50;
			ultraTrackBar1.Appearance = appearance;
			ultraTrackBar1.BackColor = SystemColors.Control;
			ultraTrackBar1.BackColorInternal = Color.FromArgb(byte.MaxValue, 255, 220);
			ultraTrackBar1.ButtonSettings.ShowIncrementButtons = DefaultableBoolean.False;
			ultraTrackBar1.ButtonSettings.ShowMinMaxButtons = DefaultableBoolean.False;
			ultraTrackBar1.Dock = DockStyle.Fill;
			ultraTrackBar1.Location = new Point(0, 0);
			ultraTrackBar1.MaxValue = 1000;
			ultraTrackBar1.MidpointSettings.Visible = DefaultableBoolean.False;
			ultraTrackBar1.Name = "ultraTrackBar1";
			ultraTrackBar1.Orientation = System.Windows.Forms.Orientation.Vertical;
			ultraTrackBar1.Padding = new Size(2, 0);
			ultraTrackBar1.Size = new Size(18, 205);
			ultraTrackBar1.TabIndex = 2;
			ultraTrackBar1.ViewStyle = TrackBarViewStyle.Office2007;
			ultraTrackBar1.MouseUp += new MouseEventHandler(ultraTrackBar1_MouseUp);
			SizeF sizeF = new SizeF(6f, 13f);
			AutoScaleDimensions = sizeF;
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(ultraTrackBar1);
			Name = "DivisionBar";
			Size = new Size(18, 205);
			((ISupportInitialize)ultraTrackBar1).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
		
		private unsafe void ultraTrackBar1_MouseUp(object sender, MouseEventArgs e)
		{
			Module1.SendMessageW(*(HWND__**)((nint)Papa + 32), 1124u, 0u, 0);
		}
		
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			bool flag = disposing;
			if (flag)
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
