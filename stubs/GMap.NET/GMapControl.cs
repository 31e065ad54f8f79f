// Stand-in for GMap.NET written for Mimefen: the map control.
// No tiles are downloaded: a plain background is drawn, then the overlays' routes and markers.
// Projection is Web Mercator with 256-pixel tiles (world size 256 * 2^Zoom); Position is the centre.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
	public class GMapControl : UserControl
	{
		private const double MaxLat = 85.05112878;
		private PointLatLng position;
		private double zoom = 2;
		private GMapProvider mapProvider = OpenStreetMapProvider.Instance;
		private bool dragging, dragged;
		private Point dragStart;
		private double dragCenterX, dragCenterY;
		private GMapMarker hoverMarker;

		public event MarkerClick OnMarkerClick;
		public event MapZoomChanged OnMapZoomChanged;
		public event MapTypeChanged OnMapTypeChanged;

		public GMapControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			Overlays.CollectionChanged += (s, e) => Invalidate();
		}

		// Designer properties; those without an effect here just keep their value.
		public float Bearing { get; set; }
		public bool CanDragMap { get; set; } = true;
		public bool GrayScaleMode { get; set; }
		public bool NegativeMode { get; set; }
		public int LevelsKeepInMemmory { get; set; } = 5;
		public int RetryLoadTile { get; set; }
		public bool PolygonsEnabled { get; set; } = true;
		public bool ShowTileGridLines { get; set; }
		public int MinZoom { get; set; } = 1;
		public int MaxZoom { get; set; } = 22;
		public MouseWheelZoomType MouseWheelZoomType { get; set; } = MouseWheelZoomType.MousePositionAndCenter;

		public bool MarkersEnabled { get; set; } = true;
		public bool RoutesEnabled { get; set; } = true;

		public ObservableCollection<GMapOverlay> Overlays { get; } = new ObservableCollection<GMapOverlay>();

		public GMaps Manager { get; } = new GMaps();

		public GMapProvider MapProvider
		{
			get { return mapProvider; }
			set
			{
				mapProvider = value;
				Invalidate();
				if (OnMapTypeChanged != null) OnMapTypeChanged(value);
			}
		}

		public PointLatLng Position
		{
			get { return position; }
			set { SetView(value, zoom); }
		}

		public double Zoom
		{
			get { return zoom; }
			set { SetView(position, value); }
		}

		public RectLatLng CurrentViewArea
		{
			get
			{
				PointLatLng tl = FromLocalToLatLng(0, 0);
				PointLatLng rb = FromLocalToLatLng(Width, Height);
				return new RectLatLng(tl.Lat, tl.Lng, rb.Lng - tl.Lng, tl.Lat - rb.Lat);
			}
		}

		// ---- projection ----

		private double WorldSize { get { return 256.0 * Math.Pow(2, zoom); } }

		private static void ToWorld(PointLatLng p, double size, out double x, out double y)
		{
			double s = Math.Sin(Math.Max(-MaxLat, Math.Min(MaxLat, p.Lat)) * Math.PI / 180);
			x = (p.Lng + 180) / 360 * size;
			y = (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * size;
		}

		private static PointLatLng FromWorld(double x, double y, double size)
		{
			double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / size))) * 180 / Math.PI;
			return new PointLatLng(lat, x / size * 360 - 180);
		}

		private void ToLocal(PointLatLng p, out double x, out double y)
		{
			double cx, cy;
			ToWorld(position, WorldSize, out cx, out cy);
			ToWorld(p, WorldSize, out x, out y);
			x += Width / 2.0 - cx;
			y += Height / 2.0 - cy;
		}

		public GPoint FromLatLngToLocal(PointLatLng point)
		{
			double x, y;
			ToLocal(point, out x, out y);
			return new GPoint((long)Math.Round(x), (long)Math.Round(y));
		}

		public PointLatLng FromLocalToLatLng(int x, int y)
		{
			double cx, cy;
			ToWorld(position, WorldSize, out cx, out cy);
			return FromWorld(cx + x - Width / 2.0, cy + y - Height / 2.0, WorldSize);
		}

		private void SetView(PointLatLng center, double newZoom)
		{
			center.Lat = Math.Max(-MaxLat, Math.Min(MaxLat, center.Lat));
			newZoom = Math.Max(MinZoom, Math.Min(MaxZoom, newZoom));
			bool zoomChanged = newZoom != zoom;
			position = center;
			zoom = newZoom;
			Invalidate();
			if (zoomChanged && OnMapZoomChanged != null) OnMapZoomChanged();
		}

		// Centres the rectangle and picks the largest whole zoom at which it fits.
		public bool SetZoomToFitRect(RectLatLng rect)
		{
			double x1, y1, x2, y2;
			ToWorld(rect.LocationTopLeft, 1, out x1, out y1);
			ToWorld(rect.LocationRightBottom, 1, out x2, out y2);
			PointLatLng center = FromWorld((x1 + x2) / 2, (y1 + y2) / 2, 1);
			if (Width <= 0 || Height <= 0)
			{
				Position = center;
				return false;
			}
			int z = MaxZoom;
			while (z > MinZoom && (Math.Abs(x2 - x1) * 256 * Math.Pow(2, z) > Width
				|| Math.Abs(y2 - y1) * 256 * Math.Pow(2, z) > Height))
				z--;
			SetView(center, z);
			return true;
		}

		/// <summary>
		/// This stub only repaints, because routes are projected afresh on every paint. GMap.NET
		/// instead recomputes the route's stored local points.
		/// </summary>
		public void UpdateRouteLocalPosition(GMapRoute route)
		{
			Invalidate();
		}

		// ---- drawing ----

		public Bitmap ToImage()
		{
			Bitmap bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
			using (Graphics g = Graphics.FromImage(bmp))
				DrawMap(g);
			return bmp;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DrawMap(e.Graphics);
			if (MarkersEnabled && hoverMarker != null && !string.IsNullOrEmpty(hoverMarker.ToolTipText)
				&& Overlays.Any(o => o.Markers.Contains(hoverMarker)))
				DrawToolTip(e.Graphics, hoverMarker);
			base.OnPaint(e);
		}

		private void DrawMap(Graphics g)
		{
			g.Clear(Color.FromArgb(242, 239, 233));
			g.SmoothingMode = SmoothingMode.AntiAlias;
			if (RoutesEnabled)
				foreach (GMapOverlay o in Overlays)
					foreach (GMapRoute route in o.Routes)
						DrawRoute(g, route);
			if (MarkersEnabled)
				foreach (GMapOverlay o in Overlays)
					foreach (GMapMarker m in o.Markers)
					{
						Point p = MarkerTip(m);
						if (GMapMarker.Area(p).IntersectsWith(ClientRectangle))
							m.Draw(g, p);
					}
		}

		private Point MarkerTip(GMapMarker m)
		{
			double x, y;
			ToLocal(m.Position, out x, out y);
			x = Math.Max(-1e6, Math.Min(1e6, x));
			y = Math.Max(-1e6, Math.Min(1e6, y));
			return new Point((int)Math.Round(x), (int)Math.Round(y));
		}

		// Segments are clipped to the view so that far-off points never reach GDI+.
		private void DrawRoute(Graphics g, GMapRoute route)
		{
			if (route.Stroke == null || route.Points.Count < 2) return;
			double m = route.Stroke.Width + 4;
			List<PointF> run = new List<PointF>();
			double px, py, x, y;
			ToLocal(route.Points[0], out px, out py);
			for (int i = 1; i < route.Points.Count; i++)
			{
				ToLocal(route.Points[i], out x, out y);
				double ax = px, ay = py, bx = x, by = y;
				if (Clip(ref ax, ref ay, ref bx, ref by, -m, -m, Width + m, Height + m))
				{
					if (run.Count == 0 || ax != px || ay != py)
					{
						Flush(g, route.Stroke, run);
						run.Add(new PointF((float)ax, (float)ay));
					}
					run.Add(new PointF((float)bx, (float)by));
					if (bx != x || by != y) Flush(g, route.Stroke, run);
				}
				else
					Flush(g, route.Stroke, run);
				px = x;
				py = y;
			}
			Flush(g, route.Stroke, run);
		}

		private static void Flush(Graphics g, Pen pen, List<PointF> run)
		{
			if (run.Count >= 2) g.DrawLines(pen, run.ToArray());
			run.Clear();
		}

		// Liang-Barsky clipping of the segment a-b to a rectangle; false when nothing is inside.
		private static bool Clip(ref double ax, ref double ay, ref double bx, ref double by,
			double left, double top, double right, double bottom)
		{
			double dx = bx - ax, dy = by - ay, t0 = 0, t1 = 1;
			double[] p = { -dx, dx, -dy, dy };
			double[] q = { ax - left, right - ax, ay - top, bottom - ay };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					if (q[i] < 0) return false;
					continue;
				}
				double t = q[i] / p[i];
				if (p[i] < 0) { if (t > t1) return false; if (t > t0) t0 = t; }
				else { if (t < t0) return false; if (t < t1) t1 = t; }
			}
			if (t1 < 1) { bx = ax + t1 * dx; by = ay + t1 * dy; }
			if (t0 > 0) { ax += t0 * dx; ay += t0 * dy; }
			return true;
		}

		private void DrawToolTip(Graphics g, GMapMarker marker)
		{
			Point p = MarkerTip(marker);
			Size size = Size.Ceiling(g.MeasureString(marker.ToolTipText, Font)) + new Size(8, 6);
			Rectangle box = new Rectangle(new Point(p.X + 12, Math.Max(0, p.Y - 30)), size);
			g.FillRectangle(SystemBrushes.Info, box);
			g.DrawRectangle(Pens.Gray, box);
			g.DrawString(marker.ToolTipText, Font, SystemBrushes.InfoText, box.X + 4, box.Y + 3);
		}

		// ---- mouse ----

		private GMapMarker MarkerAt(Point pt)
		{
			if (!MarkersEnabled) return null;
			for (int i = Overlays.Count - 1; i >= 0; i--)
				for (int j = Overlays[i].Markers.Count - 1; j >= 0; j--)
				{
					GMapMarker m = Overlays[i].Markers[j];
					if (GMapMarker.Area(MarkerTip(m)).Contains(pt)) return m;
				}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			dragged = false;
			if (e.Button == MouseButtons.Left && CanDragMap)
			{
				dragging = true;
				dragStart = e.Location;
				ToWorld(position, WorldSize, out dragCenterX, out dragCenterY);
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (dragging && (e.Button & MouseButtons.Left) != 0)
			{
				int dx = e.X - dragStart.X, dy = e.Y - dragStart.Y;
				if (Math.Abs(dx) + Math.Abs(dy) > 2) dragged = true;
				if (dragged) Position = FromWorld(dragCenterX - dx, dragCenterY - dy, WorldSize);
			}
			GMapMarker m = MarkerAt(e.Location);
			if (m != hoverMarker)
			{
				hoverMarker = m;
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			dragging = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (hoverMarker != null)
			{
				hoverMarker = null;
				Invalidate();
			}
			base.OnMouseLeave(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (!dragged && OnMarkerClick != null)
			{
				GMapMarker m = MarkerAt(e.Location);
				if (m != null) OnMarkerClick(m, e);
			}
			base.OnMouseClick(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			double newZoom = Math.Max(MinZoom, Math.Min(MaxZoom, Math.Round(zoom) + (e.Delta > 0 ? 1 : -1)));
			if (newZoom == zoom) return;
			PointLatLng center = position;
			PointLatLng under = FromLocalToLatLng(e.X, e.Y);
			if (MouseWheelZoomType == MouseWheelZoomType.MousePositionAndCenter)
				center = under;
			SetView(center, newZoom);
		}
	}
}
