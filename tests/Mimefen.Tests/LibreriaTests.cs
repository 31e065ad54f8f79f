/*
 * Tests the library's linked lists on records allocated by size with Module1.@new: deleting a
 * trail with its points, copying waypoints while skipping duplicates, inserting before a node,
 * finding the nearest trackpoint among selected trails, and removing duplicate triangles. The
 * builders append to doubly linked lists by setting the forward link and writing the back link as
 * an int at a fixed offset: 13476 for trails, 220 for trackpoints, 6884 for waypoints and 32 for
 * triangles. An int holds those pointers only in a 32-bit process.
 */
using Xunit;

public unsafe class LibreriaTests
{
	internal static CLibreriaMimefen* NuevaLibreria() => (CLibreriaMimefen*)Module1.@new(560u);

	internal static _RUTA* NuevaRuta(CLibreriaMimefen* lib, int numero)
	{
		// The trail's number is the int at offset 0.
		_RUTA* ruta = (_RUTA*)Module1.@new(13480u);
		*(int*)ruta = numero;
		// Ultimo returns null for an empty list, which makes the new trail the head.
		_RUTA* ultima = Module1.Ultimo(lib, lib->Primera);
		if (ultima == null)
			lib->Primera = ruta;
		else
		{
			ultima->Siguiente = ruta;
			*(int*)((byte*)ruta + 13476) = (int)ultima;
		}
		return ruta;
	}

	// x, y are UTM; longitude and latitude are x/1000 and y/1000
	internal static _TRACKPOINT* NuevoTrackPoint(CLibreriaMimefen* lib, _RUTA* ruta, double x, double y, double z)
	{
		_TRACKPOINT* tp = (_TRACKPOINT*)Module1.@new(224u);
		double* d = (double*)((byte*)tp + 8);
		// The geographic copy keeps z unchanged.
		d[0] = x; d[1] = y; d[2] = z; d[3] = x / 1000; d[4] = y / 1000; d[5] = z;
		_TRACKPOINT* ultimo = Module1.Ultimo(lib, ruta->TrackPoints);
		if (ultimo == null)
			ruta->TrackPoints = tp;
		else
		{
			ultimo->Siguiente = tp;
			*(int*)((byte*)tp + 220) = (int)ultimo;
		}
		return tp;
	}

	internal static _WAYPOINT* NuevoWayPoint(double x, double y)
	{
		// The waypoint is not linked into any list; callers link it.
		_WAYPOINT* wp = (_WAYPOINT*)Module1.@new(6888u);
		*(double*)((byte*)wp + 6160) = x;
		*(double*)((byte*)wp + 6168) = y;
		*(double*)((byte*)wp + 6184) = x / 1000;
		*(double*)((byte*)wp + 6192) = y / 1000;
		return wp;
	}

	[Fact]
	public void BorrarRutaLiberaSusPuntosYEnlazaLasDemas()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* a = NuevaRuta(lib, 1);
		_RUTA* b = NuevaRuta(lib, 2);
		_RUTA* c = NuevaRuta(lib, 3);
		NuevoTrackPoint(lib, b, 10, 20, 30);
		NuevoTrackPoint(lib, b, 11, 21, 31);
		// Gives trail b a waypoint, so its deletion also has waypoints to free.
		Module1.CopiarWayPoints(lib, b, NuevoWayPoint(5, 5));

		// The head pointer is at offset 552 of the library, and BorrarNodo returns the node after
		// the deleted one.
		Assert.True(c == Module1.BorrarNodo(lib, (_RUTA**)((byte*)lib + 552), b));
		Assert.True(a->Siguiente == c);
		Assert.Equal((int)a, *(int*)((byte*)c + 13476));
		// The highest number stays 3 because trail c keeps its number.
		Assert.Equal(3, Module1.MaximoNumeroRuta(lib));
	}

	[Fact]
	public void CopiarWayPointsAnadeSoloLosNuevosAlFinalNumerados()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		_WAYPOINT* existente = NuevoWayPoint(100, 100);
		*(int*)((byte*)existente + 6844) = 7;
		ruta->WayPoints = existente;

		// It is only 0.0005 from the existing waypoint in y, so it is not copied.
		_WAYPOINT* origen = NuevoWayPoint(100, 100.0005);
		_WAYPOINT* segundo = NuevoWayPoint(200, 300);
		_WAYPOINT* tercero = NuevoWayPoint(400, 500);
		origen->Siguiente = segundo;
		segundo->Siguiente = tercero;
		origen->WP_Seleccionado = 1;

		Assert.True(Module1.CopiarWayPoints(lib, ruta, origen));
		_WAYPOINT* copia1 = Module1.DameWayPoint(lib, ruta, 1);
		_WAYPOINT* copia2 = Module1.DameWayPoint(lib, ruta, 2);
		// Only two copies are added, and they are new nodes rather than the source ones.
		Assert.True(copia1 != segundo && Module1.DameWayPoint(lib, ruta, 3) == null);
		Assert.Equal(200.0, *(double*)((byte*)copia1 + 6160));
		Assert.Equal(500.0, *(double*)((byte*)copia2 + 6168));
		Assert.Equal(7, *(int*)copia1);
		Assert.Equal(8, *(int*)copia2);
		Assert.True(copia2 == Module1.Ultimo(lib, ruta->WayPoints));
		// The back links chain existing ← first copy ← second copy.
		Assert.Equal((int)copia1, *(int*)((byte*)copia2 + 6884));
		Assert.Equal((int)existente, *(int*)((byte*)copia1 + 6884));
		// The source list keeps its links.
		Assert.True(segundo->Siguiente == tercero);
	}

	[Fact]
	public void InsertarWayPointAntesDeUnNodo()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* ruta = NuevaRuta(lib, 1);
		// Offset 13468 is the address of the trail's WayPoints head.
		_WAYPOINT* primero = Module1.InsertarWayPoint(lib, (_WAYPOINT**)((byte*)ruta + 13468), null, false, false, NuevoWayPoint(1, 1));
		_WAYPOINT* delante = Module1.InsertarWayPoint(lib, (_WAYPOINT**)((byte*)ruta + 13468), primero, true, true, NuevoWayPoint(2, 2));
		Assert.True(ruta->WayPoints == delante && delante->Siguiente == primero);
		Assert.Equal((int)delante, *(int*)((byte*)primero + 6884));
		// With both flags set, the new node goes in front and is the one marked selected.
		Assert.Equal(1, delante->WP_Seleccionado);
		Assert.Equal(0, primero->WP_Seleccionado);
	}

	[Fact]
	public void PuntoMasCercanoSoloEnRutasSeleccionadas()
	{
		CLibreriaMimefen* lib = NuevaLibreria();
		_RUTA* a = NuevaRuta(lib, 1);
		_RUTA* b = NuevaRuta(lib, 2);
		NuevoTrackPoint(lib, a, 1000, 1000, 0);
		_TRACKPOINT* cercaEnA = NuevoTrackPoint(lib, a, 2000, 2000, 0);
		_TRACKPOINT* cercaEnB = NuevoTrackPoint(lib, b, 2100, 2100, 0);
		_TRACKPOINT* lejosEnB = NuevoTrackPoint(lib, b, 9000, 9000, 0);

		// No trail is selected yet, so nothing is found and 0 comes back.
		Assert.Equal(0, Module1.TrackPointCercano(lib, 2.1, 2.1, false));
		a->RUTA_Seleccionada = 1;
		// The query uses the geographic values, x/1000 and y/1000: (2.0, 2.0) is nearest in trail
		// a alone.
		Assert.Equal((int)cercaEnA, Module1.TrackPointCercano(lib, 2.1, 2.1, false));
		b->RUTA_Seleccionada = 1;
		// Once b is selected, its point at (2.1, 2.1) is an exact match.
		Assert.Equal((int)cercaEnB, Module1.TrackPointCercano(lib, 2.1, 2.1, false));
		Assert.Equal((int)lejosEnB, Module1.TrackPointCercano(lib, 8000, 8000, true));
	}

	[Fact]
	public void QuitarTriangulosDuplicadosReenlazaVecinos()
	{
		CMDT* mdt = (CMDT*)Module1.@new((uint)sizeof(CMDT));
		_PUNTOS* p1 = (_PUNTOS*)Module1.@new(48u);
		_PUNTOS* p2 = (_PUNTOS*)Module1.@new(48u);
		_PUNTOS* p3 = (_PUNTOS*)Module1.@new(48u);
		_PUNTOS* p4 = (_PUNTOS*)Module1.@new(48u);
		_TRIANGULOS* t1 = Triangulo(mdt, p1, p2, p3);
		_TRIANGULOS* t2 = Triangulo(mdt, p2, p3, p4);
		// t3 has the same vertices as t1 in another order, so it counts as a duplicate.
		_TRIANGULOS* t3 = Triangulo(mdt, p2, p1, p3);
		// t2's neighbour is the duplicate; after removal it must point to t1, and t1 must point
		// back to t2.
		t2->vecino1 = t3;

		Assert.True(Module1.BorrarTriangulosRepetidos(mdt));
		Assert.True(mdt->MDT_Triangles == t1);
		Assert.True(t1->next == t2 && t2->next == null);
		Assert.Equal((int)t1, *(int*)((byte*)t2 + 32));
		Assert.True(t2->vecino1 == t1 && t1->vecino2 == t2);
	}

	/// <summary>
	/// Appends by walking next to the tail and writes the back link at offset 32.
	/// </summary>
	private static _TRIANGULOS* Triangulo(CMDT* mdt, _PUNTOS* a, _PUNTOS* b, _PUNTOS* c)
	{
		_TRIANGULOS* t = (_TRIANGULOS*)Module1.@new(36u);
		t->vertice1 = a;
		t->vertice2 = b;
		t->vertice3 = c;
		if (mdt->MDT_Triangles == null)
			mdt->MDT_Triangles = t;
		else
		{
			_TRIANGULOS* ultimo = mdt->MDT_Triangles;
			while (ultimo->next != null)
				ultimo = ultimo->next;
			ultimo->next = t;
			*(int*)((byte*)t + 32) = (int)ultimo;
		}
		return t;
	}
}
