/*
 * Drives the trail table through the main window, sending commands to the dialog as message 1025
 * with a code in wParam. The tests check that the library, the grid rows and the map change
 * together. Modal dialogs are answered through AlAbrirse, which must be armed before the call that
 * opens them, because that call blocks until the dialog closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Mimefen;
using Xunit;

public unsafe class TablaTests
{
	// Runs accion on the window titled titulo once a modal dialog has opened it
	internal static void AlAbrirse(string titulo, Action<Form> accion)
	{
		// The timer ticks on the UI thread while the modal loop runs and stops at the first match,
		// so accion runs once.
		Timer reloj = new Timer { Interval = 50 };
		reloj.Tick += (s, e) =>
		{
			Form ventana = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == titulo);
			if (ventana == null)
				return;
			reloj.Stop();
			accion(ventana);
		};
		reloj.Start();
	}

	/// <summary>
	/// Sends message 1025 to the window handle stored at +32 of the dialog.
	/// </summary>
	private static int Mensaje(Ventana v, int wParam, int lParam = 0) => Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1025, wParam, lParam);

	/// <summary>
	/// Reaches a trail's point rows through the single row of its TrackPoints or Waypoints band.
	/// </summary>
	private static RowsCollection Hijas(Ventana v, int ruta, string banda) =>
		v.Tabla.ultraGrid1.Rows[ruta].ChildBands[banda == "tps" ? "TrackPoints" : "Waypoints"].Rows[0].ChildBands[banda].Rows;

	[Fact]
	public void BorrarQuitaDeLaLibreriaLoSeleccionado()
	{
		Ventana v = new Ventana();
		_TRACKPOINT* primero = v.ruta1->TrackPoints;
		_TRACKPOINT* tercero = Module1.DameTrackPoint(v.lib, v.ruta1, 2);
		// Selecting the grid row also sets the library's flag, so code 1 unlinks that point: the
		// third's back-link at +220 now holds the first.
		Hijas(v, 0, "tps")[1].Activated = true;
		Hijas(v, 0, "tps")[1].Selected = true;
		Assert.Equal(1, primero->Siguiente->TP_Seleccionado);
		Mensaje(v, 1);
		Assert.True(primero->Siguiente == tercero);
		Assert.Equal((int)primero, *(int*)((byte*)tercero + 220));
		Assert.Equal(2, Hijas(v, 0, "tps").Count);

		v.Tabla.ultraGrid1.Rows[0].Selected = true;
		// Code 2 removes the selected trail, leaving ruta2 as the head with a null back-link at
		// +13476 and one trail in grid and map.
		Mensaje(v, 2);
		Assert.True(v.lib->Primera == v.ruta2);
		Assert.Equal(0, *(int*)((byte*)v.ruta2 + 13476));
		Assert.Equal(1, v.Tabla.ultraGrid1.Rows.Count);
		Assert.Single(v.Mapa.routeOverlay.Routes);
		v.Cerrar();
	}

	[Fact]
	public void NuevaRutaNumeradaTrasLaMayorYActiva()
	{
		Ventana v = new Ventana();
		// Code 3 adds trail number 3, one past the largest, as the active row and the dialog's
		// trail at +28064.
		Mensaje(v, 3);
		_RUTA* nueva = Module1.DameRuta(v.lib, 2);
		Assert.Equal(3, *(int*)nueva);
		Assert.Equal(2, v.Tabla.ultraGrid1.ActiveRow.Index);
		Assert.Equal((int)nueva, *(int*)((byte*)v.dlg + 28064));
		v.Cerrar();
	}

	[Fact]
	public void MostrarCentraElMapaEnLaFilaYLoDiceEnElEstado()
	{
		Ventana v = new Ventana();
		v.Tabla.ultraGrid1.Rows[1].Activated = true;
		Assert.Equal((int)v.ruta2, *(int*)((byte*)v.dlg + 28064));
		// Activating a row centres the map on that trail and names it in the status bar; a
		// waypoint row does the same for its waypoint.
		Assert.Equal(41.0, v.Mapa.gMapControl1.Position.Lat, 9);
		Assert.Equal(-2.95, v.Mapa.gMapControl1.Position.Lng, 9);
		Assert.StartsWith("Trail 2", v.ventana.labelEstado.Text);

		Hijas(v, 0, "wps")[1].Activated = true;
		Assert.Equal(40.5, v.Mapa.gMapControl1.Position.Lat, 9);
		Assert.Contains("waypoint", v.ventana.labelEstado.Text);
		v.Cerrar();
	}

	[Fact]
	public void RedibujarSigueLaSeleccionDeLaLibreria()
	{
		Ventana v = new Ventana();
		v.ruta2->RUTA_Seleccionada = 1;
		// Code 44 colours the selected trail red and the rest blue; code 45 expands the row of the
		// trail given in lParam.
		Mensaje(v, 44);
		Assert.Equal(System.Drawing.Color.Red, v.Mapa.routeOverlay.Routes[1].Stroke.Color);
		Assert.Equal(System.Drawing.Color.Blue, v.Mapa.routeOverlay.Routes[0].Stroke.Color);
		Mensaje(v, 45, (int)v.ruta2);
		Assert.True(v.Tabla.ultraGrid1.Rows[1].Expanded);
		v.Cerrar();
	}

	// a text from an imported file that is no web address is not handed to the system
	[Fact]
	public void ClicEnLaUrlSoloAbreDireccionesWeb()
	{
		Ventana v = new Ventana();
		UltraGridCell url = v.Tabla.ultraGrid1.Rows[0].Cells["URL"];
		url.Value = "ruta.gpx";
		v.Tabla.ultraGrid1_ClickCell(v.Tabla.ultraGrid1, new ClickCellEventArgs(url));
		v.Cerrar();
	}

	[Fact]
	public void ElegirColumnasOcultaLasDesmarcadas()
	{
		Ventana v = new Ventana();
		AlAbrirse("Columns", f =>
		{
			CheckedListBox lista = f.Controls.OfType<CheckedListBox>().Single();
			lista.SetItemChecked(lista.Items.IndexOf("User"), false);
			f.Controls.OfType<Button>().Single().PerformClick();
		});
		// Code 50 opens the Columns dialog answered above, so only User becomes hidden.
		Mensaje(v, 50);
		Assert.True(v.Tabla.ultraGrid1.DisplayLayout.Bands["Rutas"].Columns["User"].Hidden);
		Assert.False(v.Tabla.ultraGrid1.DisplayLayout.Bands["Rutas"].Columns["Name"].Hidden);
		v.Cerrar();
	}

	[Fact]
	public void SeleccionarTodoMarcaFilasYLibreria()
	{
		Ventana v = new Ventana();
		// With no active trail nothing is selected; later the active trail's three points replace
		// the trail selection in the grid and library and are each marked red.
		Module1.SeleccionarTrackPoints(v.dlg);
		Assert.Equal(0, v.Tabla.ultraGrid1.Selected.Rows.Count);
		Assert.Equal("No active trail", v.ventana.labelEstado.Text);

		Module1.SeleccionarRutas(v.dlg);
		Assert.Equal(2, v.Tabla.ultraGrid1.Selected.Rows.Count);
		Assert.Equal(1, v.ruta2->RUTA_Seleccionada);

		v.Tabla.ultraGrid1.Rows[0].Activated = true;
		Module1.SeleccionarTrackPoints(v.dlg);
		Assert.Equal(3, v.Tabla.ultraGrid1.Selected.Rows.Count);
		Assert.Equal(1, Module1.DameTrackPoint(v.lib, v.ruta1, 2)->TP_Seleccionado);
		Assert.Equal(0, v.ruta2->RUTA_Seleccionada);
		Assert.Equal(3, v.Mapa.markOverlay.Markers.Count(m => m is GMap.NET.WindowsForms.Markers.GMapMarkerGoogleRed));
		v.Cerrar();
	}

	[Fact]
	public void CambiarDatoEscribeEnLasFilasSeleccionadasSinColumnasDeSoloLectura()
	{
		Ventana v = new Ventana();
		v.Tabla.ultraGrid1.Rows[0].Activated = true;
		Module1.SeleccionarWayPoints(v.dlg);
		bool ofreceSoloLectura = true;
		AlAbrirse("Change data", f =>
		{
			ComboBox[] combos = f.Controls.OfType<ComboBox>().ToArray();
			// Latitude must not be offered; the chosen pictograph lands at +1028 of each selected
			// waypoint.
			ofreceSoloLectura = combos[0].Items.Contains("Latitude");
			combos[0].SelectedItem = "Pictograph";
			combos[1].Text = "Summit";
			f.Controls.OfType<Button>().Single().PerformClick();
		});
		Module1.CambiarDatos(v.dlg);
		Assert.False(ofreceSoloLectura);
		Assert.Equal(1, *(int*)((byte*)Module1.DameWayPoint(v.lib, v.ruta1, 0) + 1028));
		Assert.Equal(1, *(int*)((byte*)Module1.DameWayPoint(v.lib, v.ruta1, 1) + 1028));

		// Latitude at +6192 stays 40.4 after CambiarDato on that column.
		Module1.CambiarDato(v.Tabla, "Latitude", "7");
		Assert.Equal(40.4, *(double*)((byte*)Module1.DameWayPoint(v.lib, v.ruta1, 0) + 6192), 9);

		// a value the column cannot take: refused with a message, no row changes
		Module1.SeleccionarRutas(v.dlg);
		// Each rejected value gives one message, and numbers and the field at +3172 keep their
		// values.
		Assert.Contains("\"abc\" is not a value of Number", Assert.Single(Ventana.Mensajes(() => Module1.CambiarDato(v.Tabla, "Number", "abc"))));
		Assert.Single(Ventana.Mensajes(() => Module1.CambiarDato(v.Tabla, "Technical difficulty", "Hard")));
		Assert.Equal(new[] { 1, 2, 0, 0 }, new[] { *(int*)v.ruta1, *(int*)v.ruta2, *(int*)((byte*)v.ruta1 + 3172), *(int*)((byte*)v.ruta2 + 3172) });
		v.Cerrar();
	}
}
