/*
 * Drives trail editing end to end in a Ventana. Editar opens the edition toolbar with message 1029
 * and parameter 11, and Boton sends toolbar buttons as message 1028 to the handle at +32 of the
 * dialog. Clic and Raton act at the pixels the map projects from longitude and latitude. Each test
 * checks the map's edition state, its routes and markers, the status label or, after Exit, the
 * records saved in the library. Each test then closes the window with Cerrar.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Mimefen;
using Xunit;

// Edition as the user does it: the edition toolbar's buttons (1028 to the dialog) and the mouse on the map,
// raised through the map control's own OnMouseDown/OnMouseMove/OnMouseClick at the pixels of the projection.
public unsafe class EdicionTests
{
	/// <summary>
	/// Takes longitude first and swaps it into PointLatLng's latitude-first order, so P(-3.4, 40.6)
	/// means latitude 40.6.
	/// </summary>
	private static PointLatLng P(double lng, double lat) => new PointLatLng(lat, lng);

	private static GPoint Pixel(Ventana v, PointLatLng p) => v.Mapa.gMapControl1.FromLatLngToLocal(p);

	private static void Raton(Ventana v, string evento, PointLatLng p, MouseButtons boton = MouseButtons.Left, int dy = 0)
	{
		GPoint pixel = Pixel(v, p);
		v.Raton(evento, pixel.X, pixel.Y + dy, boton);
	}

	// dy = -15 clicks on the pin of a marker whose tip is at p
	private static void Clic(Ventana v, PointLatLng p, int dy = 0)
	{
		// A full press, release and click, so that one left click reaches the map.
		Raton(v, "MouseDown", p, MouseButtons.Left, dy);
		Raton(v, "MouseUp", p, MouseButtons.Left, dy);
		Raton(v, "MouseClick", p, MouseButtons.Left, dy);
	}

	private static void Boton(Ventana v, int n) => Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1028, n, 0);

	// The Edition button of ToolBarMimefen, with trail 1 active or none
	private static Ventana Editar(bool ruta1)
	{
		Ventana v = new Ventana();
		*(int*)((byte*)v.dlg + 28064) = ruta1 ? (int)v.ruta1 : 0;
		// The dialog slot at +28064 has just been set to trail 1 or to 0. Sending 1029 with 11
		// opens edition, and sending it again closes it.
		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1029, 11, 0);
		return v;
	}

	[Fact]
	public void LaBarraDeEdicionSeAbreEnSuVentanaYAlCerrarseNoGuarda()
	{
		Ventana v = Editar(true);
		Form papa = v.ventana.OwnedForms[0];
		ToolBarEditTrails barra = (ToolBarEditTrails)papa.Controls[0];
		Assert.True(papa.Visible);
		Assert.Equal((int)papa.Handle, (int)barra.Papa->m_hWnd);
		Assert.True(barra.Abuelo == (CWnd*)v.dlg);
		Assert.Equal(2, v.Mapa.modoEdicion);
		Assert.Same(v.Mapa.routeOverlay.Routes[0], v.Mapa.crearRuta);
		Assert.True(v.Mapa.rutaActiva == v.ruta1);
		Assert.False(v.Mapa.gMapControl1.CanDragMap);
		barra.buttonDelete.PerformClick();
		// Trail 1 has three vertices, so deleting one leaves two on the map while edition is open.
		Assert.Equal(2, v.Mapa.crearRuta.Points.Count);

		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1029, 11, 0);
		Assert.False(papa.Visible);
		Assert.Equal(0, v.Mapa.modoEdicion);
		Assert.True(v.Mapa.gMapControl1.CanDragMap);
		// After closing, vertex 2 still exists and the route is drawn again with three points, so
		// closing did not save the delete.
		Assert.True(Module1.DameTrackPoint(v.lib, v.ruta1, 2) != null);
		Assert.Equal(3, v.Mapa.routeOverlay.Routes[0].Points.Count);
		v.Cerrar();
	}

	[Fact]
	public void CrearRutaConClicsGomaYBotonPulsado()
	{
		Ventana v = Editar(false);
		Boton(v, 1);
		PointLatLng a = P(-3.4, 40.6), b = P(-3.3, 40.6), c = P(-3.3, 40.7), d = P(-3.2, 40.75);
		Clic(v, a);
		Clic(v, b);
		GMapRoute ruta = v.Mapa.crearRuta;
		Assert.Equal(3, v.Mapa.routeOverlay.Routes.Count);
		// Points are compared as pixels, the precision at which clicks place them.
		Assert.Equal(new[] { Pixel(v, a), Pixel(v, b) }, ruta.Points.ConvertAll(p => Pixel(v, p)));
		Raton(v, "MouseDown", b);
		// Moving with the button down drags in a third point at c. Moving with no button only
		// stretches the rubber band from c to d.
		Raton(v, "MouseMove", c);
		Assert.Equal(3, ruta.Points.Count);
		Assert.Equal(Pixel(v, c), Pixel(v, ruta.Points[2]));
		Raton(v, "MouseMove", d, MouseButtons.None);
		Assert.Equal(3, ruta.Points.Count);
		Assert.Equal(new[] { Pixel(v, c), Pixel(v, d) }, v.Mapa.crearRutaGoma.Points.ConvertAll(p => Pixel(v, p)));
		v.Cerrar();
	}

	[Fact]
	public void SeleccionarRutaYWayPoint()
	{
		Ventana v = Editar(false);
		Clic(v, P(-2.95, 41.0));
		Assert.Same(v.Mapa.routeOverlay.Routes[1], v.Mapa.crearRuta);
		Assert.True(v.Mapa.rutaActiva == v.ruta2);
		// dy = -15 hits the marker's pin. One click turns the marker red and a second turns it
		// green, while the edited route stays trail 2.
		Clic(v, P(-3.7, 40.4), -15);
		Assert.IsType<GMapMarkerGoogleRed>(v.Mapa.markOverlay.Markers[0]);
		Assert.Same(v.Mapa.routeOverlay.Routes[1], v.Mapa.crearRuta);
		Clic(v, P(-3.7, 40.4), -15);
		Assert.IsType<GMapMarkerGoogleGreen>(v.Mapa.markOverlay.Markers[0]);
		v.Cerrar();
	}

	[Fact]
	public void MoverVerticeYRecorrerlos()
	{
		Ventana v = Editar(true);
		Boton(v, 3);
		Assert.Equal(2, v.Mapa.nPuntoActivo);
		Boton(v, 7);
		Assert.Equal(1, v.Mapa.nPuntoActivo);
		Assert.Equal(5, v.Mapa.gMapControl1.Overlays[2].Routes[1].Points.Count);
		PointLatLng q = P(-3.55, 40.45);
		// A move with no button pressed shows a three-point rubber band, and the click then moves
		// vertex 1 to q.
		Raton(v, "MouseMove", q, MouseButtons.None);
		Assert.Equal(3, v.Mapa.crearRutaGoma.Points.Count);
		Clic(v, q);
		Assert.Equal(Pixel(v, q), Pixel(v, v.Mapa.crearRuta.Points[1]));
		// Button 8 moves the active vertex from 1 to 2 and stops there, at the last of trail 1's
		// three vertices.
		Boton(v, 8);
		Boton(v, 8);
		Assert.Equal(2, v.Mapa.nPuntoActivo);
		v.Cerrar();
	}

	[Fact]
	public void NuevoWayPointYBorrarLosSeleccionados()
	{
		Ventana v = Editar(true);
		PointLatLng q = P(-3.65, 40.45);
		// Button 4 adds a waypoint where the click lands, as a third marker. Button 2 selects the
		// marker at q, and button 5 deletes the selection.
		Boton(v, 4);
		Clic(v, q);
		Assert.Equal(3, v.Mapa.markOverlay.Markers.Count);
		Assert.Equal(Pixel(v, q), Pixel(v, v.Mapa.markOverlay.Markers[2].Position));
		Boton(v, 2);
		Clic(v, q, -15);
		Assert.True(v.Mapa.hayWayPointsSeleccionados());
		Boton(v, 5);
		Assert.Equal(2, v.Mapa.markOverlay.Markers.Count);
		v.Cerrar();
	}

	[Fact]
	public void BorrarVerticeYLaRutaSinVerticesQueGuardar()
	{
		Ventana v = Editar(true);
		// The first delete leaves two vertices with vertex 1 active. The second delete removes the
		// edited route, leaving one route on the map.
		Boton(v, 6);
		Assert.Equal(2, v.Mapa.crearRuta.Points.Count);
		Assert.Equal(1, v.Mapa.nPuntoActivo);
		Boton(v, 6);
		Assert.Null(v.Mapa.crearRuta);
		Assert.Single(v.Mapa.routeOverlay.Routes);
		v.Cerrar();
	}

	[Fact]
	public void MoverWayPointsSeleccionadosYLaRuta()
	{
		Ventana v = Editar(true);
		Clic(v, P(-3.6, 40.5), -15);
		// With a waypoint selected, button 9 moves it with the pointer. The click ends the move,
		// but edition stays open.
		Boton(v, 9);
		PointLatLng q = P(-3.5, 40.6);
		Raton(v, "MouseMove", q, MouseButtons.None);
		Assert.Equal(Pixel(v, q), Pixel(v, v.Mapa.markOverlay.Markers[1].Position));
		Clic(v, q);
		Assert.Equal(2, v.Mapa.modoEdicion);
		Assert.False(v.Mapa.moverRuta);

		// A second click on the pin deselects the waypoint, so button 9 moves the whole route.
		// Vertex 2 goes from (-3.6, 40.5) to (-3.5, 40.55), and vertex 0 must shift by the same
		// 0.1 and 0.05.
		Clic(v, q, -15);
		Boton(v, 9);
		Clic(v, P(-3.5, 40.55));
		GMapRoute ruta = v.Mapa.crearRuta;
		Assert.Equal(Pixel(v, P(-3.5, 40.55)), Pixel(v, ruta.Points[2]));
		Assert.Equal(ruta.Points[2].Lat - 40.5, ruta.Points[0].Lat - 40.4, 9);
		Assert.Equal(ruta.Points[2].Lng + 3.6, ruta.Points[0].Lng + 3.7, 9);
		v.Cerrar();
	}

	[Fact]
	public void InvertirRomperYUnir()
	{
		Ventana v = Editar(true);
		GMapRoute ruta = v.Mapa.crearRuta;
		// Inverting makes (-3.6, 40.5), the former last vertex, the first vertex and sets the
		// active vertex to 0.
		Boton(v, 10);
		Assert.Equal(P(-3.6, 40.5), ruta.Points[0]);
		Assert.Equal(0, v.Mapa.nPuntoActivo);
		Boton(v, 8);
		// Breaking at vertex 1 leaves that vertex both at the end of the edited route and at the
		// start of a new route, three routes in all.
		Boton(v, 11);
		Assert.Equal(3, v.Mapa.routeOverlay.Routes.Count);
		Assert.Equal(new[] { P(-3.6, 40.5), P(-3.6, 40.4) }, ruta.Points);
		Assert.Equal(new[] { P(-3.6, 40.4), P(-3.7, 40.4) }, v.Mapa.routeOverlay.Routes[1].Points);
		// Joining with trail 2 by a click appends its two points and removes its route, leaving
		// two routes.
		Boton(v, 12);
		Clic(v, P(-2.95, 41.0));
		Assert.False(v.Mapa.unirRuta);
		Assert.Equal(2, v.Mapa.routeOverlay.Routes.Count);
		Assert.Equal(new[] { P(-3.6, 40.5), P(-3.6, 40.4), P(-3.0, 41.0), P(-2.9, 41.0) }, ruta.Points);
		v.Cerrar();
	}

	[Fact]
	public void SalirGuardaRutasYWayPointsEnLaLibreria()
	{
		Ventana v = Editar(true);
		Boton(v, 1);
		Clic(v, P(-3.4, 40.6));
		Clic(v, P(-3.3, 40.6));
		Boton(v, 4);
		Clic(v, P(-3.35, 40.58));
		// Button 13 exits and saves. The new trail is linked after trail 2 with number 3 and
		// becomes the value of the dialog's slot at +28064.
		Boton(v, 13);

		Assert.Equal(0, v.Mapa.modoEdicion);
		Assert.False(v.ventana.OwnedForms[0].Visible);
		Assert.True(v.Mapa.gMapControl1.CanDragMap);
		Assert.True(v.lib->Primera == v.ruta1);
		_RUTA* nueva = v.ruta2->Siguiente;
		Assert.Equal(3, *(int*)nueva);
		Assert.Equal(*(int*)((byte*)v.dlg + 28064), (int)nueva);
		// Trail 1's three track points hold 600, 650 and 620 at +48 after saving.
		Assert.Equal(new[] { 600.0, 650, 620 }, new[] { 0, 1, 2 }.Select(i => *(double*)((byte*)Module1.DameTrackPoint(v.lib, v.ruta1, i) + 48)));
		_TRACKPOINT* tp = Module1.DameTrackPoint(v.lib, nueva, 1);
		Assert.Equal(2, *(int*)((byte*)tp + 180));
		Assert.Equal(-3.3, *(double*)((byte*)tp + 32), 2);
		CGeoUTM utm;
		Module1.IniciarGeoUTM(&utm);
		double x, y;
		short huso = 0;
		// +8 and +16 must equal what GeograficasAUTM derives from +40 and +32, where +32 is the
		// longitude -3.3 checked above.
		Module1.GeograficasAUTM(&utm, *(double*)((byte*)tp + 40), *(double*)((byte*)tp + 32), &x, &y, &huso, false);
		Assert.Equal(x, *(double*)((byte*)tp + 8), 3);
		Assert.Equal(y, *(double*)((byte*)tp + 16), 3);
		Assert.InRange(x, 470000, 480000);
		Assert.Equal(30, *(short*)((byte*)nueva + 13424));
		_WAYPOINT* wp = nueva->WayPoints;
		Assert.Equal("New WayPoint", Module1.LeerTexto(wp, 4));
		Assert.Equal(1, *(int*)wp);
		// Trail 1 still has its two waypoints, so the new waypoint went to the new trail.
		int wps = 0;
		for (_WAYPOINT* w = v.ruta1->WayPoints; w != null; w = w->Siguiente)
			wps++;
		Assert.Equal(2, wps);
		Assert.Equal(3, v.Tabla.ultraGrid1.Rows.Count);
		Assert.True(*((bool*)((byte*)v.dlg + 28640)));
		Assert.Equal(3, v.Mapa.routeOverlay.Routes.Count);
		v.Cerrar();
	}

	// Exit/Save after a Break: the broken-off trail keeps its trail's UTM zone, and the heap gets back only its own blocks
	[Fact]
	public void RomperYGuardar()
	{
		Ventana v = Editar(true);
		*(short*)((byte*)v.ruta1 + 13424) = 30;
		// With trail 1's zone set to 30 just above, vertex 1 is made active, the trail is broken
		// there and the edition is saved.
		Boton(v, 7);
		Boton(v, 11);
		Boton(v, 13);
		_RUTA* rota = v.ruta1->Siguiente;
		Assert.Equal(new[] { 3, 30 }, new[] { *(int*)rota, *(short*)((byte*)rota + 13424) });
		// Reads the private heap bounds and free lists by reflection; every free block must lie
		// between inicioMonton and finMonton.
		BindingFlags privado = BindingFlags.NonPublic | BindingFlags.Static;
		long inicio = (long)typeof(Module1).GetField("inicioMonton", privado).GetValue(null);
		long fin = (long)typeof(Module1).GetField("finMonton", privado).GetValue(null);
		foreach (SortedSet<long> libres in ((Dictionary<int, SortedSet<long>>)typeof(Module1).GetField("bloquesLibres", privado).GetValue(null)).Values)
			Assert.All(libres, bloque => Assert.InRange(bloque, inicio, fin));
		v.Cerrar();
	}

	[Fact]
	public void SinEdicionElRatonDaLaPosicionYElClicNoEdita()
	{
		Ventana v = new Ventana();
		Raton(v, "MouseMove", P(-3.65, 40.45), MouseButtons.None);
		// Without edition, a move only reports latitude and longitude in the status label.
		Assert.StartsWith("Lat 40.4", v.ventana.labelEstado.Text);
		Assert.Contains("Lng -3.6", v.ventana.labelEstado.Text);
		Clic(v, P(-3.65, 40.45));
		Boton(v, 1);
		Clic(v, P(-3.65, 40.45));
		Assert.Equal(0, v.Mapa.modoEdicion);
		Assert.Equal(2, v.Mapa.routeOverlay.Routes.Count);
		v.Cerrar();
	}

	[Fact]
	public void MientrasSeEditaLosDemasBotonesYLaTablaEsperan()
	{
		Ventana v = Editar(true);
		// While editing, 1029 with 5 leaves trail 1 unselected and 1025 with 3 adds no trail. The
		// menu strip is disabled.
		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1029, 5, 0);
		Assert.Equal(0, v.ruta1->RUTA_Seleccionada);
		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1025, 3, 0);
		Assert.Equal(2, Module1.MaximoNumeroRuta(v.lib));
		Assert.False(v.ventana.menuStrip1.Enabled);
		v.Cerrar();
	}

	[Fact]
	public void BotonesSinRutaORutaSinVerticeIntermedio()
	{
		Ventana v = Editar(false);
		// With no edited trail, each of these buttons reports the same status instead of acting,
		// and edition stays open.
		foreach (int boton in new[] { 3, 6, 7, 8, 9, 10, 11, 12 })
		{
			Boton(v, boton);
			Assert.StartsWith("No trail edited", v.ventana.labelEstado.Text);
		}
		Boton(v, 5);
		Assert.Equal("No waypoint selected", v.ventana.labelEstado.Text);
		Assert.Equal(2, v.Mapa.modoEdicion);

		Clic(v, P(-2.95, 41.0));
		Boton(v, 11);
		Assert.StartsWith("Break:", v.ventana.labelEstado.Text);
		Boton(v, 12);
		// This join click is expected to join nothing: there are still two routes, and the edited
		// route keeps its two points.
		Clic(v, P(-3.3, 40.1));
		Assert.False(v.Mapa.unirRuta);
		Assert.Equal(2, v.Mapa.routeOverlay.Routes.Count);
		Assert.Equal(2, v.Mapa.crearRuta.Points.Count);

		// Closing the toolbar's form by itself ends edition, just as toggling it off does.
		v.ventana.OwnedForms[0].Close();
		Assert.Equal(0, v.Mapa.modoEdicion);
		Assert.False(v.ventana.OwnedForms[0].Visible);
		v.Cerrar();
	}
}
