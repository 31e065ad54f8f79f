/*
 * Drives the program's window through its table, map, menus and division bar. Each test builds a
 * fresh Ventana with its two-trail library and disposes or closes it at the end. Results are read
 * back both from the WinForms controls and from the library's native memory at fixed offsets. Map
 * events go through Module1.MensajeMapa and menu refreshes through OnInitMenuPopup, called by
 * hand.
 */
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Mimefen;
using Xunit;

public unsafe class VentanaTests
{
	/// <summary>
	/// Walks the grid's nesting: the trail row, its first "TrackPoints" child row, then that row's
	/// "tps" band, indexed by track point.
	/// </summary>
	private static UltraGridRow FilaTps(Ventana v, int ruta, int tp) =>
		v.Tabla.ultraGrid1.Rows[ruta].ChildBands["TrackPoints"].Rows[0].ChildBands["tps"].Rows[tp];

	[Fact]
	public void ElInicioLlenaLaTablaYElMapaDesdeLaLibreria()
	{
		Ventana v = new Ventana();
		RowsCollection rutas = v.Tabla.ultraGrid1.Rows;
		Assert.Equal(2, rutas.Count);
		Assert.Equal(3, rutas[0].ChildBands["TrackPoints"].Rows[0].ChildBands["tps"].Rows.Count);
		Assert.Equal(2, rutas[0].ChildBands["Waypoints"].Rows[0].ChildBands["wps"].Rows.Count);
		Assert.Equal("Uno", rutas[0].Cells["Name"].Value);
		// Trail 1 moves from -3700 to -3600 in x, then from 40400 to 40500 in y, so its distance
		// is 100 + 100 = 200.
		Assert.Equal(200.0, (double)rutas[0].Cells["Distance"].Value, 6);
		Assert.Equal(650.0, (double)rutas[0].Cells["Elevation max."].Value);
		// The second track point's x of -3600, divided by 1000, gives -3.6.
		Assert.Equal(-3.6, (double)FilaTps(v, 0, 1).Cells["Longitude"].Value, 9);
		Assert.Equal(2, v.Mapa.routeOverlay.Routes.Count);
		Assert.Equal(3, v.Mapa.routeOverlay.Routes[0].Points.Count);
		// There are two markers for trail 1's two waypoints, because trail 2 has none.
		Assert.Equal(2, v.Mapa.markOverlay.Markers.Count);
		v.Cerrar();
	}

	[Fact]
	public void LaEdicionDeUnaCeldaLlegaALaLibreria()
	{
		Ventana v = new Ventana();
		FilaTps(v, 0, 0).Cells["Elevation GPS"].Value = 612.5;
		// The edit is checked in the first track point's native memory, read as a double at offset
		// 48, not only in the grid.
		Assert.Equal(612.5, *(double*)((byte*)v.ruta1->TrackPoints + 48));
		Assert.True(*((bool*)((byte*)v.dlg + 28640)));
		v.Cerrar();
	}

	[Fact]
	public void VaciarUnaCeldaNumericaDejaSuValorYVaciarUnaFechaLaBorra()
	{
		Ventana v = new Ventana();
		UltraGridRow ruta = v.Tabla.ultraGrid1.Rows[0];
		// Clearing Number and Elevation GPS must leave the fixture's values of 1 and 600 in the
		// library unchanged.
		ruta.Cells["Number"].Value = System.DBNull.Value;
		FilaTps(v, 0, 0).Cells["Elevation GPS"].Value = System.DBNull.Value;
		Assert.Equal(1, *(int*)v.ruta1);
		Assert.Equal(600.0, *(double*)((byte*)v.ruta1->TrackPoints + 48));
		// A date is set first, so clearing it has a value to remove, and the text at offset 3052
		// must then read empty.
		ruta.Cells["Date recorded"].Value = new System.DateTime(2024, 5, 1);
		ruta.Cells["Date recorded"].Value = System.DBNull.Value;
		Assert.Equal("", Module1.LeerTexto(v.ruta1, 3052));
		v.Cerrar();
	}

	[Fact]
	public void MarcaDelMapaActivaSuFilaEnLaTabla()
	{
		Ventana v = new Ventana();
		*(int*)((byte*)v.dlg + 28064) = (int)v.ruta1;
		_TRACKPOINT* tp = Module1.DameTrackPoint(v.lib, v.ruta1, 2);
		Module1.MensajeMapa(v.dlg, 1u, (int)tp);
		Assert.True(FilaTps(v, 0, 2).Activated && FilaTps(v, 0, 2).Selected);
		Assert.True(v.Tabla.tpActivo == tp);
		Assert.Contains("track point", v.ventana.labelEstado.Text);

		_WAYPOINT* wp = Module1.DameWayPoint(v.lib, v.ruta1, 1);
		Module1.MensajeMapa(v.dlg, 0u, (int)wp);
		Assert.True(v.Tabla.wpActivo == wp && v.Tabla.ultraGrid1.Selected.Rows.Count == 1);

		// With modoEdicion set to 1, a track point message must leave the active waypoint
		// unchanged.
		v.Mapa.modoEdicion = 1;
		Module1.MensajeMapa(v.dlg, 1u, (int)tp);
		Assert.True(v.Tabla.wpActivo == wp);
		v.Cerrar();
	}

	[Fact]
	public void ElMenuSigueLasOpcionesDelDialogo()
	{
		Ventana v = new Ventana();
		ToolStripMenuItem ver = (ToolStripMenuItem)v.ventana.menuStrip1.Items[4];
		ver.DropDownItems[0].PerformClick();
		// Clicking the first View item must clear the byte at offset 7716 and empty the route
		// overlay.
		Assert.Equal(0, *((byte*)v.dlg + 7716));
		Assert.Empty(v.Mapa.routeOverlay.Routes);
		// OnInitMenuPopup refreshes the check and enabled states that the following asserts read.
		Module1.OnInitMenuPopup(v.dlg, v.ventana.popups[4], 4, 0);
		Assert.False(((ToolStripMenuItem)ver.DropDownItems[0]).Checked);
		Assert.False(ver.DropDownItems[1].Enabled);

		ToolStripMenuItem cota = (ToolStripMenuItem)v.ventana.menuStrip1.Items[3];
		cota.DropDownItems[1].PerformClick();
		Module1.OnInitMenuPopup(v.dlg, v.ventana.popups[3], 3, 0);
		Assert.Equal(0, *((byte*)v.dlg + 22200));
		Assert.True(((ToolStripMenuItem)cota.DropDownItems[1]).Checked && !((ToolStripMenuItem)cota.DropDownItems[0]).Checked);

		// View > Map: the providers by name, the current one checked
		ToolStripMenuItem mapas = (ToolStripMenuItem)ver.DropDownItems[ver.DropDownItems.Count - 1];
		Assert.Equal(17, mapas.DropDownItems.Count);
		mapas.DropDownItems[7].PerformClick();
		Assert.Same(v.Mapa.DameProveedor(7), v.Mapa.gMapControl1.MapProvider);
		ver.ShowDropDown();
		mapas.ShowDropDown();
		Assert.True(((ToolStripMenuItem)mapas.DropDownItems[7]).Checked && !((ToolStripMenuItem)mapas.DropDownItems[10]).Checked);
		v.Cerrar();
	}

	[Fact]
	public void LaBarraDeDivisionReparteElAlto()
	{
		Ventana v = new Ventana();
		DivisionBar division = (DivisionBar)Module1.GetControl((CWinFormsControlSite*)*(int*)((byte*)v.dlg + 640));
		int alto = v.Tabla.Height;
		division.ultraTrackBar1.Value = 100;
		// After the track bar moves, message 1124 is sent to the handle at dialog offset 32. The
		// table must then shrink, and the map must start at its bottom edge.
		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1124, 0, 0);
		Assert.True(v.Tabla.Height < alto);
		Assert.Equal(v.Tabla.Bottom, v.Mapa.Top);
		// Closing the window, rather than calling Cerrar, must leave the byte at offset 28641 set
		// to 1.
		v.ventana.Close();
		Assert.Equal(1, *((byte*)v.dlg + 28641));
	}
}
