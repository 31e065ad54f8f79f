using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Mimefen;

// La edición de rutas en el mapa. ToolBarEditTrails vive en su propia ventana (Papa) y sus 13 botones
// envían 1028 con 1..13 al diálogo (Abuelo). El estado está en GMapMimefen: modoEdicion es la herramienta
// (1 crear, 2 seleccionar, 3 mover vértice, 4 nuevo waypoint, 9 mover); crearRuta, la ruta que se edita.
// Mientras se edita, el mapa tiene tres capas: las rutas (Tag: el _RUTA* del que salen), los waypoints
// (Tag: su _WAYPOINT*) y la de edición (la goma y el cuadro del vértice activo).
internal partial class Module1
{
	/// <summary>
	/// Indexed by the tool's wParam in MensajeEdicion (1 to 4 and 9); the null slots are never
	/// used.
	/// </summary>
	private static readonly string[] ayudaEdicion = {
		null, "Create trail: click to add vertices, hold the button to draw, right click to end",
		"Select: click on a trail or a waypoint", "Move vertex: click where it goes",
		"New waypoint: click on its place", null, null, null, null, "Move: click where the selection goes" };

	// El botón Edition de ToolBarMimefen: muestra la barra de edición (la ruta activa pasa a editarse) o la
	// oculta, y entonces la edición acaba sin guardar
	internal static unsafe void AbrirCerrarEdicion(CMimefenDlg* dlg)
	{
		// The int at +32 of the dialog is its window handle, which here belongs to a Form.
		Form ventana = (Form)Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)));
		// The bar is looked up among the owned forms, so it is built once and later toggles reuse
		// it.
		ToolBarEditTrails barra = BarraEdicion(ventana);
		if (barra == null)
		{
			barra = new ToolBarEditTrails();
			Form marco = new Form { Text = "Edition", FormBorderStyle = FormBorderStyle.FixedToolWindow, ShowInTaskbar = false,
				StartPosition = FormStartPosition.Manual, ClientSize = barra.toolStrip1.Size, Owner = ventana };
			marco.Controls.Add(barra);
			IntPtr dialogo = (IntPtr)dlg;
			// A user close is cancelled and turned into a toggle. The form is then only hidden and
			// the edition ends without saving.
			marco.FormClosing += (s, e) =>
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					AbrirCerrarEdicion((CMimefenDlg*)dialogo);
				}
			};
			// Papa is an 84-byte CWnd that only carries the frame's handle, so the CDialog calls
			// can work on the managed frame.
			barra.Papa = (CWnd*)@new(84u);
			barra.Papa->m_hWnd = (HWND__*)marco.Handle;
			LibTraducirVentana((CDialog*)barra.Papa);
			barra.Abuelo = (CWnd*)dlg;
		}
		Form papa = (Form)Control.FromHandle((IntPtr)barra.Papa->m_hWnd);
		if (papa.Visible)
			TerminarEdicion(dlg, false);
		else
		{
			// Places the bar 20 pixels in from the right edge and 60 down, clamped so it never
			// goes left of the client origin.
			papa.Location = ventana.PointToScreen(new Point(Math.Max(0, ventana.ClientSize.Width - papa.Width - 20), 60));
			papa.Show();
			IniciarEdicion(dlg);
		}
	}

	private static ToolBarEditTrails BarraEdicion(Form ventana)
	{
		// Returns the first owned form whose first control is the bar, or null before the first
		// call.
		foreach (Form propia in ventana.OwnedForms)
			if (propia.Controls.Count > 0 && propia.Controls[0] is ToolBarEditTrails)
				return (ToolBarEditTrails)propia.Controls[0];
		return null;
	}

	// El mapa pasa a edición con todas las rutas y waypoints de la librería; la ruta activa es la editada
	internal static unsafe void IniciarEdicion(CMimefenDlg* dlg)
	{
		GMapMimefen mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		GMapControl control = mapa.gMapControl1;
		CLibreriaMimefen* lib = (CLibreriaMimefen*)((byte*)dlg + 26744);
		// The overlays are rebuilt in a fixed order (routes, waypoints, edition). MostrarVertice
		// reads overlay 2, route 1 as the vertex square.
		control.Overlays.Clear();
		mapa.routeOverlay = new GMapOverlay(control, "Rutas");
		mapa.markOverlay = new GMapOverlay(control, "WayPoints");
		GMapOverlay edicion = new GMapOverlay(control, "Edicion");
		GMapRoute editada = null;
		for (_RUTA* ruta = lib->Primera; ruta != null; ruta = ruta->Siguiente)
		{
			// Tag keeps the _RUTA* as an int. GuardarEdicion uses it to reuse the block; a route
			// without it is saved as new.
			GMapRoute linea = new GMapRoute(null, LeerTexto(ruta, 4)) { Tag = (int)ruta };
			// Points are built from the latitude at +40 and the longitude at +32. GuardarEdicion
			// matches stored points by the same pair.
			for (_TRACKPOINT* tp = ruta->TrackPoints; tp != null; tp = tp->Siguiente)
				linea.Points.Add(new PointLatLng(*(double*)((byte*)tp + 40), *(double*)((byte*)tp + 32)));
			mapa.routeOverlay.Routes.Add(linea);
			// The route at +28064 becomes the edited one. If none matches, editing starts with no
			// route.
			if ((int)ruta == *(int*)((byte*)dlg + 28064))
				editada = linea;
			for (_WAYPOINT* wp = ruta->WayPoints; wp != null; wp = wp->Siguiente)
				mapa.markOverlay.Markers.Add(new GMapMarkerGoogleGreen(new PointLatLng(*(double*)((byte*)wp + 6192), *(double*)((byte*)wp + 6184)))
					{ ToolTipText = LeerTexto(wp, 4), Tag = (int)wp });
		}
		mapa.crearRutaGoma = new GMapRoute(null, "Goma") { Stroke = new Pen(Color.DimGray, 2f) { DashStyle = DashStyle.Dash } };
		edicion.Routes.Add(mapa.crearRutaGoma);
		edicion.Routes.Add(new GMapRoute(null, "Vertice") { Stroke = new Pen(Color.DarkOrange, 3f) });
		control.Overlays.Add(mapa.routeOverlay);
		control.Overlays.Add(mapa.markOverlay);
		control.Overlays.Add(edicion);
		// Editing starts in mode 2 (select). Dragging the map is off so clicks reach the tools,
		// and the menu stays disabled until TerminarEdicion.
		mapa.modoEdicion = 2;
		mapa.pincharPuntoInicial = true;
		mapa.moverVertice = mapa.moverRuta = mapa.unirRuta = mapa.botonIzquierdoPulsandolo = mapa.cancelarBotonIzquierdo = false;
		control.CanDragMap = false;
		((VentanaMimefen)Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)))).menuStrip1.Enabled = false;
		mapa.CalculaUnPixelGeograficas();
		EditarRuta(mapa, editada);
		Estado(dlg, ayudaEdicion[2]);
	}

	// La ruta pasa a ser la editada (en rojo), con su último vértice activo
	internal static unsafe void EditarRuta(GMapMimefen mapa, GMapRoute ruta)
	{
		mapa.crearRuta = ruta;
		foreach (GMapRoute linea in mapa.routeOverlay.Routes)
			linea.Stroke = new Pen(linea == ruta ? Color.Red : Color.Blue, linea == ruta ? 4f : 3f);
		mapa.rutaActiva = ruta != null && ruta.Tag is int ? (_RUTA*)(int)ruta.Tag : null;
		// An empty route leaves the active vertex at -1; MostrarVertice clamps it only when there
		// are points.
		mapa.nPuntoActivo = ruta == null ? 0 : ruta.Points.Count - 1;
		MostrarVertice(mapa);
	}

	// Un cuadro de 10 píxeles alrededor del vértice activo
	internal static void MostrarVertice(GMapMimefen mapa)
	{
		GMapControl control = mapa.gMapControl1;
		// Outside edition there are fewer than three overlays, so there is no square to draw.
		if (control.Overlays.Count < 3)
			return;
		GMapRoute cuadro = control.Overlays[2].Routes[1];
		cuadro.Points.Clear();
		if (mapa.crearRuta != null && mapa.crearRuta.Points.Count > 0)
		{
			mapa.nPuntoActivo = Math.Max(0, Math.Min(mapa.nPuntoActivo, mapa.crearRuta.Points.Count - 1));
			GPoint p = control.FromLatLngToLocal(mapa.crearRuta.Points[mapa.nPuntoActivo]);
			// Corners 0, 1, 2, 3 and 0 again give (-5,-5), (5,-5), (5,5), (-5,5) and back, closing
			// the square.
			foreach (int esquina in new[] { 0, 1, 2, 3, 0 })
				cuadro.Points.Add(control.FromLocalToLatLng((int)p.X + (esquina == 1 || esquina == 2 ? 5 : -5), (int)p.Y + (esquina >= 2 ? 5 : -5)));
		}
		control.UpdateRouteLocalPosition(cuadro);
	}

	// Distancia en grados del punto p al segmento a-b
	internal static double Distancia(PointLatLng p, PointLatLng a, PointLatLng b)
	{
		double dx = b.Lng - a.Lng, dy = b.Lat - a.Lat, l = dx * dx + dy * dy;
		// t is the projection of p on a-b, clamped to [0, 1]; a zero-length segment uses a.
		// Example: p (1,1), a (0,0), b (0,2) gives t = 0.5 and distance 1.
		double t = l == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.Lng - a.Lng) * dx + (p.Lat - a.Lat) * dy) / l));
		dx = a.Lng + t * dx - p.Lng;
		dy = a.Lat + t * dy - p.Lat;
		return Math.Sqrt(dx * dx + dy * dy);
	}

	// La ruta más cercana a p (sin contar excluir) si está a menos de tolerancia grados
	internal static GMapRoute RutaCercana(GMapOverlay rutas, PointLatLng p, GMapRoute excluir, double tolerancia)
	{
		GMapRoute elegida = null;
		foreach (GMapRoute linea in rutas.Routes)
			for (int i = 0; i < linea.Points.Count && linea != excluir; i++)
			{
				// For the last index the segment collapses to that point, so a one-point route is
				// measured as a point.
				double d = Distancia(p, linea.Points[i], linea.Points[Math.Min(i + 1, linea.Points.Count - 1)]);
				// The tolerance shrinks to each hit, so the closest route wins; on ties (<=) the
				// later one is kept.
				if (d <= tolerancia)
				{
					tolerancia = d;
					elegida = linea;
				}
			}
		return elegida;
	}

	// Lo que se elige con el ratón está a menos de 6 píxeles
	internal static GMapRoute RutaEn(GMapMimefen mapa, PointLatLng p, GMapRoute excluir) =>
		RutaCercana(mapa.routeOverlay, p, excluir, 6 * Math.Abs(mapa.unPixelGeograficas));

	// Píxeles entre el ratón (localX, localY) y un punto
	internal static double Pixeles(GMapMimefen mapa, PointLatLng punto)
	{
		GPoint p = mapa.gMapControl1.FromLatLngToLocal(punto);
		return Math.Sqrt((p.X - mapa.localX) * (p.X - mapa.localX) + (p.Y - mapa.localY) * (p.Y - mapa.localY));
	}

	// Lleva lo seleccionado (los waypoints rojos o, si no hay, la ruta editada) de modo que su primer
	// waypoint o el vértice activo quede en p
	internal static void MoverSeleccion(GMapMimefen mapa, PointLatLng p)
	{
		List<GMapMarker> rojas = new List<GMapMarker>();
		foreach (GMapMarker marca in mapa.markOverlay.Markers)
			if (marca is GMapMarkerGoogleRed)
				rojas.Add(marca);
		if (rojas.Count == 0 && (mapa.crearRuta == null || mapa.crearRuta.Points.Count == 0))
			return;
		// The whole selection shifts by the same dLat and dLng. The route moves only when no
		// waypoint is red.
		PointLatLng ancla = rojas.Count > 0 ? rojas[0].Position : mapa.crearRuta.Points[mapa.nPuntoActivo];
		double dLat = p.Lat - ancla.Lat, dLng = p.Lng - ancla.Lng;
		foreach (GMapMarker marca in rojas)
			marca.Position = new PointLatLng(marca.Position.Lat + dLat, marca.Position.Lng + dLng);
		for (int i = 0; rojas.Count == 0 && i < mapa.crearRuta.Points.Count; i++)
			mapa.crearRuta.Points[i] = new PointLatLng(mapa.crearRuta.Points[i].Lat + dLat, mapa.crearRuta.Points[i].Lng + dLng);
		mapa.gMapControl1.Invalidate();
	}

	// 1028: los botones de ToolBarEditTrails
	internal static unsafe int MensajeEdicion(CMimefenDlg* dlg, uint wParam, int lParam)
	{
		GMapMimefen mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		if (mapa.modoEdicion == 0)
			return 0;
		GMapRoute ruta = mapa.crearRuta;
		// Number of points in the edited route; 0 when no route is edited.
		int n = ruta == null ? 0 : ruta.Points.Count;
		string texto = null;
		// These buttons need an edited route; 9 (move) also works with selected waypoints alone.
		if (ruta == null && Array.IndexOf(new uint[] { 3, 6, 7, 8, 10, 11, 12 }, wParam) >= 0
			|| wParam == 9 && ruta == null && !mapa.hayWayPointsSeleccionados())
			texto = "No trail edited: select one or create it";
		else
			switch (wParam)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 9:
					mapa.modoEdicion = (int)wParam;
					// Only the tool chosen is set; any pending join is dropped.
					mapa.pincharPuntoInicial = wParam == 1;
					mapa.moverVertice = wParam == 3;
					mapa.moverRuta = wParam == 9;
					mapa.unirRuta = false;
					texto = ayudaEdicion[wParam];
					break;
				case 5:
					if (mapa.hayWayPointsSeleccionados())
						mapa.BorrarWaypointsSelected();
					else
						texto = "No waypoint selected";
					break;
				case 6:
					// Removes the active vertex and makes the previous one active; at index 0 it
					// becomes -1 and MostrarVertice clamps it to 0. A route of two points or fewer
					// is removed whole.
					if (n > 2)
						ruta.Points.RemoveAt(mapa.nPuntoActivo--);
					else
					{
						mapa.routeOverlay.Routes.Remove(ruta);
						EditarRuta(mapa, null);
						mapa.pincharPuntoInicial = true;
						texto = "Trail deleted";
					}
					break;
				case 7:
				case 8:
					// Steps the active vertex; MostrarVertice clamps it to the route.
					mapa.nPuntoActivo += wParam == 7 ? -1 : 1;
					break;
				case 10:
					mapa.InvertirRuta();
					break;
				case 11:
					// Both halves keep the active vertex. For example, n = 5 with active 2 leaves
					// points 0..2 here and gives 2..4 to the new route, which has no Tag and is
					// saved as new.
					if (mapa.nPuntoActivo > 0 && mapa.nPuntoActivo < n - 1)
					{
						GMapRoute segunda = new GMapRoute(ruta.Points.GetRange(mapa.nPuntoActivo, n - mapa.nPuntoActivo), ruta.Name);
						ruta.Points.RemoveRange(mapa.nPuntoActivo + 1, n - mapa.nPuntoActivo - 1);
						mapa.routeOverlay.Routes.Insert(mapa.routeOverlay.Routes.IndexOf(ruta) + 1, segunda);
						EditarRuta(mapa, ruta);
						texto = "Trail broken in two";
					}
					else
						texto = "Break: make a middle vertex active";
					break;
				case 12:
					mapa.unirRuta = true;
					texto = "Join: click on the trail to add at the end";
					break;
				// Returns before MostrarVertice, since TerminarEdicion already left edit mode.
				case 13:
					TerminarEdicion(dlg, true);
					return 0;
			}
		MostrarVertice(mapa);
		if (texto == null && mapa.crearRuta != null)
			texto = "Vertex " + (mapa.nPuntoActivo + 1) + " of " + mapa.crearRuta.Points.Count;
		Estado(dlg, texto ?? "");
		mapa.gMapControl1.Invalidate();
		return 0;
	}

	// Acaba la edición: guardando (las rutas del mapa vuelven a la librería, la tabla se rellena) o no
	internal static unsafe void TerminarEdicion(CMimefenDlg* dlg, bool guardar)
	{
		GMapMimefen mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		VentanaMimefen ventana = (VentanaMimefen)Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)));
		// GuardarEdicion frees the old track point and waypoint blocks, so the table's pointers to
		// them are cleared. The new active route is stored before mapa.rutaActiva and LlenarTabla
		// read it.
		if (guardar)
		{
			*(int*)((byte*)dlg + 28064) = (int)GuardarEdicion(dlg, mapa);
			TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
			tabla.rutaActiva = null;
			tabla.tpActivo = null;
			tabla.wpActivo = null;
			*tabla.modificado = true;
		}
		mapa.modoEdicion = 0;
		mapa.pincharPuntoInicial = true;
		mapa.moverVertice = mapa.moverRuta = mapa.unirRuta = mapa.botonIzquierdoPulsandolo = false;
		mapa.crearRuta = mapa.crearRutaGoma = null;
		mapa.rutaActiva = (_RUTA*)*(int*)((byte*)dlg + 28064);
		mapa.gMapControl1.CanDragMap = true;
		ventana.menuStrip1.Enabled = true;
		BarraEdicion(ventana).FindForm().Hide();
		LlenarTabla(dlg, true, *(int*)((byte*)dlg + 28064));
		mapa.DibujarGMapRutas(false);
		Estado(dlg, guardar ? "Edition saved" : "Edition cancelled");
	}

	// Las rutas y waypoints del mapa pasan a la librería en su orden, con track points y waypoints nuevos;
	// la UTM sale de la latitud y longitud (CGeoUTM, WGS84) en el huso de la ruta (+13424; si no lo tiene, el
	// de la ruta de su primer punto copiado o el de su primer punto nuevo); los puntos que no se movieron copian
	// su bloque (elevaciones, fechas). Cada waypoint vuelve a su ruta si sigue, si no a la ruta más cercana.
	// Devuelve la ruta que se editaba.
	internal static unsafe _RUTA* GuardarEdicion(CMimefenDlg* dlg, GMapMimefen mapa)
	{
		CLibreriaMimefen* lib = (CLibreriaMimefen*)((byte*)dlg + 26744);
		CGeoUTM geo = default(CGeoUTM);
		CGeoUTM* utm = &geo;
		IniciarGeoUTM(utm);
		// Built before any list is freed. Identical positions keep the last point seen; a moved
		// vertex finds no match and is saved as new.
		Dictionary<PointLatLng, int> guardados = new Dictionary<PointLatLng, int>();
		for (_RUTA* r = lib->Primera; r != null; r = r->Siguiente)
			for (_TRACKPOINT* tp = r->TrackPoints; tp != null; tp = tp->Siguiente)
				guardados[new PointLatLng(*(double*)((byte*)tp + 40), *(double*)((byte*)tp + 32))] = (int)tp;
		GMapOverlay lineas = mapa.routeOverlay;
		// Waypoints with no route left get an empty route to hang from.
		if (lineas.Routes.Count == 0 && mapa.markOverlay.Markers.Count > 0)
			lineas.Routes.Add(new GMapRoute(null, "Waypoints"));
		int n = lineas.Routes.Count, numero = MaximoNumeroRuta(lib);
		int[] rutas = new int[n];
		List<int>[] tps = new List<int>[n], wps = new List<int>[n];
		for (int i = 0; i < n; i++)
		{
			GMapRoute linea = lineas.Routes[i];
			// A Tag is reused only if it is still a route of the library. New routes take numbers
			// above the current maximum.
			_RUTA* ruta = linea.Tag is int && IndiceRuta(lib, (_RUTA*)(int)linea.Tag) >= 0 ? (_RUTA*)(int)linea.Tag : null;
			if (ruta == null)
			{
				ruta = (_RUTA*)@new(13480u);
				*(int*)ruta = ++numero;
				EscribirTexto(ruta, 4, linea.Name, 256);
			}
			rutas[i] = (int)ruta;
			tps[i] = new List<int>();
			wps[i] = new List<int>();
			short huso = *(short*)((byte*)ruta + 13424);
			foreach (PointLatLng p in linea.Points)
			{
				// 224 bytes, of which 216 are copied. The links at +216 and +220 are set later by
				// Enlazar.
				_TRACKPOINT* tp = (_TRACKPOINT*)@new(224u);
				int guardado;
				if (guardados.TryGetValue(p, out guardado))
				{
					Buffer.MemoryCopy((void*)guardado, tp, 216, 216);
					if (huso == 0)
						huso = *(short*)((byte*)RutaDeTrackPoint(lib, (_TRACKPOINT*)guardado) + 13424);
				}
				else
				{
					*(double*)((byte*)tp + 32) = p.Lng;
					*(double*)((byte*)tp + 40) = p.Lat;
					GeograficasAUTM(utm, p.Lat, p.Lng, (double*)((byte*)tp + 8), (double*)((byte*)tp + 16), &huso, huso != 0);
				}
				// Track points are renumbered from 1 in map order.
				tp->TP_Seleccionado = 0;
				*(int*)((byte*)tp + 180) = tps[i].Count + 1;
				tps[i].Add((int)tp);
			}
			*(short*)((byte*)ruta + 13424) = huso;
		}
		foreach (GMapMarker marca in mapa.markOverlay.Markers)
		{
			int viejo = marca.Tag is int ? (int)marca.Tag : 0;
			// A waypoint stays with its route if that route was kept. Otherwise it goes to the
			// nearest route, or to route 0 when no route has points.
			int i = viejo != 0 ? Array.IndexOf(rutas, (int)RutaDeWayPoint(lib, (_WAYPOINT*)viejo)) : -1;
			if (i < 0)
				i = Math.Max(0, lineas.Routes.IndexOf(RutaCercana(lineas, marca.Position, null, double.MaxValue)));
			// 6888 bytes, of which 6880 are copied. The links at +6880 and +6884 are set by
			// Enlazar.
			_WAYPOINT* wp = (_WAYPOINT*)@new(6888u);
			if (viejo != 0)
				Buffer.MemoryCopy((void*)viejo, wp, 6880, 6880);
			else
			{
				*(int*)wp = -1;
				EscribirTexto(wp, 4, marca.ToolTipText, 256);
			}
			PointLatLng p = marca.Position;
			// UTM is recomputed only for new or moved waypoints, in the zone of the route they end
			// in.
			if (viejo == 0 || p.Lng != *(double*)((byte*)wp + 6184) || p.Lat != *(double*)((byte*)wp + 6192))
			{
				*(double*)((byte*)wp + 6184) = p.Lng;
				*(double*)((byte*)wp + 6192) = p.Lat;
				short huso = *(short*)(rutas[i] + 13424);
				GeograficasAUTM(utm, p.Lat, p.Lng, (double*)((byte*)wp + 6160), (double*)((byte*)wp + 6168), &huso, huso != 0);
			}
			wp->WP_Seleccionado = 0;
			wps[i].Add((int)wp);
		}
		// The next route is read before free. All old lists are deleted, but only after every copy
		// above.
		for (_RUTA* r = lib->Primera, siguiente = null; r != null; r = siguiente)
		{
			siguiente = r->Siguiente;
			BorrarLista(lib, (_TRACKPOINT**)((byte*)r + 13464));
			BorrarLista(lib, (_WAYPOINT**)((byte*)r + 13468));
			if (Array.IndexOf(rutas, (int)r) < 0)
				free(r);
		}
		// The routes are relinked in map order through +13472 and +13476.
		lib->Primera = (_RUTA*)Enlazar(rutas, 13472, 13476);
		for (int i = 0; i < n; i++)
		{
			// New waypoints (number -1) are numbered after the highest number in their route.
			int maximo = 0;
			foreach (int w in wps[i])
				maximo = Math.Max(maximo, *(int*)w);
			foreach (int w in wps[i])
				if (*(int*)w == -1)
					*(int*)w = ++maximo;
			*(int*)(rutas[i] + 13464) = Enlazar(tps[i], 216, 220);
			*(int*)(rutas[i] + 13468) = Enlazar(wps[i], 6880, 6884);
		}
		int editada = mapa.crearRuta == null ? -1 : lineas.Routes.IndexOf(mapa.crearRuta);
		return editada < 0 ? null : (_RUTA*)rutas[editada];
	}

	// Encadena los bloques en su orden (siguiente y anterior a esos desplazamientos); devuelve el primero
	private static unsafe int Enlazar(IList<int> bloques, int siguiente, int anterior)
	{
		// Each block links to its neighbours; the ends get 0. An empty list returns 0.
		for (int i = 0; i < bloques.Count; i++)
		{
			*(int*)(bloques[i] + siguiente) = i + 1 < bloques.Count ? bloques[i + 1] : 0;
			*(int*)(bloques[i] + anterior) = i > 0 ? bloques[i - 1] : 0;
		}
		return bloques.Count > 0 ? bloques[0] : 0;
	}
}
