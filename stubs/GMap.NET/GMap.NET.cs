// Stand-in for GMap.NET written for Mimefen: the few types Mimefen uses.
// No tiles are downloaded: the control draws a plain background.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;

namespace GMap.NET
{
	public struct PointLatLng
	{
		public double Lat, Lng;
		public PointLatLng(double lat, double lng) { Lat = lat; Lng = lng; }
	}

	public struct GPoint
	{
		public long X, Y;
		public GPoint(long x, long y) { X = x; Y = y; }
	}

	// Lat/Lng is the top-left corner; the area extends right by WidthLng and down by HeightLat.
	public struct RectLatLng
	{
		public double Lat, Lng, WidthLng, HeightLat;
		public RectLatLng(double lat, double lng, double widthLng, double heightLat)
		{
			Lat = lat; Lng = lng; WidthLng = widthLng; HeightLat = heightLat;
		}
		public PointLatLng LocationTopLeft { get { return new PointLatLng(Lat, Lng); } }
		public PointLatLng LocationRightBottom { get { return new PointLatLng(Lat - HeightLat, Lng + WidthLng); } }
	}

	public enum AccessMode { ServerOnly, ServerAndCache, CacheOnly }

	public enum MouseWheelZoomType { MousePositionAndCenter, ViewCenter }

	public delegate void MarkerClick(GMapMarker item, MouseEventArgs e);
	public delegate void MapZoomChanged();
	public delegate void MapTypeChanged(GMapProvider type);

	// Tile manager: only keeps its mode, since nothing is downloaded.
	public class GMaps
	{
		public AccessMode Mode { get; set; }
	}
}

namespace GMap.NET.MapProviders
{
	public abstract class GMapProvider
	{
		public string Name { get { return GetType().Name.Replace("Provider", ""); } }
		public override string ToString() { return Name; }
	}

	// Gives each provider class its single shared Instance.
	public abstract class GMapProvider<T> : GMapProvider where T : new()
	{
		public static readonly T Instance = new T();
	}

	public class ArcGIS_StreetMap_World_2D_MapProvider : GMapProvider<ArcGIS_StreetMap_World_2D_MapProvider> { }
	public class ArcGIS_World_Topo_MapProvider : GMapProvider<ArcGIS_World_Topo_MapProvider> { }
	public class BingHybridMapProvider : GMapProvider<BingHybridMapProvider> { }
	public class BingMapProvider : GMapProvider<BingMapProvider> { }
	public class BingSatelliteMapProvider : GMapProvider<BingSatelliteMapProvider> { }
	public class GoogleChinaMapProvider : GMapProvider<GoogleChinaMapProvider> { }
	public class GoogleChinaTerrainMapProvider : GMapProvider<GoogleChinaTerrainMapProvider> { }
	public class GoogleMapProvider : GMapProvider<GoogleMapProvider> { }
	public class GoogleTerrainMapProvider : GMapProvider<GoogleTerrainMapProvider> { }
	public class OpenCycleMapProvider : GMapProvider<OpenCycleMapProvider> { }
	public class OpenStreetMapProvider : GMapProvider<OpenStreetMapProvider> { }
	public class OviHybridMapProvider : GMapProvider<OviHybridMapProvider> { }
	public class OviMapProvider : GMapProvider<OviMapProvider> { }
	public class OviSatelliteMapProvider : GMapProvider<OviSatelliteMapProvider> { }
	public class OviTerrainMapProvider : GMapProvider<OviTerrainMapProvider> { }
	public class YahooMapProvider : GMapProvider<YahooMapProvider> { }
	public class YandexMapProvider : GMapProvider<YandexMapProvider> { }
}

namespace GMap.NET.WindowsForms
{
	public class GMapOverlay
	{
		public GMapOverlay(GMapControl control, string id)
		{
			Control = control;
			Markers.CollectionChanged += (s, e) =>
			{
				if (e.NewItems != null)
					foreach (GMapMarker m in e.NewItems) m.Overlay = this;
				Redraw();
			};
			Routes.CollectionChanged += (s, e) => Redraw();
		}

		public GMapControl Control { get; private set; }
		public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();
		public ObservableCollection<GMapRoute> Routes { get; } = new ObservableCollection<GMapRoute>();

		internal void Redraw()
		{
			if (Control != null) Control.Invalidate();
		}
	}

	public class GMapRoute
	{
		public GMapRoute(IEnumerable<PointLatLng> points, string name)
		{
			Name = name;
			if (points != null) Points.AddRange(points);
			Stroke = new Pen(Color.FromArgb(150, Color.MidnightBlue), 5);
			Stroke.LineJoin = LineJoin.Round;
			Stroke.StartCap = LineCap.Round;
			Stroke.EndCap = LineCap.Round;
		}

		public string Name { get; set; }
		public object Tag;
		public List<PointLatLng> Points { get; } = new List<PointLatLng>();
		public Pen Stroke { get; set; }
	}

	// A marker drawn as a map pin whose tip is at Position.
	public abstract class GMapMarker
	{
		private PointLatLng position;
		private readonly Color color;

		internal GMapMarker(PointLatLng position, Color color)
		{
			this.position = position;
			this.color = color;
		}

		internal GMapOverlay Overlay { get; set; }

		public string ToolTipText { get; set; }

		public object Tag;

		public PointLatLng Position
		{
			get { return position; }
			set { position = value; if (Overlay != null) Overlay.Redraw(); }
		}

		internal static Rectangle Area(Point tip)
		{
			return new Rectangle(tip.X - 9, tip.Y - 30, 18, 30);
		}

		/// <summary>
		/// Draws a vector pin in the marker's colour: a circular head narrowing to the tip, with a
		/// white dot. The library's Google markers draw a bitmap icon instead.
		/// </summary>
		internal void Draw(Graphics g, Point tip)
		{
			Rectangle head = new Rectangle(tip.X - 9, tip.Y - 30, 18, 18);
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddArc(head, 135, 270);
				path.AddLine(tip.X + 6, tip.Y - 15, tip.X, tip.Y);
				path.CloseFigure();
				using (Brush b = new SolidBrush(color)) g.FillPath(b, path);
				using (Pen p = new Pen(Color.FromArgb(60, 60, 60))) g.DrawPath(p, path);
			}
			g.FillEllipse(Brushes.White, tip.X - 3, tip.Y - 24, 6, 6);
		}
	}
}

namespace GMap.NET.WindowsForms.Markers
{
	public class GMapMarkerGoogleGreen : GMapMarker
	{
		public GMapMarkerGoogleGreen(PointLatLng p) : base(p, Color.FromArgb(40, 170, 60)) { }
	}

	public class GMapMarkerGoogleRed : GMapMarker
	{
		public GMapMarkerGoogleRed(PointLatLng p) : base(p, Color.FromArgb(215, 45, 35)) { }
	}
}
