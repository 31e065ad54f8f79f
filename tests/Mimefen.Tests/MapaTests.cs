using GMap.NET;
using Xunit;

// The map as GMapMimefen draws and uses it in view mode
public unsafe class MapaTests
{
	private static void ClicEnMarca(Ventana v, PointLatLng punta)
	{
		// The events go in the order of a real click, 12 px above the marker's point.
		GPoint marca = v.Mapa.gMapControl1.FromLatLngToLocal(punta);
		foreach (string evento in new[] { "MouseDown", "MouseUp", "MouseClick" })
			v.Raton(evento, marca.X, marca.Y - 12);
	}

	[Fact]
	public void ClicEnUnaMarcaActivaElTrackPointMasCercano()
	{
		Ventana v = new Ventana();
		v.Tabla.ultraGrid1.Rows[0].Activated = true;
		v.Tabla.ultraGrid1.Rows[0].Selected = true;
		ClicEnMarca(v, new PointLatLng(40.5, -3.6));
		Assert.True(v.Tabla.tpActivo == Module1.DameTrackPoint(v.lib, v.ruta1, 2));

		// with every trail selected, a marker whose nearest point is in another trail than the active one
		Module1.SeleccionarRutas(v.dlg);
		Module1.VerTrackPoints(v.dlg);
		ClicEnMarca(v, new PointLatLng(41.0, -3.0));
		// A marker whose nearest point is in another trail does not change the active trackpoint.
		Assert.True(v.Tabla.tpActivo == Module1.DameTrackPoint(v.lib, v.ruta1, 2));
		v.Cerrar();
	}

	[Fact]
	public void CambiarElZoomRecalculaElPixelEnGrados()
	{
		Ventana v = new Ventana();
		v.Mapa.gMapControl1.Zoom = 10;
		// At zoom 10 the world is 256·1024 = 262144 px wide, so one pixel is 360/262144 ≈ 0.00137
		// degrees.
		Assert.Equal(360.0 / (256 * 1024), v.Mapa.unPixelGeograficas, 9);
		v.Cerrar();
	}

	[Fact]
	public void SoloElMapaMuestraElWaypointCreado()
	{
		Ventana v = new Ventana();
		v.Mapa.DibujarSoloMapa();
		v.Mapa.CrearWayPoint();
		Assert.Contains(v.Mapa.markOverlay, v.Mapa.gMapControl1.Overlays);
		Assert.Single(v.Mapa.markOverlay.Markers);
		v.Cerrar();
	}
}
