/*
 * Shows routes, track points and waypoints from a native route library on a GMap.NET map and lets
 * the user edit them with the mouse. DibujarGMapRutas or DibujarSoloMapa must run first, because
 * they create the routes and waypoints overlays that the marker and click code rely on.
 * modoEdicion picks what a click does. crearRuta, nPuntoActivo and crearRutaGoma hold the route
 * being edited, its active vertex and the rubber-band line, and they are shared by the click and
 * move handlers and the Module1 helpers. In viewing mode, marker clicks are passed to the parent
 * window as messages and pointer moves update the status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;


namespace Mimefen
{
	public partial class GMapMimefen : UserControl
	{
		/// <summary>
		/// Compared against 0 (viewing: marker clicks go to the parent, moves update the status), 1
		/// (drawing a route), 2 (picking a route or toggling a waypoint) and 4 (placing a
		/// waypoint).
		/// </summary>
		public int modoEdicion;
		
		/// <summary>
		/// While true in mode 1, the next left click starts a new route. A right click in mode 1
		/// sets it again, which ends the current route.
		/// </summary>
		public bool pincharPuntoInicial;
		
		/// <summary>
		/// Index into crearRuta.Points of the active vertex. Drawn vertices are inserted just after
		/// it, and the index then moves onto the new vertex.
		/// </summary>
		public int nPuntoActivo;
		
		/// <summary>
		/// Map degrees per screen pixel, kept current by CalculaUnPixelGeograficas; it is 0 when
		/// the view has no width or height.
		/// </summary>
		public double unPixelGeograficas;
		
		/// <summary>
		/// Set when a marker click is consumed. MouseClick reads and clears it so the same click is
		/// not also handled as a map click.
		/// </summary>
		public bool cancelarBotonIzquierdo;
		
		public bool moverVertice;
		
		public bool moverRuta;
		
		public bool unirRuta;
		
		/// <summary>
		/// True while the left button is held for freehand drawing in mode 1; during that time
		/// MouseMove adds vertices as the pointer travels.
		/// </summary>
		public bool botonIzquierdoPulsandolo;
		
		/// <summary>
		/// Native parent whose window handle, 32 bytes in, receives this control's messages.
		/// MouseMove also treats it as a CMimefenDlg for status updates.
		/// </summary>
		public unsafe CWnd* Papa;
		
		public unsafe CLibreriaMimefen* lib;
		
		/// <summary>
		/// A byte 20608 bytes in chooses whether CalculaUnPixelGeograficas measures along longitude
		/// (when zero) or along latitude.
		/// </summary>
		public unsafe CDefectoMimefen* dft;
		
		public unsafe ATL.CStringT* stringEstado;
		
		public unsafe _RUTA* rutaActiva;
		
		public GMapOverlay markOverlay;
		
		public GMapOverlay routeOverlay;
		
		/// <summary>
		/// Route being edited. It stays null until a route is started or picked, and the click and
		/// move handlers count that as zero points.
		/// </summary>
		public GMapRoute crearRuta;
		
		/// <summary>
		/// Rubber-band line shown while editing. It is rebuilt on each move and emptied after each
		/// handled click, so it must exist before edit mode is used.
		/// </summary>
		public GMapRoute crearRutaGoma;
		
		/// <summary>
		/// Longitude of the last pointer position, while ry holds the latitude. CrearWayPoint
		/// places its marker at this position.
		/// </summary>
		public double rx;
		
		public double ry;
		
		public double rz;
		
		public int localX;
		
		public int localY;
		
		public GMapControl gMapControl1;
		
		private IContainer components;
		
		/// <summary>
		/// If InitializeComponent or the cache setting throws, the finally block disposes the
		/// half-built control before the exception propagates.
		/// </summary>
		public unsafe GMapMimefen()
		{
			bool flag = false;
			try
			{
				lib = null;
				dft = null;
				Papa = null;
				rx = 0.0;
				ry = 0.0;
				rz = 0.0;
				modoEdicion = 0;
				pincharPuntoInicial = true;
				nPuntoActivo = 0;
				unPixelGeograficas = 0.0;
				localY = 0;
				localX = 0;
				cancelarBotonIzquierdo = false;
				moverVertice = false;
				unirRuta = false;
				markOverlay = null;
				routeOverlay = null;
				crearRuta = null;
				crearRutaGoma = null;
				rutaActiva = null;
				botonIzquierdoPulsandolo = false;
				InitializeComponent();
				// Tiles come from the map provider and are also kept in the local cache.
				gMapControl1.Manager.Mode = AccessMode.ServerAndCache;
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
			IContainer container = components;
			if (container != null)
			{
				container.Dispose();
			}
		}
		
		/// <summary>
		/// Projects the view's two corners to pixels and divides the degree span by the pixel span.
		/// Example: longitudes -3.8 to -3.6 across 400 pixels give 0.2 / 400 = 0.0005 degrees per
		/// pixel.
		/// </summary>
		public unsafe void CalculaUnPixelGeograficas()
		{
			GPoint gPoint = gMapControl1.FromLatLngToLocal(gMapControl1.CurrentViewArea.LocationTopLeft);
			GPoint gPoint2 = gMapControl1.FromLatLngToLocal(gMapControl1.CurrentViewArea.LocationRightBottom);
			// A zero pixel span would divide by zero, so the value is set to 0 instead.
			if (gPoint2.Y - gPoint.Y == 0.0 | gPoint2.X - gPoint.X == 0.0)
			{
				unPixelGeograficas = 0.0;
			}
			else
			{
				if (*(byte*)((nint)dft + 20608) == 0)
				{
					double lng = gMapControl1.CurrentViewArea.LocationTopLeft.Lng;
					PointLatLng rectLatLng = gMapControl1.CurrentViewArea.LocationRightBottom;
					unPixelGeograficas = (rectLatLng.Lng - lng) / (gPoint2.X - gPoint.X);
				}
				else
				{
					double lat = gMapControl1.CurrentViewArea.LocationTopLeft.Lat;
					PointLatLng rectLatLng2 = gMapControl1.CurrentViewArea.LocationRightBottom;
					// Latitude falls as y grows downward, so top minus bottom keeps the result
					// positive.
					unPixelGeograficas = (lat - rectLatLng2.Lat) / (gPoint2.Y - gPoint.Y);
				}
			}
		}
		
		/// <summary>
		/// Maps a setting index from 0 to 16 onto a provider singleton. Any other value, including
		/// negatives, falls back to the Bing hybrid map, the same provider as index 2.
		/// </summary>
		public unsafe GMapProvider DameProveedor(int proveedor)
		{
			switch (proveedor)
			{
			case 0:
				return ArcGIS_StreetMap_World_2D_MapProvider.Instance;
			case 1:
				return ArcGIS_World_Topo_MapProvider.Instance;
			case 2:
				return BingHybridMapProvider.Instance;
			case 3:
				return BingMapProvider.Instance;
			case 4:
				return BingSatelliteMapProvider.Instance;
			case 5:
				return GoogleChinaMapProvider.Instance;
			case 6:
				return GoogleChinaTerrainMapProvider.Instance;
			case 7:
				return GoogleMapProvider.Instance;
			case 8:
				return GoogleTerrainMapProvider.Instance;
			case 9:
				return OpenCycleMapProvider.Instance;
			case 10:
				return OpenStreetMapProvider.Instance;
			case 11:
				return OviHybridMapProvider.Instance;
			case 12:
				return OviMapProvider.Instance;
			case 13:
				return OviSatelliteMapProvider.Instance;
			case 14:
				return OviTerrainMapProvider.Instance;
			case 15:
				return YahooMapProvider.Instance;
			case 16:
				return YandexMapProvider.Instance;
			default:
				return BingHybridMapProvider.Instance;
			}
		}
		
		public unsafe void InvertirRuta()
		{
			// Mirrors the active index so it still points at the same vertex after the reversal:
			// with 5 points, index 1 becomes 5 - 1 - 1 = 3.
			nPuntoActivo = crearRuta.Points.Count - nPuntoActivo - 1;
			crearRuta.Points.Reverse();
			// Recomputes the route's screen positions from its reordered points.
			gMapControl1.UpdateRouteLocalPosition(crearRuta);
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool hayWayPointsSeleccionados()
		{
			int num = 0;
			while (num < markOverlay.Markers.Count)
			{
				// A waypoint counts as selected only when its exact type is the red marker.
				// seleccionarWayPoint swaps marker types to change this.
				if (markOverlay.Markers[num].GetType() == typeof(GMapMarkerGoogleRed))
				{
					return true;
				}
				num++;
			}
			return false;
		}
		
		public unsafe void BorrarWaypointsSelected()
		{
			int num = 0;
			while (num < markOverlay.Markers.Count)
			{
				// The index advances only past kept markers, because after a removal the next
				// marker shifts into the same index. With red, red, green, both reds are removed
				// and the loop ends at index 1.
				if (markOverlay.Markers[num].GetType() != typeof(GMapMarkerGoogleRed))
				{
					num++;
				}
				else
				{
					markOverlay.Markers.Remove(markOverlay.Markers[num]);
				}
			}
		}
		
		public unsafe void CrearWayPoint()
		{
			// PointLatLng takes latitude first, so ry comes before rx.
			PointLatLng pointLatLng = new PointLatLng(ry, rx);
			GMapMarkerGoogleGreen gMapMarkerGoogleGreen = new GMapMarkerGoogleGreen(pointLatLng);
			gMapMarkerGoogleGreen.ToolTipText = "New WayPoint";
			markOverlay.Markers.Add(gMapMarkerGoogleGreen);
		}
		
		/// <summary>
		/// Leaves an empty map in viewing mode with fresh routes and waypoints overlays, dropping
		/// everything drawn before.
		/// </summary>
		public unsafe void DibujarSoloMapa()
		{
			modoEdicion = 0;
			gMapControl1.Overlays.Clear();
			modoEdicion = 0;
			gMapControl1.Overlays.Clear();
			routeOverlay = new GMapOverlay(gMapControl1, "Rutas");
			markOverlay = new GMapOverlay(gMapControl1, "WayPoints");
			gMapControl1.Overlays.Add(routeOverlay);
			gMapControl1.Overlays.Add(markOverlay);
			gMapControl1.Refresh();
		}
		
		private void InitializeComponent()
		{
			gMapControl1 = new GMapControl();
			SuspendLayout();
			gMapControl1.Bearing = 0f;
			gMapControl1.CanDragMap = true;
			gMapControl1.Dock = DockStyle.Fill;
			gMapControl1.GrayScaleMode = false;
			gMapControl1.LevelsKeepInMemmory = 5;
			gMapControl1.Location = new Point(0, 0);
			gMapControl1.MarkersEnabled = true;
			gMapControl1.MaxZoom = 22;
			gMapControl1.MinZoom = 1;
			gMapControl1.MouseWheelZoomType = MouseWheelZoomType.MousePositionAndCenter;
			gMapControl1.Name = "gMapControl1";
			gMapControl1.NegativeMode = false;
			gMapControl1.PolygonsEnabled = true;
			gMapControl1.RetryLoadTile = 0;
			gMapControl1.RoutesEnabled = true;
			gMapControl1.ShowTileGridLines = false;
			gMapControl1.Size = new Size(677, 226);
			gMapControl1.TabIndex = 0;
			gMapControl1.Zoom = 12.0;
			gMapControl1.OnMarkerClick += new MarkerClick(gMapControl1_OnMarkerClick);
			gMapControl1.MouseClick += new MouseEventHandler(gMapControl1_MouseClick);
			gMapControl1.MouseEnter += new EventHandler(gMapControl1_MouseEnter);
			gMapControl1.MouseMove += new MouseEventHandler(gMapControl1_MouseMove);
			gMapControl1.MouseDown += new MouseEventHandler(gMapControl1_MouseDown);
			gMapControl1.OnMapZoomChanged += new MapZoomChanged(gMapControl1_OnMapZoomChanged);
			gMapControl1.OnMapTypeChanged += new MapTypeChanged(gMapControl1_OnMapTypeChanged);
			SizeF autoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleDimensions = autoScaleDimensions;
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(gMapControl1);
			Name = "GMapMimefen";
			Size = new Size(677, 226);
			ResumeLayout(false);
		}
		
		/// <summary>
		/// In mode 2 the click toggles the waypoint. In mode 0 the track point in lib nearest the
		/// marker is looked up and its index is sent to the parent as message 1026 with wParam 1,
		/// followed by wParam 4 on a right click. In other modes the click reaches MouseClick as an
		/// ordinary map click.
		/// </summary>
		private unsafe void gMapControl1_OnMarkerClick(GMapMarker item, MouseEventArgs e)
		{
			if (modoEdicion == 2)
			{
				seleccionarWayPoint(item);
				cancelarBotonIzquierdo = true;
			}
			if (modoEdicion == 0)
			{
				cancelarBotonIzquierdo = true;
				PointLatLng posicion = item.Position;
				int punto = Module1.TrackPointCercano(lib, posicion.Lng, posicion.Lat, false);
				Module1.SendMessageW(*(HWND__**)((nint)Papa + 32), 1026u, 1u, punto);
				if (e.Button == MouseButtons.Right)
				{
					Module1.SendMessageW(*(HWND__**)((nint)Papa + 32), 1026u, 4u, 0);
				}
			}
		}
		
		/// <summary>
		/// Degrees per pixel changes with zoom, so it is recomputed here and again after a provider
		/// change.
		/// </summary>
		private void gMapControl1_OnMapZoomChanged()
		{
			CalculaUnPixelGeograficas();
		}
		
		private void gMapControl1_OnMapTypeChanged(GMapProvider type)
		{
			CalculaUnPixelGeograficas();
		}
		
		private void gMapControl1_MouseEnter(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Arms freehand drawing only after a route has been started and while no move, join or
		/// vertex tool is active.
		/// </summary>
		private void gMapControl1_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && modoEdicion == 1 && !pincharPuntoInicial && !moverRuta && !unirRuta && !moverVertice)
			{
				botonIzquierdoPulsandolo = true;
			}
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
		
		// Dibuja las rutas de la librería (las seleccionadas en rojo), sus waypoints como marcas verdes (rojas
		// si están seleccionados) y sus track points seleccionados; las opciones del diálogo +7716 (rutas),
		// +7717 (waypoints) y +7718 (todos los track points) deciden qué se ve. ajustar: el mapa se ajusta a las rutas.
		public unsafe void DibujarGMapRutas([MarshalAs(UnmanagedType.U1)] bool ajustar)
		{
			// Every overlay is replaced, so routes and markers added on the map since the last
			// draw are dropped.
			gMapControl1.Overlays.Clear();
			routeOverlay = new GMapOverlay(gMapControl1, "Rutas");
			markOverlay = new GMapOverlay(gMapControl1, "WayPoints");
			// Walks the library's native route list through Siguiente links. Each route's track
			// points become one polyline.
			for (_RUTA* ruta = lib->Primera; ruta != null; ruta = ruta->Siguiente)
			{
				List<PointLatLng> puntos = new List<PointLatLng>();
				for (_TRACKPOINT* tp = ruta->TrackPoints; tp != null; tp = tp->Siguiente)
				{
					PointLatLng punto = new PointLatLng(*(double*)((nint)tp + 40), *(double*)((nint)tp + 32));
					puntos.Add(punto);
					if (*(byte*)((nint)Papa + 7716) != 0 && (tp->TP_Seleccionado != 0 || *(byte*)((nint)Papa + 7718) != 0))
					{
						GMapMarker marca = tp->TP_Seleccionado != 0 ? (GMapMarker)new GMapMarkerGoogleRed(punto) : new GMapMarkerGoogleGreen(punto);
						marca.ToolTipText = "Track point " + *(int*)((nint)tp + 180);
						markOverlay.Markers.Add(marca);
					}
				}
				if (*(byte*)((nint)Papa + 7716) != 0)
				{
					GMapRoute linea = new GMapRoute(puntos, Module1.LeerTexto(ruta, 4));
					// Selected routes also get a 4-pixel pen, against 3 pixels for the rest.
					linea.Stroke = new Pen(ruta->RUTA_Seleccionada != 0 ? Color.Red : Color.Blue, ruta->RUTA_Seleccionada != 0 ? 4f : 3f);
					routeOverlay.Routes.Add(linea);
				}
				for (_WAYPOINT* wp = ruta->WayPoints; wp != null; wp = wp->Siguiente)
				{
					PointLatLng punto = new PointLatLng(*(double*)((nint)wp + 6192), *(double*)((nint)wp + 6184));
					if (*(byte*)((nint)Papa + 7717) != 0)
					{
						GMapMarker marca = wp->WP_Seleccionado != 0 ? (GMapMarker)new GMapMarkerGoogleRed(punto) : new GMapMarkerGoogleGreen(punto);
						marca.ToolTipText = Module1.LeerTexto(wp, 4);
						markOverlay.Markers.Add(marca);
					}
				}
			}
			gMapControl1.Overlays.Add(routeOverlay);
			gMapControl1.Overlays.Add(markOverlay);
			if (ajustar)
			{
				// Zooms to the rectangle around all routes. A negative height skips the zoom.
				RectLatLng area = Module1.RectanguloRutas(lib->Primera, null);
				if (area.HeightLat >= 0)
					gMapControl1.SetZoomToFitRect(area);
			}
			// The view may have changed, so degrees per pixel is recomputed before painting.
			CalculaUnPixelGeograficas();
			gMapControl1.Refresh();
		}
		
		// Un waypoint del mapa pasa a seleccionado (rojo) o deja de estarlo (verde)
		public unsafe void seleccionarWayPoint(GMapMarker item)
		{
			// A marker that is not in the waypoints overlay is left alone.
			int i = markOverlay.Markers.IndexOf(item);
			if (i < 0)
				return;
			// Selection is carried by marker type, so the marker is replaced by one of the other
			// colour at the same position, keeping its tooltip and Tag.
			GMapMarker marca = item is GMapMarkerGoogleRed ? (GMapMarker)new GMapMarkerGoogleGreen(item.Position) : new GMapMarkerGoogleRed(item.Position);
			marca.ToolTipText = item.ToolTipText;
			marca.Tag = item.Tag;
			markOverlay.Markers[i] = marca;
		}
		
		// En edición, el clic izquierdo hace lo que pide la herramienta (el de una marca ya se atendió en
		// OnMarkerClick); el derecho acaba la ruta que se está creando
		private unsafe void gMapControl1_MouseClick(object sender, MouseEventArgs e)
		{
			// The flag is read and cleared before any return, so a consumed marker click affects
			// only this one click. Freehand drawing also stops here.
			bool marcaPulsada = cancelarBotonIzquierdo;
			cancelarBotonIzquierdo = false;
			botonIzquierdoPulsandolo = false;
			// Viewing mode ignores map clicks; marker clicks in that mode were already handled in
			// OnMarkerClick.
			if (modoEdicion == 0 || marcaPulsada)
				return;
			localX = e.X;
			localY = e.Y;
			PointLatLng p = gMapControl1.FromLocalToLatLng(e.X, e.Y);
			rx = p.Lng;
			ry = p.Lat;
			// Point count of the route being edited, or 0 when there is none.
			int n = crearRuta == null ? 0 : crearRuta.Points.Count;
			// A right click ends route drawing only in mode 1; in other modes it just clears the
			// rubber band below. Buttons other than left and right do nothing.
			if (e.Button == MouseButtons.Right)
				pincharPuntoInicial |= modoEdicion == 1;
			else if (e.Button != MouseButtons.Left)
				return;
			else if (unirRuta)
			{
				// Joining happens once per request: the route under the click has its points
				// appended after crearRuta's last point and is then removed from the map.
				unirRuta = false;
				GMapRoute otra = Module1.RutaEn(this, p, crearRuta);
				if (otra != null)
				{
					crearRuta.Points.AddRange(otra.Points);
					routeOverlay.Routes.Remove(otra);
					Module1.EditarRuta(this, crearRuta);
				}
			}
			else if (modoEdicion == 1 && pincharPuntoInicial)
			{
				// The clicked point becomes the first vertex of a new route, which becomes the
				// route being edited.
				GMapRoute nueva = new GMapRoute(new[] { p }, "New trail");
				routeOverlay.Routes.Add(nueva);
				Module1.EditarRuta(this, nueva);
				pincharPuntoInicial = false;
			}
			else if (modoEdicion == 1)
			{
				// The new vertex goes right after the active one, and the active index moves onto
				// it: with active 2 of 5 points, the vertex is inserted at 3 and 3 becomes active.
				// Nothing is added unless Module1.Pixeles gives at least 3 for the active vertex.
				if (n > 0 && Module1.Pixeles(this, crearRuta.Points[nPuntoActivo]) >= 3)
					crearRuta.Points.Insert(++nPuntoActivo, p);
			}
			else if (modoEdicion == 2)
			{
				// Picks the route under the click for editing and makes its vertex closest to the
				// click, measured by Module1.Distancia, the active one.
				GMapRoute ruta = Module1.RutaEn(this, p, null);
				if (ruta != null)
				{
					Module1.EditarRuta(this, ruta);
					for (int i = 0; i < ruta.Points.Count; i++)
						if (Module1.Distancia(p, ruta.Points[i], ruta.Points[i]) < Module1.Distancia(p, ruta.Points[nPuntoActivo], ruta.Points[nPuntoActivo]))
							nPuntoActivo = i;
				}
			}
			else if (moverVertice && n > 0)
				crearRuta.Points[nPuntoActivo] = p;
			else if (modoEdicion == 4)
				CrearWayPoint();
			else if (moverRuta)
			{
				// Moving a selection ends on this click and returns to mode 2.
				Module1.MoverSeleccion(this, p);
				moverRuta = false;
				modoEdicion = 2;
			}
			// The rubber band is cleared after every handled click.
			crearRutaGoma.Points.Clear();
			Module1.MostrarVertice(this);
		}
		
		// La posición del ratón va a rx/ry (longitud, latitud) y localX/localY; sin edición, a la línea de estado.
		// En edición la goma va del vértice activo al ratón (creando) o de sus vecinos al ratón (moviéndolo),
		// con el botón izquierdo pulsado cada 8 píxeles se añade un vértice, y lo que se mueve sigue al ratón.
		private unsafe void gMapControl1_MouseMove(object sender, MouseEventArgs e)
		{
			localX = e.X;
			localY = e.Y;
			PointLatLng p = gMapControl1.FromLocalToLatLng(e.X, e.Y);
			rx = p.Lng;
			ry = p.Lat;
			if (modoEdicion == 0)
			{
				// The status text is written only when both the parent and its status string are
				// set.
				if (Papa != null && stringEstado != null)
				{
					Module1.AsignarString((ATL.CSimpleStringT*)stringEstado, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Lat {0:F6}  Lng {1:F6}", ry, rx));
					Module1.ActualizarEstado((CMimefenDlg*)Papa, false);
				}
				return;
			}
			// Freehand drawing stops as soon as the left button is no longer held, even if no
			// click event followed.
			if ((e.Button & MouseButtons.Left) == 0)
				botonIzquierdoPulsandolo = false;
			int n = crearRuta == null ? 0 : crearRuta.Points.Count;
			// The rubber band is rebuilt from scratch on every move.
			crearRutaGoma.Points.Clear();
			if (moverRuta)
				Module1.MoverSeleccion(this, p);
			else if (n > 0 && modoEdicion == 1 && !pincharPuntoInicial && !unirRuta)
			{
				// While the button is held, a vertex is inserted after the active one once
				// Module1.Pixeles reports 8 or more for it. The band then runs from the active
				// vertex to the pointer.
				if (botonIzquierdoPulsandolo && Module1.Pixeles(this, crearRuta.Points[nPuntoActivo]) >= 8)
					crearRuta.Points.Insert(++nPuntoActivo, p);
				crearRutaGoma.Points.Add(crearRuta.Points[nPuntoActivo]);
				crearRutaGoma.Points.Add(p);
			}
			else if (n > 0 && moverVertice)
			{
				// The band joins the moved vertex's neighbours through the pointer. The first
				// vertex has no previous neighbour and the last has no next, so a one-point route
				// shows only the pointer.
				if (nPuntoActivo > 0)
					crearRutaGoma.Points.Add(crearRuta.Points[nPuntoActivo - 1]);
				crearRutaGoma.Points.Add(p);
				if (nPuntoActivo < n - 1)
					crearRutaGoma.Points.Add(crearRuta.Points[nPuntoActivo + 1]);
			}
			Module1.MostrarVertice(this);
		}
	}
}
