/*
 * Exercises Module1's string conversions, structure copies and array growth on blocks taken from
 * Module1.@new. CadenasEntreUtf8YUnicode checks where converted text lands. Copiados fills a
 * source block, copies it and compares the copy's strings and byte ranges.
 * ArraysCrecenConservandoSusElementos follows CArray capacity through SetSize.
 */
using System.Text;
using Xunit;

public unsafe class CopiasTests
{
	/// <summary>
	/// Copies the bytes into a native block one byte longer than them, which ConstruirCA2WEX reads
	/// as a narrow string.
	/// </summary>
	private static sbyte* Ansi(byte[] bytes)
	{
		sbyte* s = (sbyte*)Module1.@new((uint)bytes.Length + 1);
		for (int i = 0; i < bytes.Length; i++)
			s[i] = (sbyte)bytes[i];
		return s;
	}

	[Fact]
	public void CadenasEntreUtf8YUnicode()
	{
		// Text that fits is converted into the buffer that starts at +4 of the block. The 200 'ñ'
		// below do not fit, so the text pointer moves away from +4.
		ATL.CA2WEX* ancha = (ATL.CA2WEX*)Module1.@new(260u);
		Module1.ConstruirCA2WEX(ancha, Ansi(Encoding.UTF8.GetBytes("Año")), 65001);
		Assert.True((byte*)Module1.TextoCA2WEX(ancha) == (byte*)ancha + 4);
		Assert.Equal("Año", new string(Module1.TextoCA2WEX(ancha)));
		string larga = new string('ñ', 200);
		Module1.ConstruirCA2WEX(ancha, Ansi(Encoding.UTF8.GetBytes(larga)), 65001);
		Assert.True((byte*)Module1.TextoCA2WEX(ancha) != (byte*)ancha + 4);
		Assert.Equal(larga, new string(Module1.TextoCA2WEX(ancha)));
		Module1.DestruirCA2WEX(ancha);
		Module1.ConstruirCA2WEX(ancha, null, 65001);
		Assert.True(Module1.TextoCA2WEX(ancha) == null);

		ATL.CW2AEX* estrecha = (ATL.CW2AEX*)Module1.@new(132u);
		fixed (char* texto = "Año")
			Module1.ConstruirCW2AEX(estrecha, texto, 65001);
		Assert.True((byte*)Module1.TextoCW2AEX(estrecha) == (byte*)estrecha + 4);
		// 'ñ' is two bytes in UTF-8, so "Año" is read back as 4 bytes and the 200 'ñ' below as
		// 400.
		Assert.Equal("Año", new string(Module1.TextoCW2AEX(estrecha), 0, 4, Encoding.UTF8));
		fixed (char* texto = larga)
			Module1.ConstruirCW2AEX(estrecha, texto, 65001);
		Assert.True((byte*)Module1.TextoCW2AEX(estrecha) != (byte*)estrecha + 4);
		Assert.Equal(larga, new string(Module1.TextoCW2AEX(estrecha), 0, 400, Encoding.UTF8));
		Module1.DestruirCW2AEX(estrecha);
	}

	private delegate void Copia(byte* destino, byte* origen);

	// fills the source (a name at +0 and every other byte), copies it, and compares what the copy holds
	private static void Copiados(uint tamano, Copia copia, int[] cadenas, params int[] tramos)
	{
		byte* origen = (byte*)Module1.@new(tamano);
		byte* destino = (byte*)Module1.@new(tamano);
		// i % 250 + 1 keeps every byte in 1..250, so no string ends early. Zeroing 8 bytes at c +
		// 16 then ends each string after 8 UTF-16 characters.
		for (int i = 0; i < tamano; i++)
			origen[i] = (byte)(i % 250 + 1);
		foreach (int c in cadenas)
			*(long*)(origen + c + 16) = 0;
		copia(destino, origen);
		foreach (int c in cadenas)
		{
			Assert.Equal(new string((char*)(origen + c)), new string((char*)(destino + c)));
			// Byte c + 24 is nonzero in the source, so the copy is expected to stop at the
			// terminator rather than copy raw bytes past it.
			Assert.Equal(0, destino[c + 24]);
		}
		// tramos holds (offset, length) pairs compared byte by byte; the pair 1536, 57 covers
		// bytes 1536 to 1592.
		for (int t = 0; t < tramos.Length; t += 2)
			for (int i = tramos[t]; i < tramos[t] + tramos[t + 1]; i++)
				Assert.Equal(origen[i], destino[i]);
	}

	[Fact]
	public void ValoresPorDefectoDeKmlCopiados()
	{
		Copiados(1640u, (d, o) => Module1.CopiarDefecto((_DEFECTOCREARKMLPUNTOS*)d, (_DEFECTOCREARKMLPUNTOS*)o), new[] { 0, 512, 1024 }, 1536, 57, 1600, 33);
		Copiados(576u, (d, o) => Module1.CopiarDefecto((_DEFECTOCREARKMLTRIANGULACION*)d, (_DEFECTOCREARKMLTRIANGULACION*)o), new[] { 0 }, 512, 21, 536, 33);
		Copiados(592u, (d, o) => Module1.CopiarDefecto((_DEFECTOCREARKMLCURVADO*)d, (_DEFECTOCREARKMLCURVADO*)o), new[] { 0 }, 512, 26, 544, 28, 576, 9);
	}

	// CArray: +0 data, +4 capacity, +8 size, +12 grow-by
	[Fact]
	public void ArraysCrecenConservandoSusElementos()
	{
		int* dobles = (int*)Module1.@new(16u);
		Assert.True(Module1.ConstruirArray((jr*)dobles, 4, 0) == (jr*)dobles);
		Assert.Equal(new[] { 4, 0 }, new[] { dobles[1], dobles[2] });
		double* datos = (double*)dobles[0];
		datos[0] = 1.5;
		datos[1] = 2.5;
		// Size 3 fits capacity 4, so the data pointer is kept. Size 6 does not fit, which gives
		// capacity 8 with both doubles carried over.
		Module1.SetSize((jr*)dobles, 3);
		Assert.True((double*)dobles[0] == datos && dobles[2] == 3);
		Module1.SetSize((jr*)dobles, 6);
		Assert.Equal(new[] { 8, 6 }, new[] { dobles[1], dobles[2] });
		Assert.Equal(new[] { 1.5, 2.5 }, new[] { ((double*)dobles[0])[0], ((double*)dobles[0])[1] });
		Module1.SetSize((jr*)dobles, -1);
		Assert.Equal(0, dobles[2]);
		Module1.DestruirArray((jr*)dobles);

		int* puntos = (int*)Module1.@new(16u);
		// Growing from size 5 to size 6 is expected to give capacity 10.
		Module1.SetSize((jq*)puntos, 5);
		Module1.SetSize((jq*)puntos, 6);
		Assert.Equal(new[] { 10, 6 }, new[] { puntos[1], puntos[2] });
		Module1.DestruirArray((jq*)puntos);

		int* vertices = (int*)Module1.@new(16u);
		// A grow-by of 10 at +12 makes size 3 allocate capacity 10 and size 11 allocate capacity
		// 20.
		vertices[3] = 10;
		Module1.SetSize((dj*)vertices, 3);
		Assert.Equal(10, vertices[1]);
		Module1.SetSize((dj*)vertices, 11);
		Assert.Equal(new[] { 20, 11 }, new[] { vertices[1], vertices[2] });
		Module1.DestruirArray((dj*)vertices);
	}
}
