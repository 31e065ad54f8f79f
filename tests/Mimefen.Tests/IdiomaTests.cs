/*
 * Tests the language support: reading lines with their line ends stripped, building a list of
 * original and translated strings from pairs of lines, freeing that list, and translating a
 * window's texts only while a language is loaded, the main window's menus and toolbars included.
 * Fichero writes each file under a fixed name in the temp folder, overwriting it on the next run.
 * CargarIdioma sets one language for the whole program, so the tests that load one reset it with
 * null in a finally block and later windows stay untranslated.
 */
using System.IO;
using Mimefen;
using System.Windows.Forms;
using Xunit;

public unsafe class IdiomaTests
{
	internal static string Fichero(string nombre, string contenido)
	{
		string ruta = Path.Combine(Path.GetTempPath(), "mimefen-" + nombre);
		File.WriteAllText(ruta, contenido);
		return ruta;
	}

	[Fact]
	public void LineasDeUnFicheroSinSaltosNiRetornos()
	{
		// The reader's int at offset 4 holds the handle that fopen returns.
		byte* lector = (byte*)Module1.@new(8u);
		*(int*)(lector + 4) = Module1.fopen(Fichero("lineas.txt", "uno\r\ndos\n\ntres"));
		sbyte* linea = stackalloc sbyte[260];
		string[] leidas = new string[4];
		for (int i = 0; i < 4; i++)
		{
			Assert.True(Module1.LeerLinea((CLeerLineaFichero*)lector, linea));
			leidas[i] = new string(linea);
		}
		// "\r\n" and "\n" both end a line, the empty line comes back as "", and the last line
		// needs no line end.
		Assert.Equal(new[] { "uno", "dos", "", "tres" }, leidas);
		Module1.fclose(*(int*)(lector + 4));
	}

	[Fact]
	public void FicheroDeIdiomaLeidoPorParesDeLineas()
	{
		// Each pair of lines is an original text followed by its translation.
		CFicheroIdioma* idioma = Module1.LeerFicheroIdioma(Fichero("ingles.txt", "Aceptar\r\nOK\r\nCancelar\nCancel\nDespués\nAfter\n"));
		// The int at offset 8 of the language object points to the first string node.
		_CADENA* primera = (_CADENA*)*(int*)((byte*)idioma + 8);
		Assert.Equal("Después", new string(Module1.GetString((ATL.CSimpleStringT*)Module1.Ultimo(idioma, primera))));
		// A node keeps its translation 4 bytes after the original.
		Assert.Equal("After", new string(Module1.GetString((ATL.CSimpleStringT*)((byte*)Module1.Ultimo(idioma, primera) + 4))));
		Assert.True(Module1.Ultimo(idioma, null) == null);
		Assert.Equal("Cancel", Module1.TraducirTexto(idioma, "Cancelar"));
		// Only originals are looked up, so a translated text finds nothing.
		Assert.Null(Module1.TraducirTexto(idioma, "Cancel"));
		Module1.BorrarFicheroIdioma(idioma);

		// a line of 499 characters or more ends the strings
		idioma = Module1.LeerFicheroIdioma(Fichero("largo.txt", "Aceptar\n" + new string('x', 499) + "\nCancelar\nCancel"));
		// The string list is left empty.
		Assert.Equal(0, *(int*)((byte*)idioma + 8));
		Module1.BorrarFicheroIdioma(idioma);
	}

	[Fact]
	public void BorrarLaListaDeCadenas()
	{
		byte* idioma = (byte*)Module1.@new(16u);
		_CADENA* primera = (_CADENA*)Module1.@new(16u);
		*(int*)primera = 0x1234;
		// ConstruirCadena returns the node it is given, with its first int cleared.
		Assert.True(Module1.ConstruirCadena(primera) == primera && *(int*)primera == 0);
		*(int*)((byte*)primera + 8) = (int)Module1.ConstruirCadena((_CADENA*)Module1.@new(16u));
		*(int*)(idioma + 8) = (int)primera;
		Assert.True(Module1.BorrarCadenas((CFicheroIdioma*)idioma));
		// Freeing the list also clears the head pointer at offset 8.
		Assert.Equal(0, *(int*)(idioma + 8));
	}

	/// <summary>
	/// The label inside a panel checks that translation reaches child controls, and "Sin traducir"
	/// is not in the file so it must stay as it is.
	/// </summary>
	private static Form Ventana()
	{
		Form ventana = new Form { Text = "Guardar rutas" };
		ventana.Controls.Add(new Panel());
		ventana.Controls[0].Controls.Add(new Label { Text = "Aceptar" });
		ventana.Controls.Add(new Label { Text = "Sin traducir" });
		return ventana;
	}

	private static string[] Textos(Form ventana) => new[] { ventana.Text, ventana.Controls[0].Controls[0].Text, ventana.Controls[1].Text };

	private static void Traducir(Form ventana)
	{
		// Only the window handle is set in the 84-byte block; the translation finds the form
		// through it.
		CWnd* dialogo = (CWnd*)Module1.@new(84u);
		dialogo->m_hWnd = (HWND__*)ventana.Handle;
		Module1.LibTraducirVentana((CDialog*)dialogo);
	}

	[Fact]
	public void VentanaTraducidaSoloConUnIdiomaCargado()
	{
		string fichero = Fichero("idioma.txt", "Guardar rutas\nSave trails\nAceptar\nOK\n");
		using (Form ventana = Ventana())
		{
			try
			{
				Module1.CargarIdioma(fichero);
				Traducir(ventana);
				Assert.Equal(new[] { "Save trails", "OK", "Sin traducir" }, Textos(ventana));
			}
			finally
			{
				// Resets the language even when an assert fails, so the other tests see
				// untranslated texts.
				Module1.CargarIdioma(null);
			}
		}
		using (Form ventana = Ventana())
		{
			Traducir(ventana);
			Assert.Equal(new[] { "Guardar rutas", "Aceptar", "Sin traducir" }, Textos(ventana));
			// A file that does not exist leaves no language loaded, so "Aceptar" stays.
			Module1.CargarIdioma(fichero + ".no");
			Traducir(ventana);
			Assert.Equal("Aceptar", Textos(ventana)[1]);
		}
	}

	[Fact]
	public void LaVentanaPrincipalSusMenusYSusBarrasSeTraducenAlEmpezar()
	{
		Module1.CargarIdioma(Fichero("principal.txt", "File\nArchivo\nImport\nImportar\nCreate Trail\nCrear ruta\n"));
		try
		{
			Ventana v = new Ventana();
			ToolStripMenuItem archivo = (ToolStripMenuItem)v.ventana.menuStrip1.Items[0];
			Assert.Equal(new[] { "Archivo", "Importar", "Importar" }, new[] { archivo.Text, archivo.DropDownItems[1].Text, v.Barra.buttonImport.ToolTipText });
			// Message 1029 with 11 opens the trail editing toolbar as a form owned by the main
			// window, and its tooltips are translated too.
			Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1029, 11, 0);
			Assert.Equal("Crear ruta", ((ToolBarEditTrails)v.ventana.OwnedForms[0].Controls[0]).buttonCreate.ToolTipText);
			v.Cerrar();
		}
		finally
		{
			Module1.CargarIdioma(null);
		}
	}
}
