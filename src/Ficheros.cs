/*
 * Moves trails between the library's linked blocks and files: chosen GPX files are read into a
 * separate chain of new trail blocks that joins the library only after every file has been read,
 * and the whole library is written back out as GPX. Trail, track-point and waypoint fields are
 * reached by fixed byte offsets, with 4-byte next and previous links at +13472 and +13476 for
 * trails, +216 and +220 for track points, and +6880 and +6884 for waypoints. Indice and Nombre
 * convert activity and symbol numbers both ways, so a number written is the number read back.
 * Exports pass the table's grid to its Excel or PDF exporter after choosing which band to leave
 * out.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GMap.NET;
using Mimefen;

// Files: import GPX 1.1 trails (ImportarRutas), save every trail to GPX 1.1 (GuardarRutas; what GPX has no element for goes in
// <extensions>), export the selected trails' rows to Excel or PDF (ExportarRutas, ExportarComo).
internal partial class Module1
{
	/// <summary>
	/// Gpx is the namespace every written element uses, while on import the g: prefix is bound to
	/// whatever namespace the file's root has; Mf marks the fields GPX 1.1 has no element for.
	/// </summary>
	private const string Gpx = "http://www.topografix.com/GPX/1/1", Mf = "urn:mimefen:gpx:1";
	/// <summary>
	/// The position in this list is the activity number stored at trail +3176; an unknown activity
	/// name imports as 10, the last entry.
	/// </summary>
	internal static readonly string[] Actividades = { "Hiking", "Walking", "Running", "Mountain biking", "Cycling", "Horseback riding", "Skiing", "Kayaking", "Motorcycle", "Car", "Other" };
	/// <summary>
	/// The position here is the symbol number at waypoint +1028; an unknown sym imports as 0.
	/// </summary>
	internal static readonly string[] Pictogramas = { "Waypoint", "Summit", "Viewpoint", "Photo", "Water", "Shelter", "Parking", "Bridge", "Danger", "Information" };

	internal static unsafe void ImportarRutas(CMimefenDlg* dlg)
	{
		using (OpenFileDialog dialogo = new OpenFileDialog())
		{
			dialogo.Title = "Import trails";
			dialogo.Filter = "GPX trail files (*.gpx)|*.gpx|All files (*.*)|*.*";
			// The chosen files are imported as one batch, so one bad file cancels them all.
			dialogo.Multiselect = true;
			if (dialogo.ShowDialog() == DialogResult.OK)
				ImportarGpx(dlg, dialogo.FileNames);
		}
	}

	// Each trk (or rte) becomes a trail after the last, numbered after the highest, with its points and the
	// file's waypoints. On any error nothing is added and the user is told why.
	internal static unsafe bool ImportarGpx(CMimefenDlg* dlg, string[] ficheros)
	{
		CLibreriaMimefen* lib = (CLibreriaMimefen*)((byte*)dlg + 26744);
		// primera heads a chain of new trails kept apart from the library until every file has
		// been read; numero carries over from file to file, so numbering stays consecutive.
		int primera = 0, numero = MaximoNumeroRuta(lib);
		// actual holds the file being read when an error is thrown, for the message.
		string actual = "";
		try
		{
			foreach (string fichero in ficheros)
				LeerGpx(lib, actual = fichero, &primera, ref numero);
		}
		catch (Exception e) when (ErrorDeFichero(e))
		{
			// Removes every trail read so far, including those from earlier files, until the
			// chain's head is zero.
			while (primera != 0)
				BorrarNodo(lib, (_RUTA**)&primera, (_RUTA*)primera);
			// Any XML error is reported as a wrong kind of file; the other caught errors show
			// their own message.
			MostrarMensaje(Path.GetFileName(actual) + ": " + (e is XmlException ? "this is not a trail file (GPX 1.1)." : e.Message), "Import");
			return false;
		}
		// Only reached with an empty file list, since LeerGpx throws when a file has no trails.
		if (primera == 0)
			return false;
		// Only the chain's first trail is linked after the library's last; the rest follow through
		// the links set while reading.
		Enlazar((int*)((byte*)lib + 552), null, (byte*)primera, 13472);
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		*tabla.modificado = true;
		LlenarTabla(dlg, true, primera);
		GMapMimefen mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		mapa.gMapControl1.SetZoomToFitRect(RectanguloRutas((_RUTA*)primera, null));
		mapa.DibujarGMapRutas(false);
		// The imported trails were numbered consecutively after the previous highest: if that was
		// 7 and three were read as 8, 9 and 10, then 10 - 8 + 1 = 3.
		Estado(dlg, "Imported " + (MaximoNumeroRuta(lib) - *(int*)primera + 1) + " trails");
		return true;
	}

	// Adds the file's trails to the chain *primera (not yet the library's)
	private static unsafe void LeerGpx(CLibreriaMimefen* lib, string fichero, int* primera, ref int numero)
	{
		XmlDocument documento = new XmlDocument();
		// DTDs are ignored rather than processed; a load failure throws XmlException, which the
		// caller reports as a wrong kind of file.
		using (XmlReader lector = XmlReader.Create(fichero, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
			documento.Load(lector);
		// Only the root's local name is checked, so a gpx root in any namespace is read.
		if (documento.DocumentElement.LocalName != "gpx")
			throw new XmlException();
		XmlNamespaceManager ns = new XmlNamespaceManager(documento.NameTable);
		ns.AddNamespace("g", documento.DocumentElement.NamespaceURI);
		ns.AddNamespace("m", Mf);
		// Tracks and routes are taken together in document order, and both become trails.
		XmlNodeList pistas = documento.DocumentElement.SelectNodes("g:trk|g:rte", ns);
		if (pistas.Count == 0)
			throw new InvalidDataException("the file has no trails (trk).");
		CGeoUTM geo = default(CGeoUTM);
		IniciarGeoUTM(&geo);
		// Kept by position so waypoints can be attached through their m:trail index.
		_RUTA*[] rutas = new _RUTA*[pistas.Count];
		for (int i = 0; i < pistas.Count; i++)
		{
			XmlNode pista = pistas[i];
			// Each trail is a 13480-byte block linked at the chain's end; Enlazar walks the chain
			// each time to find that end.
			byte* r = (byte*)@new(13480u);
			Enlazar(primera, null, r, 13472);
			rutas[i] = (_RUTA*)r;
			*(int*)r = ++numero;
			EscribirTexto(r, 4, Texto(pista, "g:name", ns), 256);
			EscribirTexto(r, 516, Texto(pista, "g:desc", ns), 500);
			EscribirTexto(r, 2540, Texto(pista, "g:link/@href", ns), 256);
			EscribirTexto(r, 1516, Texto(pista, "g:extensions/m:user", ns), 256);
			EscribirTexto(r, 2028, Texto(pista, "g:extensions/m:location", ns), 256);
			EscribirTexto(r, 3052, Texto(pista, "g:extensions/m:recorded", ns), 30);
			EscribirTexto(r, 3112, Texto(pista, "g:extensions/m:uploaded", ns), 30);
			*(int*)(r + 3172) = Indice(null, Texto(pista, "g:extensions/m:difficulty", ns), 0);
			// An empty type stays 0; a name is matched without regard to case, a number is kept as
			// written, and anything else becomes 10.
			string tipo = Texto(pista, "g:type", ns);
			*(int*)(r + 3176) = tipo.Length == 0 ? 0 : Indice(Actividades, tipo, 10);
			// A missing zone, or one outside 1 to 60, is stored as 0.
			int huso = Indice(null, Texto(pista, "g:extensions/m:zone", ns), 0);
			*(short*)(r + 13424) = (short)(huso >= 1 && huso <= 60 ? huso : 0);
			// Up to 20 photos, each in a slot 512 bytes after the previous one; any further photos
			// are dropped.
			LeerFotos(pista.SelectNodes("g:extensions/m:photo", ns), r + 3180, 20);
			// The points of every trkseg are joined into one list, in document order.
			XmlNodeList puntos = pista.SelectNodes("g:trkseg/g:trkpt|g:rtept", ns);
			byte* anterior = null;
			for (int p = 0; p < puntos.Count; p++)
			{
				byte* tp = (byte*)@new(224u);
				// Given the previous point, Enlazar links straight after it without walking; only
				// the first point goes through the head at +13464.
				Enlazar((int*)(r + 13464), anterior, tp, 216);
				anterior = tp;
				*(int*)(tp + 180) = p + 1;
				// UTM, longitude, latitude and elevation start at +8, the date goes to +56 and the
				// time to +116.
				LeerPunto(&geo, puntos[p], ns, (short*)(r + 13424), (double*)(tp + 8), tp + 56, tp + 116);
			}
		}
		foreach (XmlNode punto in documento.DocumentElement.SelectNodes("g:wpt", ns))
		{
			// m:trail is a 1-based trail index within this file; when it is missing it counts as
			// 1, and any value out of range also lands on the file's first trail.
			int k = Indice(null, Texto(punto, "g:extensions/m:trail", ns), 1) - 1;
			byte* r = (byte*)rutas[k >= 0 && k < rutas.Length ? k : 0];
			// The waypoint takes the number after its trail's highest and goes to the end of that
			// trail's waypoint list.
			byte* wp = (byte*)@new(6888u);
			*(int*)wp = MaximoNumeroWayPoint(lib, (_RUTA*)r) + 1;
			Enlazar((int*)(r + 13468), null, wp, 6880);
			EscribirTexto(wp, 4, Texto(punto, "g:name", ns), 256);
			EscribirTexto(wp, 516, Texto(punto, "g:desc", ns), 256);
			EscribirTexto(wp, 6208, Texto(punto, "g:link/@href", ns), 256);
			*(int*)(wp + 1028) = Indice(Pictogramas, Texto(punto, "g:sym", ns), 0);
			LeerFotos(punto.SelectNodes("g:extensions/m:photo", ns), wp + 1032, 10);
			LeerPunto(&geo, punto, ns, (short*)(r + 13424), (double*)(wp + 6160), wp + 6720, wp + 6780);
		}
	}

	// xyz[3..5]: longitude, latitude, elevation; xyz[0..2]: UTM x, y in the trail's zone (the first point's
	// unless the file gives it) and z = elevation
	private static unsafe void LeerPunto(CGeoUTM* geo, XmlNode punto, XmlNamespaceManager ns, short* huso, double* xyz, byte* fecha, byte* hora)
	{
		// A missing lon or lat attribute reads as an empty string, which XmlConvert rejects with
		// FormatException, a file error.
		xyz[3] = XmlConvert.ToDouble(((XmlElement)punto).GetAttribute("lon"));
		xyz[4] = XmlConvert.ToDouble(((XmlElement)punto).GetAttribute("lat"));
		if (Math.Abs(xyz[4]) > 90.0 || Math.Abs(xyz[3]) > 180.0)
			throw new InvalidDataException("a point is off the globe.");
		string texto = Texto(punto, "g:ele", ns);
		// A missing ele counts as zero.
		xyz[5] = texto.Length == 0 ? 0.0 : XmlConvert.ToDouble(texto);
		GeograficasAUTM(geo, xyz[4], xyz[3], xyz, xyz + 1, huso, *huso != 0);
		xyz[2] = xyz[5];
		texto = Texto(punto, "g:time", ns);
		if (texto.Length != 0)
		{
			// The time is converted to UTC before it is split into date and time texts, matching
			// the Z that EscribirPunto appends.
			DateTime tiempo = XmlConvert.ToDateTime(texto, XmlDateTimeSerializationMode.Utc);
			EscribirTexto(fecha, 0, tiempo.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), 30);
			EscribirTexto(hora, 0, tiempo.ToString("HH:mm:ss", CultureInfo.InvariantCulture), 30);
		}
	}

	// Links nuevo after ultimo, or after the last node of the list *cabeza; next at +enlace, previous at +enlace + 4
	internal static unsafe void Enlazar(int* cabeza, byte* ultimo, byte* nuevo, int enlace)
	{
		// The walk to the last node runs only when ultimo is null; given ultimo, nuevo is linked
		// right after it.
		for (byte* nodo = ultimo == null ? (byte*)*cabeza : null; nodo != null; nodo = (byte*)*(int*)(nodo + enlace))
			ultimo = nodo;
		// An empty list makes nuevo its head, and its previous link is not set.
		if (ultimo == null)
			*cabeza = (int)nuevo;
		else
		{
			*(int*)(ultimo + enlace) = (int)nuevo;
			*(int*)(nuevo + enlace + 4) = (int)ultimo;
		}
	}

	/// <summary>
	/// Only these exceptions count as file problems and are reported; any other kind goes up to the
	/// caller.
	/// </summary>
	private static bool ErrorDeFichero(Exception e) => e is IOException || e is UnauthorizedAccessException || e is XmlException || e is FormatException
		|| e is OverflowException || e is InvalidDataException || e is ArgumentException || e is NotSupportedException;

	/// <summary>
	/// A missing node gives an empty string, never null.
	/// </summary>
	private static string Texto(XmlNode nodo, string camino, XmlNamespaceManager ns) => nodo.SelectSingleNode(camino, ns)?.InnerText ?? "";

	// The index of a name in the list (any case), else the number written, else otro
	private static int Indice(string[] nombres, string texto, int otro)
	{
		int indice = nombres == null ? -1 : Array.FindIndex(nombres, n => string.Equals(n, texto, StringComparison.OrdinalIgnoreCase));
		// With Actividades and otro 10: "cycling" gives 4, "7" gives 7 and "Paddle" gives 10. A
		// failed TryParse sets indice to 0, but the condition then chooses otro.
		return indice >= 0 || int.TryParse(texto, NumberStyles.Integer, CultureInfo.InvariantCulture, out indice) ? indice : otro;
	}

	/// <summary>
	/// Reverses Indice: an index with no name is written as its number, which Indice reads back
	/// unchanged.
	/// </summary>
	private static string Nombre(string[] nombres, int indice) => indice >= 0 && indice < nombres.Length ? nombres[indice] : XmlConvert.ToString(indice);

	private static unsafe void LeerFotos(XmlNodeList fotos, byte* destino, int maximo)
	{
		// Stops at maximo; each slot is written with a limit of 256.
		for (int i = 0; i < fotos.Count && i < maximo; i++)
			EscribirTexto(destino, i * 512, fotos[i].InnerText, 256);
	}

	internal static unsafe void GuardarRutas(CMimefenDlg* dlg)
	{
		using (SaveFileDialog dialogo = new SaveFileDialog())
		{
			dialogo.Title = "Save trail file";
			dialogo.Filter = "GPX trail files (*.gpx)|*.gpx";
			if (dialogo.ShowDialog() == DialogResult.OK)
				GrabarGpx(dlg, dialogo.FileName);
		}
	}

	// Writes every trail with all that the table shows of it; waypoints are top-level wpt, each naming its trk
	internal static unsafe bool GrabarGpx(CMimefenDlg* dlg, string fichero)
	{
		CLibreriaMimefen* lib = (CLibreriaMimefen*)((byte*)dlg + 26744);
		// Trails are counted only to refuse an empty library and for the status text.
		int numero = 0;
		for (byte* r = (byte*)*(int*)((byte*)lib + 552); r != null; r = (byte*)*(int*)(r + 13472))
			numero++;
		if (numero == 0)
		{
			MostrarMensaje("There are no trails to save.", "Save trail file");
			return false;
		}
		try
		{
			// The XML is built in memory and written to disk in one step, so an error while
			// building it leaves any existing file untouched.
			MemoryStream memoria = new MemoryStream();
			// UTF-8 without a byte order mark.
			using (XmlWriter w = XmlWriter.Create(memoria, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
			{
				w.WriteStartElement("gpx", Gpx);
				w.WriteAttributeString("version", "1.1");
				w.WriteAttributeString("creator", "Mimefen");
				w.WriteAttributeString("xmlns", "m", null, Mf);
				// k is the trail's 1-based position, the same index that import reads back from
				// m:trail.
				int k = 1;
				// All waypoints are written before the tracks, the order GPX 1.1 gives wpt and
				// trk.
				for (byte* r = (byte*)*(int*)((byte*)lib + 552); r != null; r = (byte*)*(int*)(r + 13472), k++)
					for (byte* wp = (byte*)*(int*)(r + 13468); wp != null; wp = (byte*)*(int*)(wp + 6880))
					{
						w.WriteStartElement("wpt", Gpx);
						EscribirPunto(w, (double*)(wp + 6160), wp + 6720, wp + 6780);
						Elemento(w, Gpx, "name", LeerTexto(wp, 4));
						Elemento(w, Gpx, "desc", LeerTexto(wp, 516));
						Enlace(w, LeerTexto(wp, 6208));
						// sym, type, difficulty and zone are written even when zero; text fields
						// are written only when not empty.
						w.WriteElementString("sym", Gpx, Nombre(Pictogramas, *(int*)(wp + 1028)));
						w.WriteStartElement("extensions", Gpx);
						w.WriteElementString("trail", Mf, XmlConvert.ToString(k));
						EscribirFotos(w, wp + 1032, 10);
						w.WriteEndElement();
						w.WriteEndElement();
					}
				for (byte* r = (byte*)*(int*)((byte*)lib + 552); r != null; r = (byte*)*(int*)(r + 13472))
				{
					w.WriteStartElement("trk", Gpx);
					Elemento(w, Gpx, "name", LeerTexto(r, 4));
					Elemento(w, Gpx, "desc", LeerTexto(r, 516));
					Enlace(w, LeerTexto(r, 2540));
					w.WriteElementString("type", Gpx, Nombre(Actividades, *(int*)(r + 3176)));
					w.WriteStartElement("extensions", Gpx);
					Elemento(w, Mf, "user", LeerTexto(r, 1516));
					w.WriteElementString("difficulty", Mf, XmlConvert.ToString(*(int*)(r + 3172)));
					Elemento(w, Mf, "location", LeerTexto(r, 2028));
					Elemento(w, Mf, "recorded", LeerTexto(r, 3052));
					Elemento(w, Mf, "uploaded", LeerTexto(r, 3112));
					w.WriteElementString("zone", Mf, XmlConvert.ToString(*(short*)(r + 13424)));
					EscribirFotos(w, r + 3180, 20);
					w.WriteEndElement();
					// Each trail's points are written as a single segment.
					w.WriteStartElement("trkseg", Gpx);
					for (byte* tp = (byte*)*(int*)(r + 13464); tp != null; tp = (byte*)*(int*)(tp + 216))
					{
						w.WriteStartElement("trkpt", Gpx);
						EscribirPunto(w, (double*)(tp + 8), tp + 56, tp + 116);
						w.WriteEndElement();
					}
					w.WriteEndElement();
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			// The table's modified flag is cleared only after this write succeeds.
			File.WriteAllBytes(fichero, memoria.ToArray());
		}
		catch (Exception e) when (ErrorDeFichero(e))
		{
			MostrarMensaje(e.Message, "Save trail file");
			return false;
		}
		*GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116)).modificado = false;
		Estado(dlg, "Saved " + numero + " trails to " + fichero);
		return true;
	}

	// lat, lon, ele and time of the point whose UTM x, y, z are at xyz, longitude, latitude, elevation at xyz + 3
	private static unsafe void EscribirPunto(XmlWriter w, double* xyz, byte* fecha, byte* hora)
	{
		w.WriteAttributeString("lat", XmlConvert.ToString(xyz[4]));
		w.WriteAttributeString("lon", XmlConvert.ToString(xyz[3]));
		// ele is always written, so a point read without ele comes back with 0.
		w.WriteElementString("ele", Gpx, XmlConvert.ToString(xyz[5]));
		// A slot whose first two bytes are zero counts as empty. With no date, no time element is
		// written; a date without a time gets midnight, and Z marks it as UTC like the imported
		// times.
		if (*(short*)fecha != 0)
			w.WriteElementString("time", Gpx, LeerTexto(fecha, 0) + "T" + (*(short*)hora != 0 ? LeerTexto(hora, 0) : "00:00:00") + "Z");
	}

	private static void Elemento(XmlWriter w, string espacio, string nombre, string texto)
	{
		if (texto.Length != 0)
			w.WriteElementString(nombre, espacio, texto);
	}

	private static void Enlace(XmlWriter w, string url)
	{
		if (url.Length == 0)
			return;
		w.WriteStartElement("link", Gpx);
		w.WriteAttributeString("href", url);
		w.WriteEndElement();
	}

	private static unsafe void EscribirFotos(XmlWriter w, byte* fotos, int maximo)
	{
		// Stops at the first empty slot, so photos after a gap are not written.
		for (int i = 0; i < maximo && *(short*)(fotos + i * 512) != 0; i++)
			w.WriteElementString("photo", Mf, LeerTexto(fotos, i * 512));
	}

	// The toolbar's Export: all the rows of the selected trails
	internal static unsafe void ExportarRutas(CMimefenDlg* dlg) => ExportarComo(dlg, 0u);

	// tipo 0: all, 1: track points, 2: waypoints
	internal static unsafe void ExportarComo(CMimefenDlg* dlg, uint tipo)
	{
		// Checked before the dialog, so no file is asked for when nothing is selected.
		if (!HayRutasSeleccionadas(dlg))
			return;
		using (SaveFileDialog dialogo = new SaveFileDialog())
		{
			dialogo.Filter = "Excel workbook (*.xlsx)|*.xlsx|PDF document (*.pdf)|*.pdf";
			if (dialogo.ShowDialog() == DialogResult.OK)
				Exportar(dlg, tipo, dialogo.FileName);
		}
	}

	// The exporter of the file's kind (by extension) writes the rows that LimpiaExportacion lets through
	internal static unsafe bool Exportar(CMimefenDlg* dlg, uint tipo, string fichero)
	{
		// Checked again because Exportar can be called without ExportarComo.
		if (!HayRutasSeleccionadas(dlg))
			return false;
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		string extension = Path.GetExtension(fichero).ToLowerInvariant();
		// LimpiaExportacion leaves out the band tipoExportacion names (1 track points, 2 waypoints), so exporting
		// the track points leaves out the waypoints and the other way round
		tabla.tipoExportacion = tipo == 0 ? 0 : 3 - (int)tipo;
		try
		{
			// .xls is accepted too, though the dialog offers only .xlsx; it goes to the same Excel
			// exporter.
			if (extension == ".xlsx" || extension == ".xls")
				tabla.ultraGridExcelExporter1.Export(tabla.ultraGrid1, fichero);
			else if (extension == ".pdf")
				tabla.ultraGridDocumentExporter1.Export(tabla.ultraGrid1, fichero);
			else
			{
				// Any other extension exports nothing.
				MostrarMensaje("Choose an Excel (.xlsx) or PDF (.pdf) file to export to.", "Export");
				return false;
			}
		}
		catch (Exception e) when (ErrorDeFichero(e))
		{
			MostrarMensaje(e.Message, "Export");
			return false;
		}
		Estado(dlg, "Exported to " + fichero);
		return true;
	}

	private static unsafe bool HayRutasSeleccionadas(CMimefenDlg* dlg)
	{
		// A trail counts as selected when its int at +13432 is nonzero; a message is shown when no
		// trail is selected.
		for (byte* r = (byte*)*(int*)((byte*)dlg + 26744 + 552); r != null; r = (byte*)*(int*)(r + 13472))
			if (*(int*)(r + 13432) != 0)
				return true;
		MostrarMensaje("Nothing selected to export: select the trails in the table first.", "Export");
		return false;
	}
}
