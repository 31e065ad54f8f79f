/*
 * Drives photo handling on a live Ventana: attaching image files to trails and waypoints, moving
 * them by dropping onto grid rows, browsing and deleting them in the images viewer, and saving map
 * captures as photos. xUnit builds a new instance for each test, so each test gets its own window
 * and its own temporary folder, where Imagen writes small one-colour PNGs. Rows are reached
 * through Ruta and Wp, and checks read both the grid's cells and the trail and waypoint records at
 * fixed byte offsets. Dispose closes the window and deletes the folder with everything the test
 * wrote into it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Mimefen;
using Xunit;

// Photos of trails and waypoints, the images viewer and the map capture, on the program's window
// with images written to a folder of their own.
public unsafe class FotosTests : IDisposable
{
	/// <summary>
	/// Every helper reaches the grid, the trail records and the dialog through this one window.
	/// </summary>
	private readonly Ventana v = new Ventana();
	/// <summary>
	/// The "N" format gives 32 hex digits with no hyphens, so each instance gets a folder name no
	/// other instance uses.
	/// </summary>
	private readonly string carpeta = Path.Combine(Path.GetTempPath(), "mimefen-fotos-" + Guid.NewGuid().ToString("N"));

	public FotosTests() => Directory.CreateDirectory(carpeta);

	public void Dispose()
	{
		v.Cerrar();
		// Recursive, since the tests leave PNGs and map captures inside the folder.
		Directory.Delete(carpeta, true);
	}

	/// <summary>
	/// Returns the full path of a 40 by 30 PNG filled with one colour; the viewer test tells photos
	/// apart by reading a pixel's colour.
	/// </summary>
	private string Imagen(string nombre, Color color)
	{
		string fichero = Path.Combine(carpeta, nombre);
		using (Bitmap imagen = new Bitmap(40, 30))
		{
			using (Graphics g = Graphics.FromImage(imagen))
				g.Clear(color);
			imagen.Save(fichero, ImageFormat.Png);
		}
		return fichero;
	}

	private UltraGridRow Ruta(int i) => v.Tabla.ultraGrid1.Rows[i];
	/// <summary>
	/// All waypoint rows the tests use belong to the first trail, under its first "Waypoints" child
	/// row.
	/// </summary>
	private UltraGridRow Wp(int i) => Ruta(0).ChildBands["Waypoints"].Rows[0].ChildBands["wps"].Rows[i];
	/// <summary>
	/// The boolean tells whether the photo was accepted; the refusal tests expect false.
	/// </summary>
	private bool Anadir(string fichero) => Module1.AnadirFoto(v.dlg, v.Tabla, fichero);

	// The grid's DragDrop at the row's place on the screen
	private void Soltar(UltraGridRow fila)
	{
		UltraGrid grid = v.Tabla.ultraGrid1;
		// The row must be on screen, or no point of the grid maps to it and the scan below finds
		// nothing.
		grid.ActiveRowScrollRegion.ScrollRowIntoView(fila);
		// Scans the grid's middle column one pixel at a time and stops at the first y whose UI
		// element belongs to the row; for a row drawn from y = 40 to 60, the hit is at y = 40.
		for (int y = 0; y < grid.Height; y++)
			if (grid.DisplayLayout.UIElement.ElementFromPoint(new Point(grid.Width / 2, y)).GetContext(typeof(UltraGridRow)) == fila)
			{
				// DragEventArgs takes screen coordinates, so the client point is converted first.
				Point p = grid.PointToScreen(new Point(grid.Width / 2, y));
				// No drag data is passed; the tests name the source trail in Tabla.dragRuta before
				// each drop.
				v.Tabla.ultraGrid1_DragDrop(grid, new DragEventArgs(null, 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move));
				return;
			}
		// Reached only when no pixel of the column belongs to the row.
		throw new InvalidOperationException("row not shown");
	}

	[Fact]
	public void LaFotoElegidaVaAlPrimerHuecoYSeVeEnSuFila()
	{
		string a = Imagen("a.png", Color.Red), b = Imagen("b.png", Color.Blue);
		Ruta(0).Activated = true;
		Assert.True(Anadir(a) && Anadir(b));
		// Photo texts sit in 512-byte slots from offset 3180, so the second photo added, b, is in
		// the second slot.
		Assert.Equal(b, Module1.LeerTexto(v.ruta1, 3180 + 512));
		Assert.Equal(1, *(int*)((byte*)v.ruta1 + 13420));
		// The count cell holds a decimal, hence the unboxing cast.
		Assert.Equal(2m, (decimal)Ruta(0).Cells["Photos count"].Value);
		Assert.IsType<Bitmap>(Ruta(0).Cells["Photos"].Value);

		Wp(1).Activated = true;
		Assert.True(Anadir(a));
		// A waypoint keeps its first photo's path at offset 1032 of its record.
		Assert.Equal(a, Module1.LeerTexto(Module1.DameWayPoint(v.lib, v.ruta1, 1), 1032));
		Assert.Equal(1m, (decimal)Wp(1).Cells["Photos count"].Value);
		// The trail's count is its own two photos plus the one on its waypoint.
		Assert.Equal(3m, (decimal)Ruta(0).Cells["Photos count"].Value);
		Assert.True(*((bool*)((byte*)v.dlg + 28640)));
		Assert.Contains("waypoint", v.ventana.labelEstado.Text);
	}

	[Fact]
	public void SoltarLasFotosEnOtraFilaLasMueve()
	{
		Ruta(0).Activated = true;
		Anadir(Imagen("a.png", Color.Red));
		Anadir(Imagen("b.png", Color.Blue));
		v.Tabla.dragRuta = v.ruta1;
		// Dropping onto trail 2's row moves both photos from trail 1; the asserts check both
		// counts and both grid cells.
		Soltar(Ruta(1));
		Assert.Equal(0, Module1.ContarFotos(v.lib, v.ruta1, null));
		Assert.Equal(2, Module1.ContarFotos(v.lib, v.ruta2, null));
		Assert.Equal(1, *(int*)((byte*)v.ruta2 + 13420));
		Assert.Equal(2m, (decimal)Ruta(1).Cells["Photos count"].Value);
		// The drop handler clears the source once it has moved the photos.
		Assert.True(v.Tabla.dragRuta == null);

		v.Tabla.dragRuta = v.ruta2;
		Soltar(Wp(0));
		// With a waypoint as third argument ContarFotos counts that waypoint's photos only.
		Assert.Equal(2, Module1.ContarFotos(v.lib, v.ruta1, Module1.DameWayPoint(v.lib, v.ruta1, 0)));
		Assert.Equal(2m, (decimal)Wp(0).Cells["Photos count"].Value);
		Assert.Equal(0m, (decimal)Ruta(1).Cells["Photos count"].Value);
	}

	[Fact]
	public void ElVisorSigueLaFilaActivaPasaYBorraFotos()
	{
		string a = Imagen("a.png", Color.Red), b = Imagen("b.png", Color.Blue);
		Ruta(0).Activated = true;
		Anadir(a);
		Anadir(b);
		Wp(0).Activated = true;
		Anadir(Imagen("c.png", Color.Green));
		Ruta(0).Activated = true;
		// The same bar message opens the viewer here and closes it when it is sent again at the
		// end.
		Module1.MensajeBarra(v.dlg, 9u, 0);
		VisorImagenes visor = Module1.DameVisor(v.dlg);
		Assert.True(visor.Visible && v.Barra.buttonViewer.Checked);
		// With the trail active the viewer counts three photos: the trail's two and its waypoint's
		// one.
		Assert.StartsWith("2 of 3", visor.labelNumero.Text);

		visor.buttonSiguiente.PerformClick();
		Assert.StartsWith("1 of 3", visor.labelNumero.Text);
		// Red is a.png, so the pixel shows which file is on screen.
		Assert.Equal(Color.Red.ToArgb(), ((Bitmap)visor.pictureBoxFoto.Image).GetPixel(5, 5).ToArgb());
		visor.buttonBorrar.PerformClick();
		// After a is deleted, b moves into the first slot at 3180.
		Assert.Equal(b, Module1.LeerTexto(v.ruta1, 3180));
		Assert.StartsWith("1 of 2", visor.labelNumero.Text);

		Wp(0).Activated = true;
		Assert.StartsWith("2 of 2", visor.labelNumero.Text);
		Ruta(1).Activated = true;
		Assert.Equal("No photos", visor.labelNumero.Text);
		Assert.Null(visor.pictureBoxFoto.Image);
		// the active trail's row deleted
		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1025, 2, 0);
		// Trail index 1 no longer exists once its row is deleted.
		Assert.True(Module1.DameRuta(v.lib, 1) == null);
		Assert.DoesNotContain("trail 2", visor.Text);
		Module1.MensajeBarra(v.dlg, 9u, 0);
		Assert.True(visor.IsDisposed && !v.Barra.buttonViewer.Checked);
	}

	[Fact]
	public void LaCapturaDelMapaSeGuardaYEsFotoDeLaRutaActiva()
	{
		Ruta(1).Activated = true;
		// The returned path names the new image file, written into the folder passed in.
		string fichero = Module1.CapturarMapa(v.dlg, carpeta);
		Assert.Equal(carpeta, Path.GetDirectoryName(fichero));
		using (Image imagen = Image.FromFile(fichero))
			Assert.Equal(v.Mapa.gMapControl1.Size, imagen.Size);
		Assert.Equal(fichero, Module1.LeerTexto(v.ruta2, 3180));
		// A second capture gets another file name, and both count as photos of trail 2.
		Assert.NotEqual(fichero, Module1.CapturarMapa(v.dlg, carpeta));
		Assert.Equal(2, Module1.ContarFotos(v.lib, v.ruta2, null));
	}

	[Fact]
	public void SinRutaActivaSinImagenOConElCupoLlenoSeAvisaYNadaCambia()
	{
		string a = Imagen("a.png", Color.Red);
		// Ventana.Mensajes collects the texts of the messages shown while the action runs.
		List<string> vistos = Ventana.Mensajes(() =>
		{
			Assert.False(Anadir(a));
			Assert.Null(Module1.CapturarMapa(v.dlg, carpeta));
		});
		Assert.Equal(2, vistos.Count);
		Assert.All(vistos, texto => Assert.Contains("no active trail", texto));
		// Only a.png is in the folder, so the refused capture wrote no file.
		Assert.Single(Directory.GetFiles(carpeta));

		Wp(0).Activated = true;
		vistos = Ventana.Mensajes(() => Assert.False(Anadir(Path.Combine(carpeta, "no.png"))));
		Assert.Contains("does not exist", vistos[0]);
		// Ten photos fill the waypoint; the eleventh is refused with a message naming that limit.
		for (int i = 0; i < 10; i++)
			Assert.True(Anadir(a));
		vistos = Ventana.Mensajes(() => Assert.False(Anadir(a)));
		Assert.Contains("10 photos", vistos[0]);
		Assert.Equal(10m, (decimal)Wp(0).Cells["Photos count"].Value);

		Ruta(0).Activated = true;
		Anadir(a);
		v.Tabla.dragRuta = v.ruta1;
		// Dropping one trail photo onto the full waypoint is refused, and the photo stays on trail
		// 1.
		vistos = Ventana.Mensajes(() => Soltar(Wp(0)));
		Assert.Contains("do not fit", vistos[0]);
		Assert.Equal(1, Module1.ContarFotos(v.lib, v.ruta1, null));
	}
}
