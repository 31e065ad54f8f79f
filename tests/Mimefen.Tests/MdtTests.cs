/*
 * Tests the terrain model's lists on nodes built from raw blocks: limits from points, contours and
 * level curves, removing repeated consecutive points, orientation of three points, deleting lists
 * while keeping breakline points, clearing the whole model and restoring its default settings, the
 * generic last, count, delete and reverse helpers, sorting a bundle by value, and counting and
 * searching meshes. Lista builds the lists from a node size and link offsets, and Nodo walks them;
 * points, for example, are 48 bytes with next at 32 and padre at 36. P comes from GeometriaTests.
 */
using Xunit;
using static GeometriaTests;

public unsafe class MdtTests
{
	internal static CMDTVar* NuevoMdt() => (CMDTVar*)Module1.@new((uint)sizeof(CMDTVar));

	// n nodes of a list: blocks of tamano bytes linked by ints at +siguiente and +anterior (-1: none)
	internal static byte* Lista(uint tamano, int siguiente, int anterior, int n)
	{
		byte* primero = null;
		byte* ultimo = null;
		for (int i = 0; i < n; i++)
		{
			byte* nodo = (byte*)Module1.@new(tamano);
			if (ultimo == null)
				primero = nodo;
			else
			{
				*(int*)(ultimo + siguiente) = (int)nodo;
				// -1 leaves a list singly linked.
				if (anterior >= 0)
					*(int*)(nodo + anterior) = (int)ultimo;
			}
			ultimo = nodo;
		}
		return primero;
	}

	internal static byte* Nodo(byte* lista, int siguiente, int i)
	{
		// Walks i forward links with no end check, so i must be below the list's length.
		while (i-- > 0)
			lista = (byte*)*(int*)(lista + siguiente);
		return lista;
	}

	private static _PUNTOS* Puntos(params double[] xyz)
	{
		_PUNTOS* lista = (_PUNTOS*)Lista(48u, 32, 36, xyz.Length / 3);
		_PUNTOS* p = lista;
		// Writes each x, y, z triple into the next node of the list.
		for (int i = 0; i < xyz.Length; i += 3, p = p->next)
		{
			p->x = xyz[i];
			p->y = xyz[i + 1];
			p->z = xyz[i + 2];
		}
		return lista;
	}

	[Fact]
	public void ExtremosDelModeloDesdePuntosContornosYCurvas()
	{
		CMDT* mdt = (CMDT*)NuevoMdt();
		_CONTORNOS* contorno = (_CONTORNOS*)Module1.@new(272u);
		contorno->primera_linea = Puntos(-2, 3, 7);
		_CURVASNIVEL* curva = (_CURVASNIVEL*)Module1.@new(20u);
		curva->cabeza = Puntos(4, 8, 2);

		// Points (1, 5, 10) and (3, 4, 6), contour (-2, 3, 7) and curve (4, 8, 2) give min (-2, 3,
		// 2) and max (4, 8, 10).
		Assert.True(Module1.CalcularLimites(mdt, Puntos(1, 5, 10, 3, 4, 6), contorno, curva));
		Assert.Equal(new[] { -2.0, 3, 2, 4, 8, 10 }, new[] { mdt->Dato_min_X, mdt->Dato_min_Y, mdt->Dato_min_Z, mdt->Dato_max_X, mdt->Dato_max_Y, mdt->Dato_max_Z });
		// A point inside the limits returns false; z = 11 extends them and returns true.
		Assert.False(Module1.AmpliarLimites(mdt, Puntos(0, 5, 5)));
		Assert.True(Module1.AmpliarLimites(mdt, Puntos(0, 5, 11)));
		// With no data the limits reset to zero.
		Assert.False(Module1.CalcularLimites(mdt, null, null, null));
		Assert.Equal(0.0, mdt->Dato_max_Z);
	}

	[Fact]
	public void PuntosRepetidosSeguidosSeQuitan()
	{
		_PUNTOS* lista = Puntos(0, 0, 0, 0.0005, 0, 0, 5, 5, 0, 5, 5, 1, 0, 0, 0);
		// The second point is within 0.001 of the first and the fourth has the same x and y as the
		// third, so both go; the last (0, 0, 0) is kept since it does not follow an equal one.
		Assert.True(Module1.BorrarRepetidos(null, lista, 0.001));
		Assert.Equal(3, Module1.Contar(null, lista));
		Assert.Equal(5.0, lista->next->x);
		// The back link is repaired around the removed node.
		Assert.True(lista->next->next->padre == lista->next);
	}

	// Orientacion: 1 when e is to the left of b->c or beyond c on it, -1 to the right or behind b, 0 between
	[Fact]
	public void OrientacionDeTresPuntos()
	{
		double* b = P(0, 0);
		double* c = P(10, 0);
		Assert.Equal(new[] { 1, -1, 1, 0 }, new[] { Module1.Orientacion(null, b, c, P(5, 5)), Module1.Orientacion(null, b, c, P(5, -5)),
			Module1.Orientacion(null, b, c, P(20, 0)), Module1.Orientacion(null, b, c, P(5, 0)) });
		// behind b on the same line, along an axis as along a diagonal
		Assert.Equal(-1, Module1.Orientacion(null, b, c, P(-5, 0)));
		// From (0, 0) towards (10, 10), the point (-5, -5) is behind b.
		Assert.Equal(-1, Module1.Orientacion(null, b, P(10, 10), P(-5, -5)));
	}

	[Fact]
	public void BorrarPuntosGuardaLosDeRotura()
	{
		CMDTVar* mdt = NuevoMdt();
		mdt->MDT_Points = Puntos(1, 0, 0, 2, 0, 0, 3, 0, 0, 4, 0, 0);
		_PUNTOS* rotura = mdt->MDT_Points->next;
		rotura->rotura = rotura->next->next->rotura = true;
		mdt->Dato_max_X = 9;

		// With false, points 2 and 4, the breakline points, are kept and the others freed.
		Assert.True(Module1.BorrarLista(mdt, &mdt->MDT_Points, false));
		Assert.True(mdt->MDT_Points == rotura);
		Assert.Equal(4.0, rotura->next->x);
		Assert.True(rotura->padre == null && rotura->next->padre == rotura && rotura->next->next == null);
		// Deleting the list also resets Dato_max_X to zero.
		Assert.Equal(0.0, mdt->Dato_max_X);
	}

	[Fact]
	public void BorrarElModeloVaciaSusListasYRestableceLaConfiguracion()
	{
		CMDTVar* mdt = NuevoMdt();
		mdt->MDT_Lines = (_LINEAS*)Lista(32u, 24, 28, 2);
		mdt->MDT_Triangles = (_TRIANGULOS*)Lista(36u, 28, 32, 2);
		mdt->MDT_Points = Puntos(1, 2, 3);
		mdt->MDT_HazPoints = (_HAZPUNTOS*)Lista(8u, 4, -1, 1);
		*(int*)mdt->MDT_HazPoints = (int)Lista(24u, 16, 20, 2);
		mdt->MDT_Breaklines = (_LINEASROTURA*)Lista(268u, 264, -1, 1);
		*(int*)((byte*)mdt->MDT_Breaklines + 260) = (int)Lista(32u, 24, 28, 2);
		mdt->MDT_Contours = (_CONTORNOS*)Lista(272u, 264, 268, 2);
		mdt->MDT_Contours->primera_linea = Puntos(1, 1, 1);
		mdt->MDT_Levels = (_CURVASNIVEL*)Module1.@new(20u);
		mdt->MDT_Levels->cabeza = Puntos(1, 1, 1);
		mdt->config.forzadoHuso = 29;
		mdt->config.modo_huso = 1;
		mdt->config.ObraActiva[0] = (sbyte)'A';
		// Every list is filled and the settings changed, so the asserts show what BorrarMDT clears
		// and restores.
		mdt->CurArc = 3;

		Module1.BorrarMDT(mdt);
		Assert.True(mdt->MDT_Lines == null && mdt->MDT_Triangles == null && mdt->MDT_Points == null && mdt->MDT_HazPoints == null);
		Assert.True(mdt->MDT_Breaklines == null && mdt->MDT_Contours == null && mdt->MDT_Levels == null);
		// forzadoHuso returns to 31 and the other values to 0, with cota_boundary at 30.
		Assert.Equal(new[] { 31, 0, 0, 0 }, new[] { mdt->config.forzadoHuso, mdt->config.modo_huso, mdt->config.ObraActiva[0], mdt->CurArc });
		Assert.Equal(30.0, mdt->config.cota_boundary);

		_TRIANGULOSROTURA* rotos = (_TRIANGULOSROTURA*)Lista(20u, 16, -1, 2);
		Assert.True(Module1.BorrarLista(mdt, &rotos));
		Assert.True(rotos == null);
		mdt->config.forzadoHuso = 1;
		// ConstruirConfiguracion returns its argument and sets the defaults again.
		Assert.True(Module1.ConstruirConfiguracion(&mdt->config) == &mdt->config);
		Assert.Equal(31, mdt->config.forzadoHuso);
	}

	[Fact]
	public void UltimoCuentaQuitarEInvertirEnLasListas()
	{
		byte* puntos = (byte*)Puntos(1, 0, 0, 2, 0, 0, 3, 0, 0);
		byte* lineas = Lista(32u, 24, 28, 3);
		byte* triangulos = Lista(36u, 28, 32, 3);
		Assert.Equal(new[] { 3, 3, 2 }, new[] { Module1.Contar(null, (_LINEAS*)lineas), Module1.Contar(null, (_CONTORNOS*)Lista(272u, 264, 268, 3)),
			Module1.Contar(null, (_LINEASROTURA*)Lista(268u, 264, -1, 2)) });
		// Ultimo on three triangles returns the third.
		Assert.True(Module1.Ultimo(null, (_TRIANGULOS*)triangulos) == Nodo(triangulos, 28, 2) && Module1.Ultimo(null, (_CURVASNIVEL*)Lista(20u, 16, -1, 1)) != null);
		Assert.True(Module1.Ultimo(null, (_PUNTOS*)null) == null);

		// BorrarNodo unlinks and frees a node, returning the one after it
		Assert.True(Module1.BorrarNodo(null, (_LINEAS**)&lineas, (_LINEAS*)Nodo(lineas, 24, 1)) == Nodo(lineas, 24, 1));
		// After the middle line is deleted, the former third one links back to the first.
		Assert.Equal((int)lineas, *(int*)(Nodo(lineas, 24, 1) + 28));
		byte* segundo = Nodo(triangulos, 28, 1);
		// Deleting the head moves the head, and the new head's back link becomes 0.
		Assert.True(Module1.BorrarNodo(null, (_TRIANGULOS**)&triangulos, (_TRIANGULOS*)triangulos) == segundo && triangulos == segundo);
		Assert.Equal(0, *(int*)(segundo + 32));
		// A null node deletes nothing and returns null.
		Assert.True(Module1.BorrarNodo(null, (_PUNTOS**)&puntos, null) == null);

		_PUNTOS* inicio = (_PUNTOS*)puntos;
		Assert.True(Module1.InvertirLista(null, &inicio));
		Assert.Equal(new[] { 3.0, 2, 1 }, new[] { inicio->x, inicio->next->x, inicio->next->next->x });
		// Reversal also rebuilds the back links.
		Assert.True(inicio->padre == null && inicio->next->padre == inicio && inicio->next->next->next == null);
	}

	[Fact]
	public void HazOrdenadoPorSuValor()
	{
		byte* haz = Lista(24u, 16, 20, 4);
		double[] valores = { 3, 1, 2, 1 };
		for (int i = 0; i < 4; i++)
			*(double*)(Nodo(haz, 16, i) + 8) = valores[i];
		byte* segundo = Nodo(haz, 16, 1);
		byte* cuarto = Nodo(haz, 16, 3);

		// Values 3, 1, 2, 1 sort ascending, and the two 1s keep their order, second before fourth.
		byte* ordenado = (byte*)Module1.OrdenarHaz(null, (_HAZ*)haz);
		Assert.True(ordenado == segundo && Nodo(ordenado, 16, 1) == cuarto && Nodo(ordenado, 16, 3) == haz);
		// The old head, value 3, ends last, with no next and with the node of value 2 as its back
		// link.
		Assert.True(*(int*)(ordenado + 20) == 0 && *(int*)(haz + 20) == (int)Nodo(ordenado, 16, 2) && *(int*)(haz + 16) == 0);
		Assert.True(Module1.OrdenarHaz(null, null) == null);
	}

	[Fact]
	public void MallasCuentaUltimaYBusquedaPorEsquina()
	{
		byte* malla = (byte*)Module1.@new(16u);
		byte* grid = Lista(1088u, 1084, -1, 2);
		byte* segundo = Nodo(grid, 1084, 1);
		*(int*)(malla + 12) = (int)grid;
		*(int*)(malla + 8) = 2;
		*(int*)(grid + 1068) = 3;
		*(int*)(grid + 1072) = 4;
		*(int*)(segundo + 1068) = *(int*)(segundo + 1072) = 5;
		*(double*)(segundo + 8) = 100;
		*(double*)(segundo + 16) = 200;

		Assert.Equal(2, Module1.Contar((CMalla*)malla));
		// 37 is 3 × 4 + 5 × 5, the sizes at offsets 1068 and 1072 of the two grids.
		Assert.Equal(37, Module1.ContarNodos((CMalla*)malla));
		Assert.True(Module1.Ultimo(null, (_MGRID*)grid) == segundo && Module1.Ultimo((CMalla*)null, null) == null);
		// (100.00005, 200) matches the second grid's corner; 100.001 is too far.
		Assert.True(Module1.ExisteMalla((CMalla*)malla, 100.00005, 200, 0, 0));
		Assert.False(Module1.ExisteMalla((CMalla*)malla, 100.001, 200, 0, 0));
		*(int*)(malla + 8) = 4;
		Assert.False(Module1.ExisteMalla((CMalla*)malla, 100, 200, 0, 0));
	}
}
