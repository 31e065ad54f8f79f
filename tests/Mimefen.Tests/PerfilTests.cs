/*
 * Exercises profile, alignment and point structures through Module1, writing and reading fields at
 * fixed byte offsets. Profile nodes are doubly linked, with pk at +24, the back-link at +32 and
 * the next link at +36, so insertion and deletion are checked from both directions. The other
 * tests cover clothoid data, Planta initialisation, CPunto copy and clear, and freeing lists of
 * properties, texts and lines.
 */
using Xunit;
using static GeometriaTests;
using static MdtTests;

public unsafe class PerfilTests
{
	/// <summary>
	/// Reads the pk double stored 24 bytes into a profile node.
	/// </summary>
	private static double Pk(_PERFILL* p) => *(double*)((byte*)p + 24);

	[Fact]
	public void PuntosDelPerfilSeInsertanYBorranEnSuSitio()
	{
		_PERFILL* inicio = null;
		_PERFILL* a = Module1.InsertarPuntoPerfill(null, &inicio, null, false, P(1, 2, 3), 10);
		// A null anchor appends at the end, giving a then c.
		_PERFILL* c = Module1.InsertarPuntoPerfill(null, &inicio, null, false, P(0, 0, 0), 30);
		// With true the node goes before its anchor, so b lands between a and c, and cero, placed
		// before a, becomes the new head through inicio.
		_PERFILL* b = Module1.InsertarPuntoPerfill(null, &inicio, c, true, P(0, 0, 0), 20);
		_PERFILL* cero = Module1.InsertarPuntoPerfill(null, &inicio, a, true, P(0, 0, 0), 0);
		Assert.True(inicio == cero);
		Assert.Equal(new[] { 0.0, 10, 20, 30 }, new[] { Pk(inicio), Pk((_PERFILL*)Nodo((byte*)inicio, 36, 1)), Pk((_PERFILL*)Nodo((byte*)inicio, 36, 2)), Pk((_PERFILL*)Nodo((byte*)inicio, 36, 3)) });
		// Links are stored as 4-byte ints, so c's back-link is compared with b cast to int.
		Assert.Equal((int)b, *(int*)((byte*)c + 32));
		Assert.Equal(new[] { 1.0, 2, 3 }, new[] { *(double*)a, *((double*)a + 1), *((double*)a + 2) });

		// Deleting returns the node that followed and relinks c back to a; deleting the head moves
		// inicio on and clears a's back-link.
		Assert.True(Module1.BorrarPuntoPerfill(null, &inicio, b) == c);
		Assert.Equal((int)a, *(int*)((byte*)c + 32));
		Assert.True(Module1.BorrarPuntoPerfill(null, &inicio, cero) == a && inicio == a);
		Assert.Equal(0, *(int*)((byte*)a + 32));
		// A null node deletes nothing and returns null; BorrarPerfill then frees the rest and
		// nulls the head.
		Assert.True(Module1.BorrarPuntoPerfill(null, &inicio, null) == null);
		Assert.Equal(5100, Module1.BorrarPerfill(null, &inicio));
		Assert.True(inicio == null);
	}

	// radius 100 reached after 50 m (A² = 5000): values from the Fresnel integrals
	[Fact]
	public void DatosDeUnaClotoide()
	{
		double x, y, tau, xm, retranqueo, corta, larga;
		Assert.True(Module1.DatosClotoide(null, -50, 100, &x, &y, &tau, &xm, &retranqueo, &corta, &larga));
		Cerca(49.688403, x, 1e-6);
		Cerca(4.148102, y, 1e-6);
		Cerca(15.915494, tau, 1e-6);
		Cerca(24.948007, xm, 1e-6);
		Cerca(1.039345, retranqueo, 1e-6);
		Cerca(16.766516, corta, 1e-6);
		Cerca(33.443117, larga, 1e-6);
		// At zero length both coordinates are exactly zero.
		Assert.Equal(0.0, Module1.ClotoideX(null, 0, 100, 50));
		Assert.Equal(0.0, Module1.ClotoideY(null, 0, 100, 50));
	}

	[Fact]
	public void PlantaInicializadaYBorrada()
	{
		byte* planta = (byte*)Module1.@new(112u);
		for (int i = 0; i < 112; i++)
			planta[i] = 0x55;
		// The block is first filled with 0x55, so these checks show which fields InicializarPlanta
		// writes: doubles at +16 to +80 become 0, +88 and +96 become -1, and the bytes and ints
		// checked become 0.
		Assert.Equal(5100, Module1.InicializarPlanta((Planta*)planta));
		for (int i = 16; i <= 96; i += 8)
			Assert.Equal(i < 88 ? 0.0 : -1.0, *(double*)(planta + i));
		Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { planta[8], planta[9], *(int*)(planta + 104), *(int*)(planta + 108) });

		Planta* inicio = (Planta*)Lista(112u, 104, -1, 2);
		Assert.Equal(5100, Module1.BorrarLista(null, &inicio));
		Assert.True(inicio == null);
	}

	[Fact]
	public void PuntoCopiadoYBorrado()
	{
		byte* origen = (byte*)Module1.@new(272u);
		byte* destino = (byte*)Module1.@new(272u);
		sbyte* nombre = (sbyte*)(origen + 48);
		nombre[0] = (sbyte)'P';
		nombre[1] = (sbyte)'1';
		*(sbyte*)(origen + 63) = (sbyte)'C';
		*(sbyte*)(origen + 168) = (sbyte)'T';
		int[] dobles = { 16, 32, 80, 88, 112, 128, 136, 152, 224, 232, 256 };
		foreach (int d in dobles)
			*(double*)(origen + d) = d + 0.5;
		*(uint*)(origen + 44) = 7;
		origen[40] = origen[104] = 1;
		*(int*)origen = 99;

		// Doubles, strings, the count and both flags are copied, but the int at offset 0 is
		// expected as 0 rather than the source's 99; Borrar then zeroes all 272 source bytes.
		CPunto.Copiar((CPunto*)destino, (CPunto*)origen);
		foreach (int d in dobles)
			Assert.Equal(d + 0.5, *(double*)(destino + d));
		Assert.Equal("P1", new string((sbyte*)(destino + 48)));
		Assert.Equal("C", new string((sbyte*)(destino + 63)));
		Assert.Equal("T", new string((sbyte*)(destino + 168)));
		Assert.Equal(new[] { 7, 1, 1, 0 }, new[] { *(int*)(destino + 44), destino[40], destino[104], *(int*)destino });

		CPunto.Borrar((CPunto*)origen);
		for (int i = 0; i < 272; i++)
			Assert.Equal(0, origen[i]);
	}

	[Fact]
	public void ListasDePuntosConPropiedadesLineasYTextos()
	{
		byte* puntoProp = (byte*)Module1.@new(8u);
		byte* props = Lista(300u, 296, -1, 2);
		*(int*)(puntoProp + 4) = (int)props;
		// Ultimo returns the last node of a property list and null for a null list; BorrarPuntos
		// frees the list and clears the owner's pointer at +4.
		Assert.True(Module1.Ultimo(null, (_PUNTOPROP*)props) == Nodo(props, 296, 1) && Module1.Ultimo((CPuntoProp*)null, null) == null);
		Assert.True(Module1.BorrarPuntos((CPuntoProp*)puntoProp));
		Assert.Equal(0, *(int*)(puntoProp + 4));

		_TEXTO* textos = (_TEXTO*)Lista(592u, 588, -1, 3);
		Assert.True(Module1.UltimoTexto(null, textos) == Nodo((byte*)textos, 588, 2) && Module1.UltimoTexto(null, null) == null);
		Assert.True(Module1.BorrarTextos(null, &textos) && textos == null);
		_LINEASS* lineas = (_LINEASS*)Lista(40u, 32, 36, 3);
		Assert.Equal(5100, Module1.BorrarLineas(null, &lineas));
		Assert.True(lineas == null);
	}
}
