// Stand-in for Infragistics written for Mimefen: UltraTrackBar, a slider from 0 up to MaxValue.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinEditors
{
	public enum TrackBarViewStyle { Default, Standard, Office2007, Office2010, Office2013 }

	public class TrackBarButtonSettings
	{
		public DefaultableBoolean ShowIncrementButtons { get; set; }
		public DefaultableBoolean ShowMinMaxButtons { get; set; }
	}

	public class TrackBarMidpointSettings
	{
		public DefaultableBoolean Visible { get; set; }
	}

	// A slider. Horizontal: 0 at the left; vertical: 0 at the top. Pressing or dragging on the
	// track moves the thumb there; MouseUp is raised as for any control.
	public class UltraTrackBar : Control, ISupportInitialize
	{
		const int Thumb = 10;
		/// <summary>
		/// The minimum stays 0 because this stub has no MinValue setter, unlike Infragistics, where
		/// MinValue can be set.
		/// </summary>
		int min, max = 10, value;
		Orientation orientation = Orientation.Horizontal;
		bool dragging;

		public UltraTrackBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public Appearance Appearance { get; set; } = new Appearance();
		// The colour of the track inside the control.
		public Color BackColorInternal { get; set; } = Color.Empty;
		/// <summary>
		/// These settings and MidpointSettings are stored but never drawn here, whereas
		/// Infragistics shows the increment and min/max buttons when they are enabled.
		/// </summary>
		public TrackBarButtonSettings ButtonSettings { get; } = new TrackBarButtonSettings();
		public TrackBarMidpointSettings MidpointSettings { get; } = new TrackBarMidpointSettings();
		public TrackBarViewStyle ViewStyle { get; set; }
		// Space kept free around the track (width, height).
		public new Size Padding { get; set; }

		public Orientation Orientation { get => orientation; set { orientation = value; Invalidate(); } }
		public int MaxValue { get => max; set { max = value; if (min > max) min = max; Value = this.value; Invalidate(); } }
		public int Value
		{
			get => value;
			set
			{
				int v = Math.Max(min, Math.Min(max, value));
				if (v == this.value) return;
				// No ValueChanged event is raised here, unlike Infragistics, which raises it when
				// Value changes.
				this.value = v;
				Invalidate();
			}
		}

		public void BeginInit() { }
		public void EndInit() => Invalidate();

		bool Vertical => orientation == Orientation.Vertical;
		int Length => Math.Max(1, (Vertical ? ClientSize.Height - 2 * Padding.Height : ClientSize.Width - 2 * Padding.Width) - Thumb);
		int Pos => (int)((long)(value - min) * Length / Math.Max(1, max - min)) + Thumb / 2 + (Vertical ? Padding.Height : Padding.Width);
		int ValueAt(Point p) => min + (int)Math.Round(((Vertical ? p.Y - Padding.Height : p.X - Padding.Width) - Thumb / 2) * (double)(max - min) / Length);

		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			var look = Look.Of(Font, BackColor, ForeColor, Appearance);
			look.Fill(g, ClientRectangle);
			Color track = BackColorInternal.IsEmpty ? SystemColors.Window : BackColorInternal;
			int mid = Vertical ? ClientSize.Width / 2 : ClientSize.Height / 2, p = Pos;
			var tr = Vertical ? new Rectangle(mid - 2, Padding.Height + Thumb / 2, 4, Length) : new Rectangle(Padding.Width + Thumb / 2, mid - 2, Length, 4);
			using (var b = new SolidBrush(track)) g.FillRectangle(b, tr);
			g.DrawRectangle(SystemPens.ControlDark, tr);
			int across = Math.Max(6, (Vertical ? ClientSize.Width - 2 * Padding.Width : ClientSize.Height - 2 * Padding.Height) - 2);
			var th = Vertical ? new Rectangle(mid - across / 2, p - Thumb / 2, across, Thumb) : new Rectangle(p - Thumb / 2, mid - across / 2, Thumb, across);
			g.FillRectangle(dragging ? SystemBrushes.ControlDark : SystemBrushes.ControlLight, th);
			g.DrawRectangle(SystemPens.ControlDarkDark, th.X, th.Y, th.Width - 1, th.Height - 1);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) { dragging = true; Capture = true; Value = ValueAt(e.Location); Invalidate(); }
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (dragging) Value = ValueAt(e.Location);
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (dragging) { Value = ValueAt(e.Location); dragging = false; Capture = false; Invalidate(); }
			base.OnMouseUp(e);
		}
	}
}
