using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GMap.NET;
using Mimefen;
using Xunit;

// The map as GMapMimefen draws and uses it in view mode
public unsafe class MapaTests
{
	private static void Raton(Ventana v, string evento, GPoint pixel) =>
		typeof(Control).GetMethod("On" + evento, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
			.Invoke(v.Mapa.gMapControl1, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)pixel.X, (int)pixel.Y, 0) });

	[Fact]
	public void RutasYMarcasEnLosPixelesDeLaProyeccion()
	{
		Ventana v = new Ventana();
		GMapControl1Zoom(v, 10);
		PointLatLng medio = new PointLatLng(40.4, -3.65);
		v.Mapa.gMapControl1.Position = medio;
		GPoint centro = v.Mapa.gMapControl1.FromLatLngToLocal(medio);
		Assert.Equal(v.Mapa.gMapControl1.Width / 2, (int)centro.X);
		using (Bitmap imagen = (Bitmap)v.Mapa.gMapControl1.ToImage())
		{
			Color linea = imagen.GetPixel((int)centro.X, (int)centro.Y);
			Assert.True(linea.B > 150 && linea.R < 100, "route pixel " + linea);
			GPoint marca = v.Mapa.gMapControl1.FromLatLngToLocal(new PointLatLng(40.5, -3.6));
			Color pin = imagen.GetPixel((int)marca.X, (int)marca.Y - 12);
			Assert.True(pin.G > 120 && pin.R < 100, "marker pixel " + pin);
		}
		v.Cerrar();
	}

	[Fact]
	public void ClicEnUnaMarcaActivaElTrackPointMasCercano()
	{
		Ventana v = new Ventana();
		v.Tabla.ultraGrid1.Rows[0].Activated = true;
		v.Tabla.ultraGrid1.Rows[0].Selected = true;
		GPoint marca = v.Mapa.gMapControl1.FromLatLngToLocal(new PointLatLng(40.5, -3.6));
		marca.Y -= 12;
		Raton(v, "MouseDown", marca);
		Raton(v, "MouseUp", marca);
		Raton(v, "MouseClick", marca);
		Assert.True(v.Tabla.tpActivo == Module1.dew(v.lib, v.ruta1, 2));
		v.Cerrar();
	}

	[Fact]
	public void CambiarElZoomRecalculaElPixelEnGrados()
	{
		Ventana v = new Ventana();
		GMapControl1Zoom(v, 10);
		Assert.Equal(-360.0 / (256 * 1024), v.Mapa.unPixelGeograficas, 9);
		GMapControl1Zoom(v, 11);
		Assert.Equal(-360.0 / (256 * 2048), v.Mapa.unPixelGeograficas, 9);
		v.Cerrar();
	}

	private static void GMapControl1Zoom(Ventana v, double zoom) => v.Mapa.gMapControl1.Zoom = zoom;
}
