/*
 * Tests the trail library's lookups and per-trail operations on libraries built with the
 * LibreriaTests helpers. Fields without a named member are written and read at raw byte offsets.
 */
using Xunit;
using static LibreriaTests;

public unsafe class RutasTests
{
	/// <summary>
	/// Writes each name as a 256-character text, the slots 512 bytes apart starting at primera.
	/// </summary>
	private static void Fotos(void* bloque, int primera, params string[] nombres)
	{
		for (int i = 0; i < nombres.Length; i++)
			Module1.EscribirTexto(bloque, primera + i * 512, nombres[i], 256);
	}

	[Fact]
	public void IndicesDeRutasYPuntos()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* a = NuevaRuta(lib, 1);
		_RUTA* b = NuevaRuta(lib, 2);
		NuevoTrackPoint(lib, b, 0, 0, 0);
		_TRACKPOINT* tp = NuevoTrackPoint(lib, b, 1, 1, 0);
		_WAYPOINT* wp = b->WayPoints = NuevoWayPoint(0, 0);
		_WAYPOINT* suelto = NuevoWayPoint(0, 0);

		// Index 1 gives the second trail and index 2 runs past the end to null; a waypoint in no
		// trail gives null, and indexes of items not found give -1.
		Assert.True(Module1.DameRuta(lib, 1) == b && Module1.DameRuta(lib, 2) == null);
		Assert.True(Module1.DameTrackPoint(lib, b, 1) == tp && Module1.DameTrackPoint(lib, b, 2) == null && Module1.DameWayPoint(lib, b, 0) == wp && Module1.DameWayPoint(lib, a, 0) == null);
		Assert.True(Module1.RutaDeWayPoint(lib, wp) == b && Module1.RutaDeWayPoint(lib, suelto) == null);
		Assert.Equal(new[] { 1, -1, 1, -1, 0, -1 }, new[] { Module1.IndiceRuta(lib, b), Module1.IndiceRuta(lib, (_RUTA*)tp), Module1.IndiceTrackPoint(lib, b, tp),
			Module1.IndiceTrackPoint(lib, a, tp), Module1.IndiceWayPoint(lib, b, wp), Module1.IndiceWayPoint(lib, b, suelto) });
	}

	[Fact]
	public void NumerosMayoresYCeroSinNodos()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		// dfo gives 0 on an empty library and is later expected to give 12, the larger of the
		// values at +13428.
		Assert.Equal(0, Module1.dfo(lib));
		_RUTA* ruta = NuevaRuta(lib, 1);
		*(int*)((byte*)ruta + 13428) = 12;
		*(int*)((byte*)NuevaRuta(lib, 2) + 13428) = 5;
		_TRACKPOINT* tp = NuevoTrackPoint(lib, ruta, 0, 0, 0);
		*(int*)((byte*)NuevoTrackPoint(lib, ruta, 0, 0, 0) + 180) = 4;
		_WAYPOINT* wp = ruta->WayPoints = NuevoWayPoint(0, 0);
		*(int*)wp = 9;
		*(int*)((byte*)wp + 6844) = 3;

		// Maxima come from each item's numbered field: 4 from a track point's +180, 3 from the
		// waypoint's +6844 and 9 from its first int; a trail without waypoints or a null point
		// gives 0.
		Assert.Equal(new[] { 12, 4, 3, 9 }, new[] { Module1.dfo(lib), Module1.MaximoNumeroTrackPoint(lib, tp), Module1.dfq(lib, wp), Module1.MaximoNumeroWayPoint(lib, ruta) });
		Assert.Equal(new[] { 0, 0, 0 }, new[] { Module1.MaximoNumeroWayPoint(lib, ruta->Siguiente), Module1.MaximoNumeroTrackPoint(lib, null), Module1.dfq(lib, null) });
	}

	[Fact]
	public void FotosSeRecorrenEnCirculo()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		Fotos(ruta, 3180, "a.jpg", "b.jpg", "c.jpg");
		int[] activas = new int[5];
		// Active index at +13420 starts at 0; three forward moves give 1, 2, then wrap to 0, and
		// moving back wraps to 2, then 1.
		for (int i = 0; i < 5; i++)
		{
			Assert.True(Module1.CambiarFotoActiva(lib, ruta, null, i < 3));
			activas[i] = *(int*)((byte*)ruta + 13420);
		}
		Assert.Equal(new[] { 1, 2, 0, 2, 1 }, activas);
		// A trail without photos, or no trail, reports false.
		Assert.False(Module1.CambiarFotoActiva(lib, NuevaRuta(lib, 2), null, true));
		Assert.False(Module1.CambiarFotoActiva(lib, null, null, true));
	}

	[Fact]
	public void BorrarFotoActivaCorreLasSiguientes()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		_WAYPOINT* wp = ruta->WayPoints = NuevoWayPoint(0, 0);
		Fotos(ruta, 3180, "a.jpg", "b.jpg", "c.jpg");
		Fotos(wp, 1032, "x.jpg", "y.jpg");
		Assert.Equal(new[] { 5, 5, 2 }, new[] { Module1.ContarFotosRuta(lib, ruta), Module1.NumeroFoto(lib, ruta, wp, 1), Module1.NumeroFoto(lib, ruta, null, 1) });

		*(int*)((byte*)ruta + 13420) = 1;
		Assert.True(Module1.BorrarFotoActiva(lib, ruta, null));
		Assert.Equal("c.jpg", Module1.LeerTexto(ruta, 3180 + 512));
		Assert.Equal(2, ruta->RUTA_FotosCount);
		Assert.True(Module1.BorrarFotoActiva(lib, ruta, null));
		Assert.Equal(1, ruta->RUTA_FotosCount);
		Assert.Equal(0, *(int*)((byte*)ruta + 13420));
		// With only a waypoint, its own photos shift and y.jpg takes the first slot; with neither,
		// nothing is deleted.
		Assert.True(Module1.BorrarFotoActiva(lib, null, wp));
		Assert.Equal("y.jpg", Module1.LeerTexto(wp, 1032));
		Assert.Equal(1, wp->WP_FotosCount);
		Assert.False(Module1.BorrarFotoActiva(lib, null, null));
	}

	[Fact]
	public void ExtensionDeUnaRutaConSusWaypoints()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		NuevoTrackPoint(lib, ruta, 10, 20, 5);
		NuevoTrackPoint(lib, ruta, 30, -5, 50);
		*(double*)((byte*)(ruta->WayPoints = NuevoWayPoint(-4, 7)) + 6200) = 100;
		double* min = stackalloc double[3];
		double* max = stackalloc double[3];

		// x and y take in both track points and the waypoint, while z runs from 5 to the
		// waypoint's 100 at +6200.
		Assert.True(Module1.LimitesRuta(lib, ruta, min, max));
		Assert.Equal(new[] { -4.0, -5, 5, 30, 20, 100 }, new[] { min[0], min[1], min[2], max[0], max[1], max[2] });
		Assert.False(Module1.LimitesRuta(lib, NuevaRuta(lib, 2), min, max));
		Assert.False(Module1.LimitesRuta(lib, null, min, max));
	}

	[Fact]
	public void PuntoAUnaDistanciaDelRecorrido()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		NuevoTrackPoint(lib, ruta, 0, 0, 0);
		_TRACKPOINT* diez = NuevoTrackPoint(lib, ruta, 10, 0, 0);
		_TRACKPOINT* treinta = NuevoTrackPoint(lib, ruta, 30, 0, 0);

		// With points at 0, 10 and 30, pk 10 and 12 give the point at 10, and pk 25 and 100 give
		// the point at 30.
		Assert.True(Module1.TrackPointEnPk(lib, ruta, 12) == diez && Module1.TrackPointEnPk(lib, ruta, 10) == diez);
		Assert.True(Module1.TrackPointEnPk(lib, ruta, 25) == treinta && Module1.TrackPointEnPk(lib, ruta, 100) == treinta);
	}

	[Fact]
	public void WaypointSobreElRecorridoTomaCotaFechaYHoraDelPuntoMasCercano()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		NuevoTrackPoint(lib, ruta, 0, 0, 1);
		_TRACKPOINT* diez = NuevoTrackPoint(lib, ruta, 10, 0, 2);
		NuevoTrackPoint(lib, ruta, 30, 0, 3);
		*(double*)((byte*)diez + 48) = 2.5;
		Module1.EscribirTexto(diez, 56, "01/05/2024", 30);
		Module1.EscribirTexto(diez, 116, "10:30:00", 30);
		_WAYPOINT* wp = NuevoWayPoint(11, 3);
		double cota;

		// The waypoint at (11, 3) gets pk 10, that of the track point at x 10; true takes that
		// point's z of 2, false its value at +48 of 2.5, which ElevacionWayPoint also returns.
		Assert.Equal(10.0, Module1.PkWayPoint(lib, ruta, wp, &cota, true));
		Assert.Equal(2.0, cota);
		Module1.PkWayPoint(lib, ruta, wp, &cota, false);
		Assert.Equal(2.5, cota);
		Assert.Equal(2.5, Module1.ElevacionWayPoint(lib, ruta, wp));
		// The date and time at +56 and +116 of that point reach the waypoint's +6720 and +6780; a
		// trail with no points gives false.
		Assert.True(Module1.CopiarFechaCercana(lib, ruta, wp));
		Assert.Equal("01/05/2024 10:30:00", Module1.LeerTexto(wp, 6720) + " " + Module1.LeerTexto(wp, 6780));
		Assert.False(Module1.CopiarFechaCercana(lib, NuevaRuta(lib, 2), wp));
		Assert.Equal(0.0, Module1.ElevacionWayPoint(lib, ruta->Siguiente, wp));
	}

	[Fact]
	public void RutaMasCercanaEntreLasSeleccionadas()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* a = NuevaRuta(lib, 1);
		_RUTA* b = NuevaRuta(lib, 2);
		_RUTA* c = NuevaRuta(lib, 3);
		NuevoTrackPoint(lib, a, 0, 0, 0);
		NuevoTrackPoint(lib, b, 100, 100, 0);
		NuevoTrackPoint(lib, c, 60, 60, 0);
		a->RUTA_Seleccionada = b->RUTA_Seleccionada = 1;
		double* punto = stackalloc double[] { 60, 60 };
		double* cerca = stackalloc double[] { 0.09, 0.09 };

		// From (60, 60) the result is b although c lies on the point, since c is unselected; with
		// false, the result near the origin is b instead of a, and starting from c gives null.
		Assert.True(Module1.RutaMasCercana(lib, a, punto, true) == b);
		Assert.True(Module1.RutaMasCercana(lib, a, cerca, true) == a);
		Assert.True(Module1.RutaMasCercana(lib, a, cerca, false) == b);
		Assert.True(Module1.RutaMasCercana(lib, c, punto, true) == null);
	}
}
