using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Mimefen;

// Las fotos de rutas (20 rutas de wchar[256] en +3180, la activa en +13420) y de waypoints (10 en +1032,
// la activa en +6152): añadirlas, moverlas, verlas y capturar el mapa como una de ellas.
internal partial class Module1
{
	// VWI_IMAGEN: doble clic en la celda "Photos" de una ruta o un waypoint; el usuario elige una imagen
	internal static unsafe void AnadirFoto(CMimefenDlg* dlg, TableMimefen tabla)
	{
		using (OpenFileDialog dialogo = new OpenFileDialog())
		{
			dialogo.Title = "Add photo";
			dialogo.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff|All files|*.*";
			if (dialogo.ShowDialog() == DialogResult.OK)
				AnadirFoto(dlg, tabla, dialogo.FileName);
		}
	}

	// La imagen va al primer hueco de fotos de la fila activa (ruta o waypoint) y queda como su foto activa
	internal static unsafe bool AnadirFoto(CMimefenDlg* dlg, TableMimefen tabla, string fichero)
	{
		// The first failing check is shown: room on the trail or waypoint, then that the file
		// exists, fits a slot and decodes.
		string error = FaltaParaFoto(tabla.rutaActiva, tabla.wpActivo);
		if (error == null && !File.Exists(fichero))
			error = "The image file " + fichero + " does not exist.";
		else if (error == null && fichero.Length > 255)
			error = "The path of the image is longer than 255 characters.";
		else if (error == null)
		{
			try
			{
				// Only proves the file decodes; disposing at once frees the file. Catching every
				// exception also covers the OutOfMemoryException Image.FromFile throws for a file
				// that is not an image.
				using (Image.FromFile(fichero)) { }
			}
			catch (Exception)
			{
				error = "The file " + fichero + " is not an image.";
			}
		}
		if (error != null)
		{
			MostrarMensaje(error, "Add photo");
			return false;
		}
		PonerFoto(dlg, tabla.rutaActiva, tabla.wpActivo, fichero);
		return true;
	}

	// Por qué la ruta (o su waypoint) no puede tomar otra foto, o null si puede
	internal static unsafe string FaltaParaFoto(_RUTA* ruta, _WAYPOINT* wp)
	{
		// A waypoint's photos are counted through its trail, so ruta is needed for a waypoint too.
		// Limits are 20 per trail and 10 per waypoint.
		if (ruta == null)
			return "There is no active trail: choose a trail or waypoint row first.";
		if (wp == null && ContarFotos(null, ruta, null) == 20)
			return "Trail " + *(int*)ruta + " already has 20 photos, the most it can hold.";
		if (wp != null && ContarFotos(null, ruta, wp) == 10)
			return "Waypoint " + *(int*)wp + " already has 10 photos, the most it can hold.";
		return null;
	}

	// Escribe la ruta de la foto en el primer hueco (hay sitio), la deja activa y la tabla lo muestra
	internal static unsafe void PonerFoto(CMimefenDlg* dlg, _RUTA* ruta, _WAYPOINT* wp, string fichero)
	{
		byte* bloque = wp == null ? (byte*)ruta : (byte*)wp;
		// Photos are packed from slot 0, so the count is the first free slot: a trail with 3
		// photos takes the new one at 3180 + 3 × 512 = 4716.
		int hueco = ContarFotos(null, ruta, wp);
		EscribirTexto(bloque, (wp == null ? 3180 : 1032) + hueco * 512, fichero, 256);
		*(int*)(bloque + (wp == null ? 13420 : 6152)) = hueco;
		RefrescarFotos(dlg, ruta);
		Estado(dlg, "Photo " + (hueco + 1) + (wp == null ? " of trail " + *(int*)ruta : " of waypoint " + *(int*)wp) + ": " + fichero);
	}

	// La tabla y el visor vuelven a leer las fotos de la ruta y sus waypoints; el diálogo queda modificado si se dice
	internal static unsafe void RefrescarFotos(CMimefenDlg* dlg, _RUTA* ruta, bool modificado = true)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		// The trail's waypoint rows are reloaded separately; fila is null when the grid has no row
		// for the trail.
		tabla.ultraGrid1.Rows.Refresh(RefreshRow.ReloadData);
		UltraGridRow fila = tabla.ultraGrid1.Rows.GetRowWithListIndex(IndiceRuta((CLibreriaMimefen*)((byte*)dlg + 26744), ruta));
		if (fila != null)
			fila.ChildBands["Waypoints"].Rows[0].ChildBands["wps"].Rows.Refresh(RefreshRow.ReloadData);
		// PasarFoto passes false because the active photo is not written to GPX, so changing it
		// leaves nothing to save.
		if (modificado)
			*tabla.modificado = true;
		MostrarVisor(dlg);
	}

	// ultraGrid1_DragDrop: las fotos arrastradas (todas las de tabla.dragRuta o tabla.dragWayPoint) pasan a la
	// ruta o waypoint de la fila soltada, si caben todas; la que se veía queda activa en el destino
	internal static unsafe bool MoverFotos(TableMimefen tabla, _RUTA* ruta, _WAYPOINT* wp)
	{
		CMimefenDlg* dlg = (CMimefenDlg*)tabla.Papa;
		_RUTA* origen = tabla.dragRuta;
		_WAYPOINT* wpOrigen = tabla.dragWayPoint;
		// Dropping on the same trail and waypoint does nothing. Another waypoint of the same
		// trail, or the trail itself, is a real move.
		if (origen == null || ruta == null || (origen == ruta && wpOrigen == wp))
			return false;
		byte* desde = wpOrigen == null ? (byte*)origen : (byte*)wpOrigen;
		byte* hacia = wp == null ? (byte*)ruta : (byte*)wp;
		int inicioDesde = wpOrigen == null ? 3180 : 1032, inicioHacia = wp == null ? 3180 : 1032;
		int activaDesde = wpOrigen == null ? 13420 : 6152, activaHacia = wp == null ? 13420 : 6152;
		int cuantas = ContarFotos(null, origen, wpOrigen), hay = ContarFotos(null, ruta, wp);
		string destino = wp == null ? "trail " + *(int*)ruta : "waypoint " + *(int*)wp;
		// All or nothing: 4 photos onto a waypoint holding 7 exceed 10, and the message offers
		// room for 3.
		if (hay + cuantas > (wp == null ? 20 : 10))
		{
			MostrarMensaje("The " + cuantas + " photos do not fit: " + destino + " has room for " + ((wp == null ? 20 : 10) - hay) + ".", "Move photos");
			return false;
		}
		for (int i = 0; i < cuantas; i++)
		{
			// Appended after the target's photos. Each source slot is emptied by zeroing its first
			// character.
			EscribirTexto(hacia, inicioHacia + (hay + i) * 512, LeerTexto(desde, inicioDesde + i * 512), 256);
			*(short*)(desde + inicioDesde + i * 512) = 0;
		}
		*(int*)(hacia + activaHacia) = hay + *(int*)(desde + activaDesde);
		*(int*)(desde + activaDesde) = 0;
		RefrescarFotos(dlg, origen);
		// Both trails are refreshed when the photos changed trail.
		if (ruta != origen)
			RefrescarFotos(dlg, ruta);
		Estado(dlg, cuantas + " photos moved to " + destino);
		return true;
	}

	// CapturarGrafico: el mapa tal como se ve se guarda como imagen en la carpeta que elija el usuario y pasa a ser foto de la ruta activa
	internal static unsafe void CapturarGrafico(CMimefenDlg* dlg)
	{
		// Checked before asking for a folder so the user is not asked for nothing.
		string error = FaltaParaFoto((_RUTA*)*(int*)((byte*)dlg + 28064), null);
		if (error != null)
		{
			MostrarMensaje(error, "Capture map graphic");
			return;
		}
		string carpeta;
		using (LibreriaIxrotra.DameDirectorio dameDirectorio = new LibreriaIxrotra.DameDirectorio())
			carpeta = dameDirectorio.SeleccionarDirectorio("Folder for the map image", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
		// An empty answer captures nothing.
		if (carpeta.Length != 0)
			CapturarMapa(dlg, carpeta);
	}

	internal static unsafe string CapturarMapa(CMimefenDlg* dlg, string carpeta)
	{
		_RUTA* ruta = (_RUTA*)*(int*)((byte*)dlg + 28064);
		// Checked again since CapturarMapa can be called directly.
		string error = FaltaParaFoto(ruta, null);
		if (error == null && !Directory.Exists(carpeta))
			error = "The folder " + carpeta + " does not exist.";
		// carpeta ?? "" keeps the name buildable while an error is pending. The time uses dots
		// because ':' is not allowed in Windows file names.
		string nombre = Path.Combine(carpeta ?? "", "Map trail " + (ruta == null ? 0 : *(int*)ruta) + " " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
		string fichero = nombre + ".png";
		// Adds (2), (3)… until the name is free, so two captures in the same second do not
		// overwrite each other.
		for (int i = 2; File.Exists(fichero); i++)
			fichero = nombre + " (" + i + ").png";
		// Same 255-character limit as any photo slot.
		if (error == null && fichero.Length > 255)
			error = "The path " + fichero + " is longer than 255 characters.";
		if (error == null)
		{
			try
			{
				using (Bitmap imagen = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976)).gMapControl1.ToImage())
					imagen.Save(fichero, ImageFormat.Png);
			}
			catch (Exception e)
			{
				error = "The map image could not be saved in " + fichero + ": " + e.Message;
			}
		}
		if (error != null)
		{
			MostrarMensaje(error, "Capture map graphic");
			return null;
		}
		// ruta is not null here, because FaltaParaFoto returned no error.
		PonerFoto(dlg, ruta, null, fichero);
		return fichero;
	}

	// AbrirCerrarVisor: abre el visor de imágenes o, si está abierto, lo cierra; el botón Viewer queda marcado mientras está abierto
	internal static unsafe void AbrirCerrarVisor(CMimefenDlg* dlg)
	{
		VisorImagenes visor = DameVisor(dlg);
		if (visor != null)
		{
			visor.Close();
			return;
		}
		visor = new VisorImagenes();
		visor.dlg = dlg;
		// Owned by the dialog's form so DameVisor finds it among OwnedForms, and a second call
		// closes it instead of opening another.
		visor.Owner = (Form)Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)));
		visor.Show();
		CWnd ventanaVisor = default(CWnd);
		ventanaVisor.m_hWnd = (HWND__*)visor.Handle;
		LibTraducirVentana((CDialog*)&ventanaVisor);
		GetControl((CWinFormsControl_ToolBarMimefen*)((byte*)dlg + 1380)).buttonViewer.Checked = true;
		// Fills the new viewer at once.
		MostrarVisor(dlg);
	}

	internal static unsafe VisorImagenes DameVisor(CMimefenDlg* dlg)
	{
		Form ventana = (Form)Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)));
		if (ventana != null)
			foreach (Form propia in ventana.OwnedForms)
				if (propia is VisorImagenes && !propia.IsDisposed)
					return (VisorImagenes)propia;
		return null;
	}

	// El visor muestra la foto activa de la ruta activa de la tabla, o de su waypoint activo, y "n of total"
	internal static unsafe void MostrarVisor(CMimefenDlg* dlg)
	{
		VisorImagenes visor = DameVisor(dlg);
		if (visor == null)
			return;
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		_RUTA* ruta = tabla.rutaActiva;
		_WAYPOINT* wp = tabla.wpActivo;
		int cuantas = ruta == null ? 0 : ContarFotos(null, ruta, wp);
		Image imagen = null;
		string texto = ruta == null ? "No active trail" : "No photos";
		visor.Text = "Images viewer" + (ruta == null ? "" : wp == null ? " - trail " + *(int*)ruta : " - waypoint " + *(int*)wp);
		if (cuantas != 0)
		{
			byte* bloque = wp == null ? (byte*)ruta : (byte*)wp;
			int activa = *(int*)(bloque + (wp == null ? 13420 : 6152));
			string fichero = LeerTexto(bloque, (wp == null ? 3180 : 1032) + activa * 512);
			try
			{
				// Copied into a new Bitmap so the file is not held open while shown. An unreadable
				// file leaves imagen null, and the label says so.
				using (Image leida = Image.FromFile(fichero))
					imagen = new Bitmap(leida);
			}
			catch (Exception)
			{
			}
			texto = NumeroFoto(null, ruta, wp, activa) + " of " + ContarFotosRuta(null, ruta) + (imagen == null ? "   cannot be read: " : "   ") + Path.GetFileName(fichero);
		}
		// Each shown image is this method's own copy, so the previous one is disposed before it is
		// replaced.
		if (visor.pictureBoxFoto.Image != null)
			visor.pictureBoxFoto.Image.Dispose();
		visor.pictureBoxFoto.Image = imagen;
		visor.labelNumero.Text = texto;
		// Previous and next need at least two photos.
		visor.buttonAnterior.Enabled = visor.buttonSiguiente.Enabled = cuantas > 1;
		visor.buttonBorrar.Enabled = cuantas > 0;
	}

	// Botones del visor: siguiente o anterior (CambiarFotoActiva) y borrar la foto activa de la lista (BorrarFotoActiva, el fichero queda)
	internal static unsafe void PasarFoto(CMimefenDlg* dlg, bool siguiente)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		// For a waypoint, the trail is passed as null.
		if (tabla.rutaActiva != null && CambiarFotoActiva(null, tabla.wpActivo == null ? tabla.rutaActiva : null, tabla.wpActivo, siguiente))
			RefrescarFotos(dlg, tabla.rutaActiva, false);
	}

	internal static unsafe void BorrarFoto(CMimefenDlg* dlg)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		// Needs at least one photo. Unlike paging, deleting marks the dialog modified.
		if (tabla.rutaActiva != null && ContarFotos(null, tabla.rutaActiva, tabla.wpActivo) != 0 && BorrarFotoActiva(null, tabla.wpActivo == null ? tabla.rutaActiva : null, tabla.wpActivo))
			RefrescarFotos(dlg, tabla.rutaActiva);
	}
}
