using Xunit;
using static GeometriaTests;

// Reference coordinates from Krüger's series to sixth order (Karney 2011), WGS84 unless said.
public unsafe class UtmTests
{
	// as the code that creates a CGeoUTM does, on Hayford's ellipsoid if asked
	private static CGeoUTM* NuevoUtm(bool hayford)
	{
		// These are the same steps production follows: allocate, initialise, then choose the
		// ellipsoid.
		CGeoUTM* utm = (CGeoUTM*)Module1.@new((uint)sizeof(CGeoUTM));
		Module1.IniciarGeoUTM(utm);
		Module1.Elipsoide(utm, hayford);
		return utm;
	}

	[Fact]
	public void GeograficasAUtm()
	{
		CGeoUTM* utm = NuevoUtm(false);
		double x, y;
		short huso = 0;
		// Madrid, Puerta del Sol
		Module1.GeograficasAUTM(utm, 40.4168, -3.7038, &x, &y, &huso, false);
		Assert.Equal(30, huso);
		Cerca(440290.458, x, 0.002);
		Cerca(4474257.382, y, 0.002);
		// on the central meridian y is the meridian arc (ArcoMeridiano) times the scale
		Module1.GeograficasAUTM(utm, 40, -3, &x, &y, &huso, false);
		Cerca(500000, x, 0.001);
		Cerca(4427757.219, y, 0.001);
		// The same point on Hayford's ellipsoid moves y by about 77.233 m.
		Module1.GeograficasAUTM(NuevoUtm(true), 40.4168, -3.7038, &x, &y, &huso, false);
		Cerca(4474334.615, y, 0.002);
	}

	[Fact]
	public void HusoForzado()
	{
		double x, y;
		short huso = 30;
		// 3.5 degrees west of the central meridian of zone 30 (713411.148, 4430751.020 in its own zone 29)
		Module1.GeograficasAUTM(NuevoUtm(false), 40, -6.5, &x, &y, &huso, true);
		Assert.Equal(30, huso);
		Cerca(201208.443, x, 0.01);
		Cerca(4433627.340, y, 0.01);
	}

	[Fact]
	public void HusoDeUnaLongitudYPotenciasEnteras()
	{
		// Zones are 6 degrees wide from -180, counted from 1: -3.7 gives 30, -7 gives 29, 2 gives
		// 31, -179 gives 1.
		Assert.Equal(new short[] { 30, 29, 31, 1 }, new[] { Module1.Huso(null, -3.7), Module1.Huso(null, -7), Module1.Huso(null, 2), Module1.Huso(null, -179) });
		// Negative and zero exponents are accepted: 2^-2 = 0.25 and 7^0 = 1.
		Assert.Equal(new[] { 1024.0, 0.25, 1 }, new[] { Module1.Potencia(2, 10), Module1.Potencia(2, -2), Module1.Potencia(7, 0) });
	}

	// Geocentricas: a point on a sphere whose radius goes from the equatorial at the equator to the polar at the poles
	[Fact]
	public void GeograficasACartesianas()
	{
		CGeoUTM* utm = NuevoUtm(false);
		double x, y, z;
		// At the equator the magnitude is the WGS84 equatorial radius 6378137 plus the height 10.
		Module1.Geocentricas(utm, 0, 90, 10, &x, &y, &z);
		Cerca(-6378147, x, 1e-6);
		Cerca(0, y, 1e-6);
		double* p = P();
		// This overload writes into an array. At latitude 90 the third component is the polar
		// semi-axis.
		Module1.Geocentricas(utm, 90, 0, 0, p);
		Cerca(6356752.314, p[2], 1e-6);
		Cerca(0, p[0], 1e-6);
	}
}
