/*
 * Builds the main Mimefen window and ties it to a native dialog block that Module1 reads and
 * writes at fixed byte offsets. The constructor lays out the menus, then calls IniciarMimefenDlg,
 * which allocates that block, binds the table, division bar, map and toolbar, and fills the grid.
 * Menu items and custom window messages then go to Module1 handlers, and ColocarControles places
 * the controls between the menu and the status line. The Module1 part also rebuilds the grid from
 * the library's linked list of trails, deletes or bulk-selects rows, writes one value across the
 * selected rows, and centres the map on the active row. WndProc and OnResize skip Module1 while
 * the dlg pointer is still null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDataSource;
using GMap.NET;
using Mimefen;

namespace Mimefen
{
	// La ventana del diálogo CMimefenDlg: su estado vive en el bloque nativo dlg (los
	// desplazamientos que lee Module1) y su mapa de mensajes es WndProc.
	public unsafe class VentanaMimefen : Form
	{
		/// <summary>
		/// Set inside IniciarMimefenDlg; before that it is null, and WndProc and OnResize test for
		/// that.
		/// </summary>
		internal CMimefenDlg* dlg;
		internal CDefectoMimefen* dft;
		/// <summary>
		/// One native menu block per top-level menu, in the same order as the menus array; its slot
		/// at +4 holds what RegistrarMenu returned for that ToolStrip menu, and the block is passed
		/// to OnInitMenuPopup when the menu opens.
		/// </summary>
		internal CMenu*[] popups = new CMenu*[6];
		public MenuStrip menuStrip1;
		public Label labelEstado;

		public VentanaMimefen()
		{
			// InitializeComponent must run first, because IniciarMimefenDlg adds the Map submenu
			// to menuStrip1.Items[4] and ColocarControles measures menuStrip1 and labelEstado.
			InitializeComponent();
			Module1.IniciarMimefenDlg(this);
		}

		/// <summary>
		/// An id of 0 leaves Tag unset and a null handler attaches nothing, so items such as
		/// Terrain points carry only their id.
		/// </summary>
		private ToolStripMenuItem Opcion(string texto, int id, EventHandler click)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(texto);
			if (id != 0)
				item.Tag = id;
			if (click != null)
				item.Click += click;
			return item;
		}

		/// <summary>
		/// The lambda reads the dlg field when it is clicked, not when it is built, so items
		/// created before IniciarMimefenDlg still reach the block; lParam is always 0.
		/// </summary>
		private unsafe EventHandler BotonBarra(uint boton) => (s, e) => Module1.MensajeBarra(dlg, boton, 0);

		/// <summary>
		/// Each of the six menus gets a native popup block and a DropDownOpening handler. The loop
		/// index is copied into indice so that each closure keeps its own value. The View menu, at
		/// index 4, is where IniciarMimefenDlg later appends Map.
		/// </summary>
		private void InitializeComponent()
		{
			this.menuStrip1 = new MenuStrip();
			this.labelEstado = new Label();
			ToolStripMenuItem[] menus = {
				new ToolStripMenuItem("File"), new ToolStripMenuItem("Edit"), new ToolStripMenuItem("Tools"),
				new ToolStripMenuItem("Elevation"), new ToolStripMenuItem("View"), new ToolStripMenuItem("Profile") };
			menus[0].DropDownItems.AddRange(new ToolStripItem[] {
				Opcion("Save trail file", 0, BotonBarra(1)), Opcion("Import", 0, BotonBarra(2)),
				Opcion("Export all", 0, (s, e) => Module1.ExportarTodo(dlg)), Opcion("Export track points", 0, (s, e) => Module1.ExportarTrackPoints(dlg)),
				Opcion("Export waypoints", 0, (s, e) => Module1.ExportarWayPoints(dlg)), Opcion("Exit", 0, (s, e) => Close()) });
			menus[1].DropDownItems.AddRange(new ToolStripItem[] {
				Opcion("Change data in selected rows", 0, BotonBarra(4)), Opcion("Select all trails", 0, BotonBarra(5)),
				Opcion("Select all track points", 0, BotonBarra(6)), Opcion("Select all waypoints", 0, BotonBarra(7)) });
			menus[2].DropDownItems.AddRange(new ToolStripItem[] {
				Opcion("Capture map graphic", 0, BotonBarra(8)), Opcion("Images viewer", 0, BotonBarra(9)),
				Opcion("Edition toolbar", 0, BotonBarra(11)) });
			menus[3].DropDownItems.AddRange(new ToolStripItem[] {
				Opcion("UTM Z", 32811, (s, e) => Module1.CotaUTM(dlg)), Opcion("GPS", 32812, (s, e) => Module1.CotaGPS(dlg)) });
			menus[4].DropDownItems.AddRange(new ToolStripItem[] {
				Opcion("Trails", 32833, (s, e) => Module1.VerRutas(dlg)), Opcion("Waypoints", 32834, (s, e) => Module1.VerWayPoints(dlg)),
				Opcion("Track points", 32836, (s, e) => Module1.VerTrackPoints(dlg)), Opcion("Terrain points", 32835, null),
				Opcion("Triangles", 32838, null), Opcion("Break lines", 32839, null), Opcion("Contours", 32840, null),
				Opcion("Level curves", 32856, null) });
			menus[5].DropDownItems.AddRange(new ToolStripItem[] {
				Opcion("Longitudinal profile", 32819, BotonBarra(10)), Opcion("Profile options", 32827, null) });
			for (int i = 0; i < menus.Length; i++)
			{
				uint indice = (uint)i;
				popups[i] = (CMenu*)Module1.@new(8u);
				*(int*)((byte*)popups[i] + 4) = (int)Module1.RegistrarMenu(menus[i]);
				menus[i].DropDownOpening += (s, e) => Module1.OnInitMenuPopup(dlg, popups[indice], indice, 0);
			}
			this.menuStrip1.Items.AddRange(menus);
			this.labelEstado.Dock = DockStyle.Bottom;
			this.labelEstado.Height = 20;
			this.labelEstado.BorderStyle = BorderStyle.Fixed3D;
			this.labelEstado.Tag = 18300;
			this.ClientSize = new Size(1060, 700);
			this.Controls.Add(this.labelEstado);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "CMimefenDlg";
			this.Text = "Mimefen";
		}

		/// <summary>
		/// Codes 1025, 1026, 1028 and 1029 go to MensajeTabla, MensajeMapa, MensajeEdicion and
		/// MensajeBarra with WParam as the code and LParam as the argument. The handler's return
		/// becomes m.Result, and the message does not reach the base form. 1124 only lays out the
		/// controls again. Every other message goes to base.WndProc.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (dlg != null)
			{
				switch (m.Msg)
				{
					case 1025:
						m.Result = (IntPtr)Module1.MensajeTabla(dlg, (uint)m.WParam, (int)m.LParam);
						return;
					case 1026:
						m.Result = (IntPtr)Module1.MensajeMapa(dlg, (uint)m.WParam, (int)m.LParam);
						return;
					case 1028:
						m.Result = (IntPtr)Module1.MensajeEdicion(dlg, (uint)m.WParam, (int)m.LParam);
						return;
					case 1029:
						m.Result = (IntPtr)Module1.MensajeBarra(dlg, (uint)m.WParam, (int)m.LParam);
						return;
					case 1124:
						Module1.ColocarControles(dlg);
						return;
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Base handling comes first, then the controls are laid out again so their bounds follow
		/// the new client size.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (dlg != null)
				Module1.ColocarControles(dlg);
		}

		/// <summary>
		/// OnSysCommand gets the dlg block before the base form raises FormClosing.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			Module1.OnSysCommand(dlg, 61536, 0);
			base.OnFormClosing(e);
		}
	}
}

internal partial class Module1
{
	/// <summary>
	/// Windows Forms needs a single-threaded apartment for common dialogs, the clipboard, and drag
	/// and drop.
	/// </summary>
	[STAThread]
	internal static void Main()
	{
		Application.EnableVisualStyles();
		Application.Run(new VentanaMimefen());
	}

	// CMimefenDlg::OnInitDialog: el bloque del diálogo, los controles por DoDataExchange y sus datos
	internal static unsafe void IniciarMimefenDlg(VentanaMimefen ventana)
	{
		// 28648-byte block; the form handle is stored at +32 and turned back into the form by
		// Control.FromHandle in ColocarControles, DameVisor and others; reading ventana.Handle
		// here creates the window.
		CMimefenDlg* dlg = (CMimefenDlg*)@new(28648u);
		ventana.dlg = dlg;
		*(int*)((byte*)dlg + 32) = (int)ventana.Handle;
		// Defaults block that the table and the map share through their dft fields.
		CDefectoMimefen* dft = (CDefectoMimefen*)@new(20616u);
		dft->AncNom = 22;
		dft->AncDes = 22;
		ventana.dft = dft;
		*((sbyte*)dlg + 7716) = 1;
		*((sbyte*)dlg + 7717) = 1;
		*((sbyte*)dlg + 22200) = 1;
		// A temporary CDataExchange whose slot at +4 holds the form handle; it exists only for the
		// DoDataExchangeMimefen call and is freed straight after.
		CDataExchange* pDX = (CDataExchange*)@new(8u);
		*(int*)((byte*)pDX + 4) = (int)ventana.Handle;
		DoDataExchangeMimefen(dlg, pDX);
		free(pDX);
		// The library lies inside the dialog block, so the table and the map hold pointers to the
		// same instance.
		CLibreriaMimefen* libreria = (CLibreriaMimefen*)((byte*)dlg + 26744);
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		tabla.Papa = (CWnd*)dlg;
		tabla.lib = libreria;
		tabla.dft = dft;
		// stringEstado and modificado point into the dialog block, so the table writes the same
		// status text and modified flag that Estado and the dialog use.
		tabla.stringEstado = (ATL.CStringT*)((byte*)dlg + 28596);
		tabla.modificado = (bool*)((byte*)dlg + 28640);
		GMapMimefen mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		mapa.Papa = (CWnd*)dlg;
		mapa.lib = libreria;
		mapa.dft = dft;
		mapa.stringEstado = (ATL.CStringT*)((byte*)dlg + 28596);
		mapa.gMapControl1.Position = new PointLatLng(40.4, -3.7);
		mapa.gMapControl1.Zoom = 6;
		// Ver > Mapa: los 17 proveedores de DameProveedor, marcado el del mapa
		ToolStripMenuItem mapas = new ToolStripMenuItem("Map");
		// proveedor copies i so each click handler keeps its own provider index instead of sharing
		// the loop variable.
		for (int i = 0; i < 17; i++)
		{
			int proveedor = i;
			mapas.DropDownItems.Add(mapa.DameProveedor(i).Name, null, (s, e) => mapa.gMapControl1.MapProvider = mapa.DameProveedor(proveedor));
		}
		// On opening, an item is checked only when the map's current provider equals what
		// DameProveedor returns for that item's index.
		mapas.DropDownOpening += (s, e) =>
		{
			for (int i = 0; i < mapas.DropDownItems.Count; i++)
				((ToolStripMenuItem)mapas.DropDownItems[i]).Checked = mapa.gMapControl1.MapProvider == mapa.DameProveedor(i);
		};
		((ToolStripMenuItem)ventana.menuStrip1.Items[4]).DropDownItems.Add(mapas);
		// The division bar is reached through the site pointer stored at +80 inside its wrapper at
		// +560, not through a typed wrapper like the other three controls.
		DivisionBar division = (DivisionBar)GetControl((CWinFormsControlSite*)*(int*)((byte*)dlg + 560 + 80));
		division.Papa = (CWnd*)dlg;
		division.ultraTrackBar1.Value = 400;
		GetControl((CWinFormsControl_ToolBarMimefen*)((byte*)dlg + 1380)).Papa = (CWnd*)dlg;
		// Layout, translation and table fill come before the first map drawing; LlenarTabla with
		// false and 0 activates no row.
		ColocarControles(dlg);
		LibTraducirVentana((CDialog*)dlg);
		LlenarTabla(dlg, false, 0);
		mapa.DibujarGMapRutas(true);
	}

	// CMimefenDlg::DoDataExchange: la tabla (CWinFormsControl_TableMimefen +116), la barra de división (CWinFormsControl_DivisionBar +560), el mapa (CWinFormsControl_GMapMimefen +976), la barra de herramientas (CWinFormsControl_ToolBarMimefen +1380)
	internal static unsafe void DoDataExchangeMimefen(CMimefenDlg* dlg, CDataExchange* pDX)
	{
		DoDataExchange((CWnd*)dlg, pDX);
		// Control ids 1001 to 1004 are bound to the wrappers at +116, +560, +976 and +1380, the
		// offsets every other method reads the controls from.
		DDX_ManagedControl(pDX, 1001, (CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		DDX_ManagedControl(pDX, 1002, (CWinFormsControl_DivisionBar*)((byte*)dlg + 560));
		DDX_ManagedControl(pDX, 1003, (CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		DDX_ManagedControl(pDX, 1004, (CWinFormsControl_ToolBarMimefen*)((byte*)dlg + 1380));
	}

	// La barra de herramientas arriba, la línea de estado abajo; entre ellas la barra de división a la
	// izquierda y, a su derecha, la tabla y el mapa, repartiéndose el alto según el valor de la barra.
	internal static unsafe void ColocarControles(CMimefenDlg* dlg)
	{
		Control ventana = Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)));
		Control barra = GetControl((CWinFormsControl_ToolBarMimefen*)((byte*)dlg + 1380));
		DivisionBar division = (DivisionBar)GetControl((CWinFormsControlSite*)*(int*)((byte*)dlg + 560 + 80));
		Control tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		Control mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		Control estado = ((VentanaMimefen)ventana).labelEstado;
		// The toolbar takes a 50-pixel strip across the full width, directly under the menu.
		int arriba = ((VentanaMimefen)ventana).menuStrip1.Bottom;
		barra.SetBounds(0, arriba, ventana.ClientSize.Width, 50);
		arriba = barra.Bottom;
		// Math.Max stops the height and width from going negative when the window is shorter than
		// the menu, toolbar and status line together, or narrower than 18 pixels.
		int alto = Math.Max(0, estado.Top - arriba);
		int ancho = Math.Max(0, ventana.ClientSize.Width - 18);
		// The table's share of the height is Value out of MaxValue: with a height of 600, Value
		// 400 and MaxValue 1000, the table gets 240 and the map 360. Math.Max(1, …) prevents a
		// division by zero when MaxValue is 0.
		int altoTabla = alto * division.ultraTrackBar1.Value / Math.Max(1, division.ultraTrackBar1.MaxValue);
		// The division bar is a fixed 18-pixel column, so the table and the map start at x 18 and
		// are 18 pixels narrower than the window.
		division.SetBounds(0, arriba, 18, alto);
		tabla.SetBounds(18, arriba, ancho, altoTabla);
		mapa.SetBounds(18, arriba + altoTabla, ancho, alto - altoTabla);
	}

	// UTM sobre WGS84: escala FE 0.9996 y e1 = sen(1"), como piden ArcoMeridiano y GeograficasAUTM
	internal static unsafe void IniciarGeoUTM(CGeoUTM* geo)
	{
		geo->FE = 0.9996;
		// π/648000 is one arc-second in radians, since π radians equal 648000 arc-seconds.
		geo->e1 = Math.Sin(Math.PI / 648000.0);
		Elipsoide(geo, false);
	}

	// La línea de estado (control 18300) dice texto
	internal static unsafe void Estado(CMimefenDlg* dlg, string texto)
	{
		// The text goes into the CString at +28596, the one the table and the map received as
		// stringEstado, and ActualizarEstado with false shows it.
		AsignarString((ATL.CSimpleStringT*)((byte*)dlg + 28596), texto);
		ActualizarEstado(dlg, false);
	}

	// WM_USUARIO de TableMimefen: 1 y VWI_BORRAR 2 borrar, VWI_NUEVA 3, VWI_MOSTRAR 30, VWI_IMAGEN 43,
	// VWI_ACTUALIZATR 44, VWI_SELECCIONARUTA 45, VWI_ACTUALIZAMAP 46, VWI_CHOOSECOLUMNS 50
	internal static unsafe int MensajeTabla(CMimefenDlg* dlg, uint wParam, int lParam)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		GMapMimefen mapa = GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
		CLibreriaMimefen* libreria = (CLibreriaMimefen*)((byte*)dlg + 26744);
		// While the map's modoEdicion is nonzero, every table message is dropped and returns 0.
		if (mapa.modoEdicion != 0)
			return 0;
		switch (wParam)
		{
			case 1:
			case 2:
				BorrarFilas(dlg, tabla);
				break;
			case 3:
			{
				// The new trail's number is one above the current maximum, for example 8 when
				// trails 3 and 7 exist; Enlazar links it into the list at +552 using the
				// next-pointer at +13472, and LlenarTabla then makes its row active.
				_RUTA* nueva = (_RUTA*)@new(13480u);
				*(int*)nueva = MaximoNumeroRuta(libreria) + 1;
				Enlazar((int*)((byte*)libreria + 552), null, (byte*)nueva, 13472);
				*tabla.modificado = true;
				LlenarTabla(dlg, true, (int)nueva);
				break;
			}
			case 30:
				MostrarFila(dlg, tabla, mapa);
				break;
			case 43:
				AnadirFoto(dlg, tabla);
				break;
			case 44:
			case 46:
				mapa.DibujarGMapRutas(false);
				break;
			case 45:
			{
				// lParam is a trail pointer; its row and the single TrackPoints and Waypoints rows
				// beneath it are expanded.
				UltraGridRow fila = tabla.ultraGrid1.Rows.GetRowWithListIndex(IndiceRuta(libreria, (_RUTA*)lParam));
				fila.Expanded = true;
				fila.ChildBands["TrackPoints"].Rows[0].Expanded = true;
				fila.ChildBands["Waypoints"].Rows[0].Expanded = true;
				break;
			}
			case 50:
				ElegirColumnas(tabla);
				break;
		}
		return 0;
	}

	// Borra de la librería lo que son las filas seleccionadas (o la activa): rutas, track points o waypoints
	internal static unsafe void BorrarFilas(CMimefenDlg* dlg, TableMimefen tabla)
	{
		CLibreriaMimefen* libreria = (CLibreriaMimefen*)((byte*)dlg + 26744);
		// The selection is copied because it is cleared before any node is freed; with no
		// selection, the active row alone is used.
		System.Collections.Generic.List<UltraGridRow> filas = new System.Collections.Generic.List<UltraGridRow>(tabla.ultraGrid1.Selected.Rows);
		if (filas.Count == 0 && tabla.ultraGrid1.ActiveRow != null)
			filas.Add(tabla.ultraGrid1.ActiveRow);
		System.Collections.Generic.List<int> rutas = new System.Collections.Generic.List<int>();
		System.Collections.Generic.List<int> puntos = new System.Collections.Generic.List<int>();
		foreach (UltraGridRow fila in filas)
		{
			// Pointers are held as ints. Waypoints are stored negated, so one list can hold both
			// kinds and the sign tells them apart: a waypoint at 5000 is stored as -5000.
			_RUTA* ruta = tabla.DameRutaSegunFila((UltraDataRow)fila.ListObject);
			if (fila.Band.Key == "Rutas")
				rutas.Add((int)ruta);
			else if (fila.Band.Key == "tps")
				puntos.Add((int)DameTrackPoint(libreria, ruta, fila.Index));
			else if (fila.Band.Key == "wps")
				puntos.Add(-(int)DameWayPoint(libreria, ruta, fila.Index));
		}
		if (rutas.Count == 0 && puntos.Count == 0)
			return;
		tabla.ultraGrid1.Selected.Rows.Clear();
		ActualizarEstado(dlg, true);
		ActualizarEstado(dlg, false);
		// Points are removed before trails, so the owning trail is still in the library's list
		// when RutaDeTrackPoint walks it.
		foreach (int punto in puntos)
		{
			if (punto > 0)
			{
				_RUTA* ruta = RutaDeTrackPoint(libreria, (_TRACKPOINT*)punto);
				BorrarNodo(libreria, (_TRACKPOINT**)((byte*)ruta + 13464), (_TRACKPOINT*)punto);
			}
			else
			{
				_RUTA* ruta = RutaDeWayPoint(libreria, (_WAYPOINT*)(-punto));
				BorrarNodo(libreria, (_WAYPOINT**)((byte*)ruta + 13468), (_WAYPOINT*)(-punto));
			}
		}
		foreach (int ruta in rutas)
			BorrarNodo(libreria, (_RUTA**)((byte*)libreria + 552), (_RUTA*)ruta);
		// The active pointers are cleared, because the rows they came from may have just been
		// deleted.
		tabla.rutaActiva = null;
		tabla.tpActivo = null;
		tabla.wpActivo = null;
		*tabla.modificado = true;
		// The grid is rebuilt and the map redrawn so that neither still shows a freed node.
		LlenarTabla(dlg, true, *(int*)((byte*)dlg + 28064));
		GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976)).DibujarGMapRutas(false);
	}

	internal static unsafe _RUTA* RutaDeTrackPoint(CLibreriaMimefen* libreria, _TRACKPOINT* punto)
	{
		// Walks the trail list through the next-pointer at +13472 and returns the first trail
		// whose IndiceTrackPoint for the point is non-negative, or null if there is none.
		for (_RUTA* ruta = (_RUTA*)*(int*)((byte*)libreria + 552); ruta != null; ruta = (_RUTA*)*(int*)((byte*)ruta + 13472))
			if (IndiceTrackPoint(libreria, ruta, punto) >= 0)
				return ruta;
		return null;
	}

	// VWI_MOSTRAR: la ruta activa del diálogo es la de la fila activa; el mapa se centra en lo que es la fila y la línea de estado lo dice
	internal static unsafe void MostrarFila(CMimefenDlg* dlg, TableMimefen tabla, GMapMimefen mapa)
	{
		// The dialog's active trail at +28064 is updated before RehacerPerfil and MostrarVisor
		// read it.
		_RUTA* ruta = tabla.rutaActiva;
		*(int*)((byte*)dlg + 28064) = (int)ruta;
		RehacerPerfil(dlg, false);
		MostrarVisor(dlg);
		if (ruta == null)
			return;
		string texto = "Trail " + *(int*)ruta + " " + LeerTexto(ruta, 4);
		if (tabla.tpActivo != null)
		{
			texto += ", track point " + *(int*)((byte*)tabla.tpActivo + 180);
			// PointLatLng takes latitude first, so a track point keeps latitude at +40 and
			// longitude at +32; a waypoint keeps them at +6192 and +6184.
			mapa.gMapControl1.Position = new PointLatLng(*(double*)((byte*)tabla.tpActivo + 40), *(double*)((byte*)tabla.tpActivo + 32));
		}
		else if (tabla.wpActivo != null)
		{
			texto += ", waypoint " + *(int*)tabla.wpActivo + " " + LeerTexto(tabla.wpActivo, 4);
			mapa.gMapControl1.Position = new PointLatLng(*(double*)((byte*)tabla.wpActivo + 6192), *(double*)((byte*)tabla.wpActivo + 6184));
		}
		else if (ruta->TrackPoints != null)
		{
			// Passing ruta->Siguiente as the end limits the box to this trail. Lat is the top
			// edge, so for points from 40 to 42 north and 4 to 2 west the centre is 41, -3.
			RectLatLng area = RectanguloRutas(ruta, ruta->Siguiente);
			mapa.gMapControl1.Position = new PointLatLng(area.Lat - area.HeightLat / 2, area.Lng + area.WidthLng / 2);
		}
		Estado(dlg, texto);
	}

	// El rectángulo (latitud y longitud) de los track points de las rutas desde primera hasta fin, sin ella
	internal static unsafe RectLatLng RectanguloRutas(_RUTA* primera, _RUTA* fin)
	{
		// The extremes start inverted so the first point replaces them; a range with no points
		// yields a width of -360 and a height of -180.
		double minLat = 90.0, maxLat = -90.0, minLng = 180.0, maxLng = -180.0;
		for (_RUTA* ruta = primera; ruta != fin; ruta = (_RUTA*)*(int*)((byte*)ruta + 13472))
			for (byte* tp = (byte*)*(int*)((byte*)ruta + 13464); tp != null; tp = (byte*)*(int*)(tp + 216))
			{
				minLat = Math.Min(minLat, *(double*)(tp + 40));
				maxLat = Math.Max(maxLat, *(double*)(tp + 40));
				minLng = Math.Min(minLng, *(double*)(tp + 32));
				maxLng = Math.Max(maxLng, *(double*)(tp + 32));
			}
		// RectLatLng takes the top latitude, the left longitude, then the width and the height.
		return new RectLatLng(maxLat, minLng, maxLng - minLng, maxLat - minLat);
	}

	// VWI_CHOOSECOLUMNS: el usuario elige qué columnas de la banda activa se ven
	internal static void ElegirColumnas(TableMimefen tabla)
	{
		// Uses the active row's band, or the trails band when no row is active.
		UltraGridBand banda = tabla.ultraGrid1.ActiveRow != null ? tabla.ultraGrid1.ActiveRow.Band : tabla.ultraGrid1.DisplayLayout.Bands["Rutas"];
		Form ventana = new Form();
		CheckedListBox lista = new CheckedListBox();
		Button aceptar = new Button();
		lista.Dock = DockStyle.Fill;
		lista.CheckOnClick = true;
		foreach (UltraGridColumn columna in banda.Columns)
			lista.Items.Add(columna.Key, !columna.Hidden);
		aceptar.Dock = DockStyle.Bottom;
		aceptar.Text = "OK";
		aceptar.DialogResult = DialogResult.OK;
		ventana.Text = "Columns";
		ventana.ClientSize = new Size(220, 320);
		ventana.Controls.Add(lista);
		ventana.Controls.Add(aceptar);
		ventana.AcceptButton = aceptar;
		if (ventana.ShowDialog() == DialogResult.OK)
		{
			for (int i = 0; i < lista.Items.Count; i++)
				banda.Columns[(string)lista.Items[i]].Hidden = !lista.GetItemChecked(i);
		}
		// A form shown with ShowDialog is not disposed on closing, so it is disposed here.
		ventana.Dispose();
	}

	// Selecciona en la tabla todas las filas de las rutas (banda "Rutas") o de los track points ("tps") o
	// waypoints ("wps") de la ruta activa, con sus marcas de selección en la librería y el mapa
	internal static unsafe void SeleccionarTodas(CMimefenDlg* dlg, string banda)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		CLibreriaMimefen* libreria = (CLibreriaMimefen*)((byte*)dlg + 26744);
		_RUTA* activa = (_RUTA*)*(int*)((byte*)dlg + 28064);
		RowsCollection filas = tabla.ultraGrid1.Rows;
		// The track point and waypoint bands need an active trail: its TrackPoints or Waypoints
		// row is expanded, and the rows beneath it are selected.
		if (banda != "Rutas")
		{
			if (activa == null)
			{
				Estado(dlg, "No active trail");
				return;
			}
			UltraGridRow fila = filas.GetRowWithListIndex(IndiceRuta(libreria, activa));
			fila = fila.ChildBands[banda == "tps" ? "TrackPoints" : "Waypoints"].Rows[0];
			fila.Expanded = true;
			filas = fila.ChildBands[banda].Rows;
		}
		// While ActualizarGMapMimefen is false, the row selections do not update the map; the map
		// is redrawn once at the end.
		tabla.ActualizarGMapMimefen = false;
		tabla.ultraGrid1.Selected.Rows.Clear();
		foreach (UltraGridRow fila in filas)
			fila.Selected = true;
		tabla.ActualizarGMapMimefen = true;
		// The library's flags mirror the grid. For trails, every trail is flagged and all points
		// are cleared. For tps or wps, only the active trail and its points of that kind are
		// flagged.
		for (_RUTA* ruta = libreria->Primera; ruta != null; ruta = ruta->Siguiente)
		{
			ruta->RUTA_Seleccionada = banda == "Rutas" || ruta == activa ? 1 : 0;
			for (_TRACKPOINT* tp = ruta->TrackPoints; tp != null; tp = tp->Siguiente)
				tp->TP_Seleccionado = banda == "tps" && ruta == activa ? 1 : 0;
			for (_WAYPOINT* wp = ruta->WayPoints; wp != null; wp = wp->Siguiente)
				wp->WP_Seleccionado = banda == "wps" && ruta == activa ? 1 : 0;
		}
		GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976)).DibujarGMapRutas(false);
	}

	internal static unsafe void SeleccionarRutas(CMimefenDlg* dlg) => SeleccionarTodas(dlg, "Rutas");

	internal static unsafe void SeleccionarTrackPoints(CMimefenDlg* dlg) => SeleccionarTodas(dlg, "tps");

	internal static unsafe void SeleccionarWayPoints(CMimefenDlg* dlg) => SeleccionarTodas(dlg, "wps");

	// Cambia un dato en todas las filas seleccionadas: el usuario elige una columna (no de solo lectura) y un valor
	internal static unsafe void CambiarDatos(CMimefenDlg* dlg)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		if (tabla.ultraGrid1.Selected.Rows.Count == 0)
		{
			Estado(dlg, "No rows selected");
			return;
		}
		UltraGridBand banda = tabla.ultraGrid1.Selected.Rows[0].Band;
		Form ventana = new Form();
		ComboBox columnas = new ComboBox();
		ComboBox valor = new ComboBox();
		Button aceptar = new Button();
		columnas.DropDownStyle = ComboBoxStyle.DropDownList;
		// Only columns the user can set are offered: read-only columns, image columns and
		// child-band columns are left out.
		foreach (UltraGridColumn columna in banda.Columns)
			if (!columna.IsReadOnly && columna.Style != Infragistics.Win.UltraWinGrid.ColumnStyle.Image && Array.IndexOf(new[] { "TrackPoints", "Waypoints", "tps", "wps" }, columna.Key) < 0)
				columnas.Items.Add(columna.Key);
		// Choosing a column refills the value list from that column's ValueList; a column without
		// one leaves the list empty, so the value is typed in.
		columnas.SelectedIndexChanged += (s, e) =>
		{
			valor.Items.Clear();
			Infragistics.Win.ValueList lista = banda.Columns[(string)columnas.SelectedItem].ValueList;
			if (lista != null)
				foreach (Infragistics.Win.ValueListItem item in lista.ValueListItems)
					valor.Items.Add(item.DisplayText);
		};
		columnas.SetBounds(10, 10, 200, 21);
		valor.SetBounds(10, 40, 200, 21);
		aceptar.SetBounds(10, 70, 200, 25);
		aceptar.Text = "OK";
		aceptar.DialogResult = DialogResult.OK;
		ventana.Text = "Change data";
		ventana.ClientSize = new Size(220, 105);
		ventana.Controls.AddRange(new Control[] { columnas, valor, aceptar });
		ventana.AcceptButton = aceptar;
		if (ventana.ShowDialog() == DialogResult.OK && columnas.SelectedItem != null)
			CambiarDato(tabla, (string)columnas.SelectedItem, valor.Text);
		ventana.Dispose();
	}

	// Escribe el valor en la columna de cada fila seleccionada, por el mismo camino que la edición de una celda;
	// un valor que la columna no toma (fuera de su lista o no de su tipo) se rechaza y ninguna fila cambia
	internal static void CambiarDato(TableMimefen tabla, string columna, string texto)
	{
		// The column is taken from the first selected row, and its ValueList and DataType decide
		// how the text is converted.
		UltraGridColumn columnaGrid = tabla.ultraGrid1.Selected.Rows[0].Cells[columna].Column;
		object valor = null;
		Infragistics.Win.ValueList lista = columnaGrid.ValueList;
		if (lista != null)
		{
			// Matches on display text and keeps the last match; no match leaves valor null, and
			// the change is rejected.
			foreach (Infragistics.Win.ValueListItem item in lista.ValueListItems)
				if (item.DisplayText == texto)
					valor = item.DataValue;
		}
		else
		{
			try
			{
				// An empty text on a DateTime column becomes DBNull and clears the date; any other
				// text goes through the type's converter in the current culture, and a failure
				// leaves valor null.
				valor = texto.Length == 0 && columnaGrid.DataType == typeof(DateTime) ? DBNull.Value
					: System.ComponentModel.TypeDescriptor.GetConverter(columnaGrid.DataType).ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, texto);
			}
			catch (Exception)
			{
			}
		}
		if (valor == null)
		{
			MostrarMensaje("\"" + texto + "\" is not a value of " + columna + ".", "Change data");
			return;
		}
		foreach (UltraGridRow fila in tabla.ultraGrid1.Selected.Rows)
		{
			UltraGridCell celda = fila.Cells[columna];
			if (!celda.Column.IsReadOnly)
				celda.Value = valor;
		}
		tabla.ultraGrid1.Rows.Refresh(RefreshRow.ReloadData);
	}

	// +22200: la cota de los perfiles y búsquedas sale de la Z UTM (true) o de la elevación GPS (false)
	internal static unsafe void ElegirCota(CMimefenDlg* dlg, [MarshalAs(UnmanagedType.U1)] bool XYZ)
	{
		ActualizarEstado(dlg, true);
		*((sbyte*)dlg + 22200) = XYZ ? (sbyte)1 : (sbyte)0;
		RehacerPerfil(dlg, true);
	}

	// Rellena la tabla con las rutas de la librería: una fila "Rutas" por ruta, bajo ella una fila
	// "TrackPoints" con una "tps" por track point y una "Waypoints" con una "wps" por waypoint.
	// activar: la fila de la ruta dada queda activa. El perfil y el visor siguen a la librería.
	internal static unsafe void LlenarTabla(CMimefenDlg* dlg, [MarshalAs(UnmanagedType.U1)] bool activar, int ruta)
	{
		TableMimefen tabla = GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
		CLibreriaMimefen* libreria = (CLibreriaMimefen*)((byte*)dlg + 26744);
		tabla.inicializando = true;
		UltraDataRowsCollection filas = tabla.ultraDataSource1.Rows;
		// The rows are emptied and one row is added per trail. Only row counts are set here; no
		// cell value is written.
		filas.SetCount(0);
		_RUTA* actual = (_RUTA*)*(int*)((byte*)libreria + 552);
		while (actual != null)
		{
			int numeroTP = 0;
			// Track points are counted through the next-pointer at +216 and waypoints through
			// +6880: a trail with 3 track points and 2 waypoints gets 3 tps rows and 2 wps rows
			// under one TrackPoints row and one Waypoints row.
			for (_TRACKPOINT* tp = (_TRACKPOINT*)*(int*)((byte*)actual + 13464); tp != null; tp = (_TRACKPOINT*)*(int*)((byte*)tp + 216))
				numeroTP++;
			int numeroWP = 0;
			for (_WAYPOINT* wp = (_WAYPOINT*)*(int*)((byte*)actual + 13468); wp != null; wp = (_WAYPOINT*)*(int*)((byte*)wp + 6880))
				numeroWP++;
			UltraDataRow fila = filas.Add();
			fila.GetChildRows("TrackPoints").SetCount(1);
			fila.GetChildRows("TrackPoints")[0].GetChildRows("tps").SetCount(numeroTP);
			fila.GetChildRows("Waypoints").SetCount(1);
			fila.GetChildRows("Waypoints")[0].GetChildRows("wps").SetCount(numeroWP);
			actual = (_RUTA*)*(int*)((byte*)actual + 13472);
		}
		tabla.ultraGrid1.Rows.Refresh(RefreshRow.ReloadData);
		tabla.inicializando = false;
		// If the dialog's active trail is no longer in the library, its slot is cleared before
		// RehacerPerfil and MostrarVisor read it.
		if (IndiceRuta(libreria, (_RUTA*)*(int*)((byte*)dlg + 28064)) < 0)
			*(int*)((byte*)dlg + 28064) = 0;
		RehacerPerfil(dlg, true);
		MostrarVisor(dlg);
		// A row is activated only when asked and only when the trail has a row in the grid.
		if (activar && ruta != 0)
		{
			UltraGridRow fila = tabla.ultraGrid1.Rows.GetRowWithListIndex(IndiceRuta(libreria, (_RUTA*)ruta));
			if (fila != null)
				fila.Activated = true;
		}
	}
}
