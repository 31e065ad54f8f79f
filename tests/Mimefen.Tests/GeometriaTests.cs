/*
 * Checks the plane geometry routines of Module1 on raw arrays of doubles: distances, bearings,
 * angles, radial points, crossings of lines, segments, circles and arcs, point in polygon, curve
 * centres, extents, a pseudo-angle and the cell count of a terrain download. P allocates a 24-byte
 * block, room for three doubles, and the routines that return a point write it into such a block.
 * Every call gets the null pointer geo as its geometry object. Cerca compares within a tolerance
 * of 1e-9 unless another one is given.
 */
using Xunit;

// Angles are in gon (400 to the turn), bearings from north (+y) towards east (+x).
public unsafe class GeometriaTests
{
	private static readonly CGeometria* geo = null;

	/// <summary>
	/// At most three values fit in the 24-byte block.
	/// </summary>
	internal static double* P(params double[] v)
	{
		double* p = (double*)Module1.@new(24u);
		for (int i = 0; i < v.Length; i++)
			p[i] = v[i];
		return p;
	}

	internal static void Cerca(double esperado, double valor, double tolerancia = 1e-9) => Assert.InRange(valor, esperado - tolerancia, esperado + tolerancia);

	private static void Cerca(double* p, double x, double y)
	{
		Cerca(x, p[0]);
		Cerca(y, p[1]);
	}

	[Fact]
	public void DistanciasAcimutesYAngulos()
	{
		double* o = P(0, 0);
		// A 3-4-5 triangle gives 5; in 3D, the square root of 1 + 4 + 4 gives 3.
		Assert.Equal(5.0, Module1.Distancia(geo, o, P(3, 4)));
		Assert.Equal(3.0, Module1.Distancia3D(geo, P(0, 0, 0), P(1, 2, 2)));
		// Bearings run clockwise from north: northeast is 50, southeast 150, southwest 250,
		// northwest 350 and due west 300.
		Assert.Equal(new[] { 50.0, 150, 250, 350, 300 }, new[] { Module1.Acimut(geo, o, P(1, 1)), Module1.Acimut(geo, o, P(1, -1)),
			Module1.Acimut(geo, o, P(-1, -1)), Module1.Acimut(geo, o, P(-1, 1)), Module1.Acimut(geo, o, P(-1, 0)) });
		double* r = P();
		Module1.Radiar(geo, r, P(1, 2), -10, 50);
		// The result lies 10 from (1, 2) at bearing 50, which is 45 degrees, so 5√2 is added to
		// each axis.
		Cerca(r, 1 + 5 * System.Math.Sqrt(2), 2 + 5 * System.Math.Sqrt(2));
		// The vertex is the first point; arms along +x and +y make a right angle, 100 gon.
		Cerca(100, Module1.Angulo(geo, o, P(10, 0), P(0, 10)));
		// An arm of zero length gives 0.
		Assert.Equal(0.0, Module1.Angulo(geo, o, o, P(0, 10)));
		// collinear points whose cosine rounds past 1 or -1
		Assert.Equal(new[] { 0.0, 200 }, new[] { Module1.Angulo(geo, o, P(11, 1), P(22, 2)), Module1.Angulo(geo, P(16, 18), o, P(64, 72)) });
	}

	[Fact]
	public void PuntosSobreRectasSegmentosYCirculos()
	{
		double* a = P(0, 0);
		double* b = P(10, 10);
		// The distance from (5, 3) to the line along +x through the origin is signed: 3 units to
		// the left reads -3.
		Assert.Equal(-3.0, Module1.DistanciaRecta(geo, a, P(10, 0), 5, 3));
		// A line whose two points coincide gives 0.
		Assert.Equal(0.0, Module1.DistanciaRecta(geo, a, a, 5, 3));
		// (20, 20) lies on the line through a and b beyond b, so it is on the line but off the
		// segment.
		Assert.Equal(1, Module1.EnRecta(geo, a, b, P(20, 20), 0.001));
		Assert.True(Module1.EnSegmento(geo, a, b, P(5, 5), 0.001));
		Assert.False(Module1.EnSegmento(geo, a, b, P(20, 20), 0.001));
		Assert.False(Module1.EnSegmento(geo, a, b, P(5, 6), 0.001));
		// A negative radius still matches (3, 4), which is 5 from the centre.
		Assert.True(Module1.EnCirculo(geo, a, -5, P(3, 4), 0.001));
		Assert.False(Module1.EnCirculo(geo, a, 5, P(3, 4.1), 0.001));
	}

	[Fact]
	public void CorteDeDosRectas()
	{
		double* r = P();
		Assert.True(Module1.InterseccionRectas(geo, P(0, 0), P(10, 10), P(0, 10), P(10, 0), r));
		Assert.Equal(new[] { 5.0, 5 }, new[] { r[0], r[1] });
		// Parallel lines do not cross, and the call writes 0 over the earlier 5 in r.
		Assert.False(Module1.InterseccionRectas(geo, P(0, 0), P(10, 10), P(0, 1), P(10, 11), r));
		Assert.Equal(0.0, r[0]);
	}

	// modes: 1 the segment with both ends, 0 without them, 2 without the first, 3 without the second, 4 the whole line
	[Fact]
	public void CorteDeSegmentosSegunSusModos()
	{
		double* r = P();
		double* a = P(0, 0);
		double* b = P(10, 10);
		Assert.True(Module1.Interseccion(geo, a, b, P(0, 10), P(10, 0), r, 1, 1, 0.001));
		Cerca(r, 5, 5);
		// The segment from (0, 0) to (2, 2) stops short of the crossing at (5, 5) except as a
		// whole line in mode 4; the segment starting at (5, 5) touches the first one only at its
		// own first end, so the crossing counts only in mode 3.
		Assert.Equal(new[] { false, true, true, false, false }, new[] { Module1.Interseccion(geo, a, P(2, 2), P(0, 10), P(10, 0), r, 1, 1, 0.001),
			Module1.Interseccion(geo, a, P(2, 2), P(0, 10), P(10, 0), r, 4, 1, 0.001), Module1.Interseccion(geo, a, b, P(5, 5), P(10, 0), r, 1, 3, 0.001),
			Module1.Interseccion(geo, a, b, P(5, 5), P(10, 0), r, 1, 2, 0.001), Module1.Interseccion(geo, a, b, P(5, 5), P(10, 0), r, 1, 0, 0.001) });
	}

	[Fact]
	public void SegmentosEnLaMismaRecta()
	{
		double* r = P();
		// Overlapping collinear segments give (5, 0), where the second starts inside the first.
		Assert.True(Module1.Interseccion(geo, P(0, 0), P(10, 0), P(5, 0), P(20, 0), r, 1, 1, 0.001));
		Cerca(r, 5, 0);
		Assert.False(Module1.Interseccion(geo, P(0, 0), P(10, 0), P(5, 1), P(20, 1), r, 1, 1, 0.001));
		Assert.True(Module1.Interseccion(geo, P(0, 0), P(10, 10), P(5, 5), P(20, 20), r, 1, 1, 0.001));
		Cerca(r, 5, 5);
		// one after the other they only touch: no crossing
		Assert.False(Module1.Interseccion(geo, P(0, 0), P(10, 10), P(10, 10), P(20, 20), r, 1, 1, 0.001));
	}

	[Fact]
	public void CorteDeRectaYCirculoYDeSegmentoYArco()
	{
		double* c = P(0, 0);
		double* p1 = P();
		double* p2 = P();
		// The line through the centre meets the circle at (5, 0) and then (-5, 0).
		Assert.Equal(2, Module1.InterseccionCirculo(geo, P(-10, 0), P(10, 0), 5, c, p1, p2, true, 1));
		Cerca(p1, 5, 0);
		Cerca(p2, -5, 0);
		// A segment ending at x = -6 does not reach the circle at x = -5.
		Assert.Equal(0, Module1.InterseccionCirculo(geo, P(-10, 0), P(-6, 0), 5, c, p1, p2, false, 1));
		Assert.Equal(0, Module1.InterseccionCirculo(geo, P(-10, 6), P(10, 6), 5, c, p1, p2, true, 1));
		// the arc from (5, 0) to (-5, 0) turns to the right for r > 0, to the left for r < 0
		Assert.Equal(1, Module1.InterseccionArco(geo, c, 5, 5, P(5, 0), P(-5, 0), P(0, -10), P(0, 10), p1, p2, 1, 1));
		// Turning right from (5, 0) to (-5, 0) passes through (0, -5), the only point the vertical
		// line meets.
		Cerca(p1, 0, -5);
		Assert.Equal(1, Module1.InterseccionArco(geo, c, -5, 5, P(5, 0), P(-5, 0), P(0, -10), P(0, 10), p1, p2, 1, 1));
		Cerca(p1, 0, 5);
	}

	[Fact]
	public void PuntoDentroDeUnPoligonoConEntrante()
	{
		// 96 bytes hold six vertices of two doubles: an L shape with the square from (4, 4) to
		// (10, 10) cut away.
		double* g = (double*)Module1.@new(96u);
		double[] v = { 0, 0, 10, 0, 10, 4, 4, 4, 4, 10, 0, 10 };
		for (int i = 0; i < v.Length; i++)
			g[i] = v[i];
		// (2, 8) is in the upright arm, (8, 8) in the cut-away corner and (15, 5) outside, through
		// both overloads.
		Assert.Equal(new[] { true, false, false, true, false, false }, new[] { Module1.PuntoEnPoligono(geo, P(2, 8), (sbyte*)g, 6, 16),
			Module1.PuntoEnPoligono(geo, P(8, 8), (sbyte*)g, 6, 16), Module1.PuntoEnPoligono(geo, P(15, 5), (sbyte*)g, 6, 16),
			Module1.PuntoEnPoligono(null, (Punto2D*)g, 6, 2, 8), Module1.PuntoEnPoligono(null, (Punto2D*)g, 6, 8, 8), Module1.PuntoEnPoligono(null, (Punto2D*)g, 6, 15, 5) });
	}

	[Fact]
	public void CentrosYPuntosDeArcos()
	{
		double* r = P();
		// A radius of 10 from the origin with bearing 0 puts the centre 10 to the east, and -10
		// puts it to the west; a zero radius returns -5001.
		Assert.Equal(5100, Module1.CentroCurva(geo, 10, P(0, 0), 0, r));
		Cerca(r, 10, 0);
		Module1.CentroCurva(geo, -10, P(0, 0), 0, r);
		Cerca(r, -10, 0);
		Assert.Equal(-5001, Module1.CentroCurva(geo, 0, P(0, 0), 0, r));

		// radius 5 through (0, 0) and (6, 0): the centre is (3, -4), or (3, 4) for the long arc
		Assert.Equal(5100, Module1.CentroArco(geo, 5, 5, P(0, 0), P(6, 0), r));
		Cerca(r, 3, -4);
		Module1.CentroArco(geo, 5, 20, P(0, 0), P(6, 0), r);
		Cerca(r, 3, 4);
		// Coincident ends and a zero radius both return -5001.
		Assert.Equal(-5001, Module1.CentroArco(geo, 5, 5, P(0, 0), P(0, 0), r));
		Assert.Equal(-5001, Module1.CentroArco(geo, 0, 5, P(0, 0), P(6, 0), r));

		double angulo;
		// The sign of the second argument picks the tangent bearing, east (100) or west (300);
		// zero returns -5001.
		Assert.Equal(5100, Module1.AcimutTangente(geo, P(0, 0), 1, P(0, 10), &angulo));
		Assert.Equal(100.0, angulo);
		Module1.AcimutTangente(geo, P(0, 0), -1, P(0, 10), &angulo);
		Assert.Equal(300.0, angulo);
		Assert.Equal(-5001, Module1.AcimutTangente(geo, P(0, 0), 0, P(0, 10), &angulo));

		// a quarter turn along the circle of radius 10 from (10, 0)
		Assert.Equal(5100, Module1.PuntoEnArco(geo, P(10, 0), 5 * System.Math.PI, 10, P(0, 0), r));
		Cerca(r, 0, -10);
		Module1.PuntoEnArco(geo, P(10, 0), 5 * System.Math.PI, -10, P(0, 0), r);
		Cerca(r, 0, 10);
	}

	[Fact]
	public void ExtremosDeDosTresYCuatroPuntos()
	{
		double* min = P();
		double* max = P();
		double*[] p = { P(3, -1), P(1, 5), P(2, 7), P(-2, 0) };
		double[][] extremos = { new[] { 1.0, -1, 3, 5 }, new[] { 1.0, -1, 3, 7 }, new[] { -2.0, -1, 3, 7 } };
		for (int n = 2; n <= 4; n++)
		{
			// With n = 2 only (3, -1) and (1, 5) count; n = 3 adds (2, 7) and raises max y to 7; n
			// = 4 adds (-2, 0) and lowers min x to -2.
			Assert.True(Module1.Extremos(geo, p[0], p[1], p[2], p[3], min, max, n));
			Assert.Equal(extremos[n - 2], new[] { min[0], min[1], max[0], max[1] });
		}
		// the two first points tie for the largest x and y
		p = new[] { P(5, 2), P(5, 2), P(1, 0), P(0, 1) };
		Assert.True(Module1.Extremos(geo, p[0], p[1], p[2], p[3], min, max, 3));
		Assert.Equal(new[] { 1.0, 0, 5, 2 }, new[] { min[0], min[1], max[0], max[1] });
		Assert.True(Module1.Extremos(geo, p[0], p[1], p[2], p[3], min, max, 4));
		// The fourth point (0, 1) lowers min x to 0.
		Assert.Equal(new[] { 0.0, 0, 5, 2 }, new[] { min[0], min[1], max[0], max[1] });
	}

	// PseudoAcimut: an angle in degrees counterclockwise from +x that grows like the true one
	[Fact]
	public void PseudoanguloPorCuadrantes()
	{
		double* o = P(0, 0);
		// Along the axes and diagonals the value is the true angle in degrees, and a point equal
		// to the origin gives 0.
		Assert.Equal(new[] { 0.0, 45, 90, 180, 270, 0 }, new[] { Module1.PseudoAcimut(null, o, P(1, 0)), Module1.PseudoAcimut(null, o, P(1, 1)),
			Module1.PseudoAcimut(null, o, P(0, 1)), Module1.PseudoAcimut(null, o, P(-1, 0)), Module1.PseudoAcimut(null, o, P(0, -1)), Module1.PseudoAcimut(null, o, o) });
	}

	// NumeroCeldas: the number of cells of a terrain download, 3" (type 1) or 1" (type 2), the cell times the factor when set
	[Fact]
	public void CeldasDeUnaDescargaDeTerreno()
	{
		// The int at offset 0 is the type and the limits are doubles from offset 8.
		byte* d = (byte*)Module1.@new(64u);
		double* limites = (double*)(d + 8);
		limites[2] = limites[3] = 1;
		*(int*)d = 1;
		// 1440000 is 1200 × 1200, the 3" cells along each side of one degree.
		Assert.Equal(1440000, Module1.NumeroCeldas(null, (_DEFECTODATOSTOPOGRAFICOS*)d));
		d[53] = 1;
		*(int*)(d + 56) = 2;
		// With the factor 2 the 3" cell becomes 6", 600 × 600 = 360000.
		Assert.Equal(360000, Module1.NumeroCeldas(null, (_DEFECTODATOSTOPOGRAFICOS*)d));
		*(int*)d = 2;
		// Type 2 with the factor 2 gives 2" cells, 1800 × 1800 = 3240000.
		Assert.Equal(3240000, Module1.NumeroCeldas(null, (_DEFECTODATOSTOPOGRAFICOS*)d));
		*(int*)d = 3;
		// A type other than 1 or 2 gives 0, as does a zero limit.
		Assert.Equal(0, Module1.NumeroCeldas(null, (_DEFECTODATOSTOPOGRAFICOS*)d));
		limites[2] = 0;
		*(int*)d = 1;
		Assert.Equal(0, Module1.NumeroCeldas(null, (_DEFECTODATOSTOPOGRAFICOS*)d));
	}
}
