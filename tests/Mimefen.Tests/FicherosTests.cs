/*
 * Exercises GPX import, GPX save and Excel or PDF export on temporary files. Results are checked
 * in the library's native trail and waypoint records, in the table's rows and in the status label.
 * Fichero makes unique temporary paths, and Gpx wraps a body in a GPX 1.1 document. Volcar
 * flattens the grid to text lines so that two tables can be compared. Ventana.Mensajes wraps
 * actions whose messages are counted or matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Mimefen;
using Xunit;

// Import, save and export through the functions below their file dialogs.
public unsafe class FicherosTests
{
	private const string PuntoMadrid = "<trkpt lat=\"40.4168\" lon=\"-3.7038\"><ele>650</ele><time>2024-05-01T10:00:00Z</time></trkpt>";
	/// <summary>
	/// GpxA holds one waypoint and the two-point Madrid track, whose first point has the waypoint's
	/// coordinates. GpxB holds a track of two segments and a route, which import as the trails B1
	/// and B2.
	/// </summary>
	private static readonly string GpxA = Gpx("<wpt lat=\"40.4168\" lon=\"-3.7038\"><ele>651</ele><time>2024-05-01T10:05:00Z</time><name>Sol</name>"
		+ "<desc>Kilómetro cero</desc><link href=\"http://sol.es\"/><sym>Summit</sym></wpt><trk><name>Madrid</name><type>Running</type><trkseg>"
		+ PuntoMadrid + "<trkpt lat=\"40.42\" lon=\"-3.70\"><ele>660</ele></trkpt></trkseg></trk>");
	private static readonly string GpxB = Gpx("<trk><name>B1</name><trkseg><trkpt lat=\"41\" lon=\"2\"/></trkseg><trkseg><trkpt lat=\"41.1\" lon=\"2.1\"/></trkseg></trk>"
		+ "<rte><name>B2</name><rtept lat=\"42\" lon=\"-8\"/></rte>");

	private static string Gpx(string cuerpo) => Fichero(".gpx", "<?xml version=\"1.0\"?><gpx version=\"1.1\" creator=\"t\" xmlns=\"http://www.topografix.com/GPX/1/1\">" + cuerpo + "</gpx>");

	private static string Fichero(string extension, string texto = null)
	{
		// A GUID name keeps files apart. Without text only the path is made, for output files to
		// create.
		string nombre = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
		if (texto != null)
			File.WriteAllText(nombre, texto);
		return nombre;
	}

	// Every row of the table with the text of its cells
	private static List<string> Volcar(RowsCollection filas, List<string> lineas = null)
	{
		lineas = lineas ?? new List<string>();
		foreach (UltraGridRow fila in filas)
		{
			// Each line is the band key followed by the text of each non-chaptered cell, with
			// child rows after their parent, depth first.
			string linea = fila.Band.Key;
			foreach (UltraGridColumn columna in fila.Band.Columns)
				if (!columna.IsChaptered)
					linea += "|" + fila.Cells[columna.Key].Text;
			lineas.Add(linea);
			foreach (UltraGridChildBand hija in fila.ChildBands)
				Volcar(hija.Rows, lineas);
		}
		return lineas;
	}

	private static int Rutas(CLibreriaMimefen* lib)
	{
		int n = 0;
		for (_RUTA* r = lib->Primera; r != null; r = r->Siguiente)
			n++;
		return n;
	}

	[Fact]
	public void ImportarDosFicherosAnadeSusRutasTrasLasDeLaLibreria()
	{
		Ventana v = new Ventana();
		Assert.True(Module1.ImportarGpx(v.dlg, new[] { GpxA, GpxB }));
		// The two existing trails plus Madrid, B1 and B2 give five rows, with the imported trails
		// numbered 3 to 5.
		Assert.Equal(5, v.Tabla.ultraGrid1.Rows.Count);
		byte* madrid = (byte*)Module1.DameRuta(v.lib, 2);
		Assert.Equal(new[] { 3, 4, 5 }, new[] { *(int*)madrid, *(int*)Module1.DameRuta(v.lib, 3), *(int*)Module1.DameRuta(v.lib, 4) });
		Assert.Equal("Madrid", Module1.LeerTexto(madrid, 4));
		Assert.Equal(2, *(int*)(madrid + 3176));
		// The zone follows the longitude. For Madrid, (-3.7 + 180) / 6 = 29.4 gives zone 30. For
		// B2 at -8, 172 / 6 = 28.7 gives zone 29.
		Assert.Equal(30, *(short*)(madrid + 13424));
		byte* tp = (byte*)Module1.DameTrackPoint(v.lib, (_RUTA*)madrid, 1);
		Assert.Equal(2, *(int*)(tp + 180));
		tp = (byte*)((_RUTA*)madrid)->TrackPoints;
		Assert.Equal(440290.458, *(double*)(tp + 8), 2);
		Assert.Equal(4474257.382, *(double*)(tp + 16), 2);
		Assert.Equal(650.0, *(double*)(tp + 24));
		Assert.Equal("2024-05-01 10:00:00", Module1.LeerTexto(tp, 56) + " " + Module1.LeerTexto(tp, 116));
		byte* wp = (byte*)((_RUTA*)madrid)->WayPoints;
		Assert.Equal(new object[] { 1, "Sol", "Kilómetro cero", "http://sol.es", 1, 651.0, "10:05:00" }, new object[] { *(int*)wp, Module1.LeerTexto(wp, 4),
			Module1.LeerTexto(wp, 516), Module1.LeerTexto(wp, 6208), *(int*)(wp + 1028), *(double*)(wp + 6176), Module1.LeerTexto(wp, 6780) });
		// The waypoint sits on the first track point, so their UTM x values agree.
		Assert.Equal(*(double*)(tp + 8), *(double*)(wp + 6160), 6);
		Assert.Equal(2, *(int*)((byte*)Module1.Ultimo(v.lib, Module1.DameRuta(v.lib, 3)->TrackPoints) + 180));
		Assert.Equal("B2", Module1.LeerTexto(Module1.DameRuta(v.lib, 4), 4));
		Assert.Equal(29, *(short*)((byte*)Module1.DameRuta(v.lib, 4) + 13424));
		Assert.Equal(5, v.Mapa.routeOverlay.Routes.Count);
		Assert.True(*v.Tabla.modificado);
		Assert.Contains("Imported 3 trails", v.ventana.labelEstado.Text);
		v.Cerrar();
	}

	[Fact]
	public void LoGrabadoSeImportaEnLaMismaTabla()
	{
		VentanaMimefen ventana = new VentanaMimefen();
		ventana.Show();
		Module1.ImportarGpx(ventana.dlg, new[] { GpxA, GpxB });
		// and a trail with no points, as Insert makes it
		Module1.MensajeTabla(ventana.dlg, 3, 0);
		// The table control sits at +116 of the dialog. Its first row gets values in several
		// columns, including text with XML special characters.
		TableMimefen tabla = Module1.GetControl((CWinFormsControl_TableMimefen*)((byte*)ventana.dlg + 116));
		UltraGridRow fila = tabla.ultraGrid1.Rows[0];
		fila.Cells["Technical difficulty"].Value = 3;
		fila.Cells["Location"].Value = "Centro <&>";
		fila.Cells["User"].Value = "ana";
		fila.Cells["Description"].Value = "Vuelta";
		fila.Cells["URL"].Value = "http://ruta";
		fila.Cells["Date uploaded"].Value = new DateTime(2024, 6, 1);
		fila.Cells["Date recorded"].Value = new DateTime(2024, 5, 1);
		byte* ruta = (byte*)tabla.lib->Primera;
		// Photo paths are written into the records directly and are compared the same way after
		// reloading.
		Module1.EscribirTexto(ruta, 3180, "/no/foto1.jpg", 256);
		Module1.EscribirTexto(ruta, 3692, "/no/foto2.jpg", 256);
		Module1.EscribirTexto((byte*)tabla.lib->Primera->WayPoints, 1032, "/no/foto3.jpg", 256);
		List<string> antes = Volcar(tabla.ultraGrid1.Rows);
		string fichero = Fichero(".gpx");
		// Saving must raise no message and must clear the modified flag.
		Assert.Empty(Ventana.Mensajes(() => Assert.True(Module1.GrabarGpx(ventana.dlg, fichero))));
		Assert.False(*tabla.modificado);
		ventana.Dispose();

		ventana = new VentanaMimefen();
		ventana.Show();
		// A fresh window imports the saved file, and its table dump must equal the one taken
		// before saving.
		Assert.True(Module1.ImportarGpx(ventana.dlg, new[] { fichero }));
		tabla = Module1.GetControl((CWinFormsControl_TableMimefen*)((byte*)ventana.dlg + 116));
		Assert.Equal(antes, Volcar(tabla.ultraGrid1.Rows));
		Assert.Equal("/no/foto2.jpg", Module1.LeerTexto(tabla.lib->Primera, 3692));
		Assert.Equal("/no/foto3.jpg", Module1.LeerTexto(tabla.lib->Primera->WayPoints, 1032));
		ventana.Dispose();
	}

	[Fact]
	public void ExportarTodoLosTrackPointsYLosWaypointsDeLasRutasSeleccionadas()
	{
		Ventana v = new Ventana();
		// Only trail 1 is activated and selected; trail 2 stays unselected, so nothing of it is
		// exported.
		v.Tabla.ultraGrid1.Rows[0].Activated = true;
		v.Tabla.ultraGrid1.Rows[0].Selected = true;
		Assert.Equal(0, v.ruta2->RUTA_Seleccionada);
		string todo = Fichero(".xlsx"), tps = Fichero(".pdf"), wps = Fichero(".xlsx");
		// Mode 0 exports everything, mode 1 only track points and mode 2 only waypoints, as the
		// checks below show.
		Assert.True(Module1.Exportar(v.dlg, 0, todo));
		Assert.True(Module1.Exportar(v.dlg, 1, tps));
		Assert.True(Module1.Exportar(v.dlg, 2, wps));
		string hoja = Hoja(todo);
		// trail 1: its row, its 3 track points and 2 waypoints under their headers; nothing of trail 2
		Assert.Equal(7, Regex.Matches(hoja, "outlineLevel=\"2\"").Count);
		Assert.Contains(">Track points<", hoja);
		Assert.Contains(">Waypoints<", hoja);
		Assert.Contains(">Uno<", hoja);
		string pdf = File.ReadAllText(tps);
		Assert.Contains("(Track points)", pdf);
		Assert.DoesNotContain("(Waypoints)", pdf);
		hoja = Hoja(wps);
		Assert.Equal(3, Regex.Matches(hoja, "outlineLevel=\"2\"").Count);
		Assert.DoesNotContain(">Track points<", hoja);
		Assert.Contains("Exported to", v.ventana.labelEstado.Text);
		v.Cerrar();
	}

	private static string Hoja(string xlsx)
	{
		// Reads the first worksheet's XML out of the xlsx zip.
		using (ZipArchive zip = ZipFile.OpenRead(xlsx))
		using (StreamReader lector = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open()))
			return lector.ReadToEnd();
	}

	[Fact]
	public void UnFicheroQueNoEsDeRutasNoCambiaLaLibreria()
	{
		Ventana v = new Ventana();
		string texto = Fichero(".gpx", "no soy un gpx");
		// Plain text and XML that is not GPX each raise one message saying the file is not a trail
		// file.
		Assert.Contains("not a trail file", Assert.Single(Ventana.Mensajes(() => Assert.False(Module1.ImportarGpx(v.dlg, new[] { texto })))));
		string otroXml = Fichero(".gpx", "<kml/>");
		Assert.Contains("not a trail file", Assert.Single(Ventana.Mensajes(() => Module1.ImportarGpx(v.dlg, new[] { otroXml }))));
		// A file whose second point has a non-numeric latitude is rejected as a whole, including
		// its valid first point.
		string malo = Gpx("<trk><trkseg>" + PuntoMadrid + "<trkpt lat=\"x\" lon=\"1\"/></trkseg></trk>");
		Assert.Single(Ventana.Mensajes(() => Module1.ImportarGpx(v.dlg, new[] { malo })));
		// After all three failures, the library, the table and the modified flag are as they were.
		Assert.Equal(2, Rutas(v.lib));
		Assert.Equal(2, v.Tabla.ultraGrid1.Rows.Count);
		Assert.False(*v.Tabla.modificado);
		v.Cerrar();
	}

	[Fact]
	public void SinRutasSeleccionadasOSinExcelNiPdfNoSeExporta()
	{
		Ventana v = new Ventana();
		string fichero = Fichero(".xlsx");
		// With no trail selected, nothing is written. After selecting trail 2, asking for a .txt
		// raises a message mentioning Excel, again with no file written.
		Assert.Contains("Nothing selected", Assert.Single(Ventana.Mensajes(() => Assert.False(Module1.Exportar(v.dlg, 0, fichero)))));
		Assert.False(File.Exists(fichero));
		v.ruta2->RUTA_Seleccionada = 1;
		fichero = Fichero(".txt");
		Assert.Contains("Excel", Assert.Single(Ventana.Mensajes(() => Assert.False(Module1.Exportar(v.dlg, 2, fichero)))));
		Assert.False(File.Exists(fichero));
		v.Cerrar();
	}
}
