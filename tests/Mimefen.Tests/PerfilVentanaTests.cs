/*
 * Drives the profile window through the main window: activating a trail row and pressing the
 * profile button builds a VentanaPerfil from that trail. The tests read its node list, waypoints
 * and scale back. They also check that the dialog's open flag, the toolbar button and the menu
 * check follow the window. A change of elevation source or of active row rebuilds the profile, and
 * closing by either path clears it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Mimefen;
using Xunit;

// The longitudinal profile (AbrirCerrarPerfil) of the fixture's trail 1: track points at pk 0, 100, 200 with
// elevations 600/650/620, waypoints on the first and the last.
public unsafe class PerfilVentanaTests
{
	/// <summary>
	/// Activating the row makes that trail the active one, so the click opens its profile;
	/// DamePerfil returns the window the dialog holds.
	/// </summary>
	private static VentanaPerfil Abrir(Ventana v, int fila)
	{
		v.Tabla.ultraGrid1.Rows[fila].Activated = true;
		v.Barra.buttonProfile.PerformClick();
		return Module1.DamePerfil(v.dlg);
	}

	// x, y, z, pk of each node, following +36
	private static List<double[]> Nodos(VentanaPerfil perfil)
	{
		List<double[]> nodos = new List<double[]>();
		for (byte* p = (byte*)perfil.perfil; p != null; p = (byte*)*(int*)(p + 36))
			nodos.Add(new[] { *(double*)p, *(double*)(p + 8), *(double*)(p + 16), *(double*)(p + 24) });
		return nodos;
	}

	[Fact]
	public void ElBotonAbreElPerfilDeLaRutaActivaYLoCierra()
	{
		Ventana v = new Ventana();
		VentanaPerfil perfil = Abrir(v, 0);
		Assert.True(perfil != null && perfil.Visible && perfil.ruta == v.ruta1);
		// The dialog byte at +28625 is 1 while the profile is open; it and the int at +28628 go
		// back to 0 once it closes.
		Assert.Equal(1, *((byte*)v.dlg + 28625));
		Assert.True(v.Barra.buttonProfile.Checked);
		List<double[]> nodos = Nodos(perfil);
		Assert.Equal(new[] { -3700.0, 40400, 600, 0 }, nodos[0]);
		Assert.Equal(new[] { -3600.0, 40400, 650, 100 }, nodos[1]);
		Assert.Equal(new[] { -3600.0, 40500, 620, 200 }, nodos[2]);
		Assert.Equal(3, nodos.Count);
		Assert.Equal(0, *(int*)((byte*)perfil.perfil + 32));
		// The head's back-link is null and the second node's points at the head.
		Assert.Equal((int)perfil.perfil, *(int*)((byte*)*(int*)((byte*)perfil.perfil + 36) + 32));
		Assert.Equal(new[] { 0.0, 600, 200, 620 }, new[] { perfil.waypoints[0].pk, perfil.waypoints[0].cota, perfil.waypoints[1].pk, perfil.waypoints[1].cota });
		// With elevations 600 to 650 and pk up to 200, pk 0 maps to the plotting area's left edge
		// and elevation 650 to its top.
		Assert.Equal(new[] { 600.0, 650, 200 }, new[] { perfil.cotaMin, perfil.cotaMax, perfil.pkMax });
		Assert.Equal(perfil.Area.Left, perfil.X(0.0));
		Assert.Equal(perfil.Area.Top, perfil.Y(650.0));

		// A second call toggles the window closed, and the menu item rebuilt on the next popup
		// loses its check.
		Module1.AbrirCerrarPerfil(v.dlg);
		Assert.True(perfil.IsDisposed && perfil.perfil == null);
		Assert.Equal(new[] { 0, 0 }, new[] { (int)*((byte*)v.dlg + 28625), *(int*)((byte*)v.dlg + 28628) });
		Assert.False(v.Barra.buttonProfile.Checked);
		Module1.OnInitMenuPopup(v.dlg, v.ventana.popups[5], 5, 0);
		Assert.False(((ToolStripMenuItem)((ToolStripMenuItem)v.ventana.menuStrip1.Items[5]).DropDownItems[0]).Checked);

		perfil = Abrir(v, 0);
		Module1.OnInitMenuPopup(v.dlg, v.ventana.popups[5], 5, 0);
		Assert.True(((ToolStripMenuItem)((ToolStripMenuItem)v.ventana.menuStrip1.Items[5]).DropDownItems[0]).Checked);
		// Closing the form directly must leave the same state as the toggle.
		perfil.Close();
		Assert.True(perfil.perfil == null && !v.Barra.buttonProfile.Checked && Module1.DamePerfil(v.dlg) == null);
		v.Cerrar();
	}

	[Fact]
	public void LaCotaSaleDeLaFuenteElegidaYLaSigue()
	{
		Ventana v = new Ventana();
		int i = 0;
		for (_TRACKPOINT* tp = v.ruta1->TrackPoints; tp != null; tp = tp->Siguiente)
			*(double*)((byte*)tp + 24) = 10 * ++i;
		VentanaPerfil perfil = Abrir(v, 0);
		Assert.Equal(new[] { 10.0, 20, 30 }, Nodos(perfil).ConvertAll(n => n[2]));
		Assert.Equal(new[] { 10.0, 30 }, new[] { perfil.waypoints[0].cota, perfil.waypoints[1].cota });
		Assert.Contains("UTM Z", perfil.Text);

		((ToolStripMenuItem)v.ventana.menuStrip1.Items[3]).DropDownItems[1].PerformClick();
		Assert.Equal(new[] { 600.0, 650, 620 }, Nodos(perfil).ConvertAll(n => n[2]));
		Assert.Equal(new[] { 600.0, 620 }, new[] { perfil.waypoints[0].cota, perfil.waypoints[1].cota });
		Assert.Contains("GPS", perfil.Text);
		// an elevation edited in the table
		v.Tabla.ultraGrid1.Rows[0].ChildBands["TrackPoints"].Rows[0].ChildBands["tps"].Rows[1].Cells["Elevation GPS"].Value = 700.0;
		Assert.Equal(700.0, Nodos(perfil)[1][2]);
		perfil.Close();
		v.Cerrar();
	}

	[Fact]
	public void UnClicEnElPerfilSeleccionaSuTrackPointYLoMarcaEnElMapa()
	{
		Ventana v = new Ventana();
		VentanaPerfil perfil = Abrir(v, 0);
		// A click at pk 140 resolves to the track point at pk 100 (index 1): the grid row, the
		// selected flag, a red map marker titled with its number and pkMarcado all follow it.
		perfil.VentanaPerfil_MouseClick(perfil, new MouseEventArgs(MouseButtons.Left, 1, (int)perfil.X(140.0), perfil.Area.Top + 10, 0));
		_TRACKPOINT* tp = Module1.DameTrackPoint(v.lib, v.ruta1, 1);
		Assert.True(v.Tabla.tpActivo == tp);
		UltraGridRow fila = v.Tabla.ultraGrid1.Rows[0].ChildBands["TrackPoints"].Rows[0].ChildBands["tps"].Rows[1];
		Assert.True(fila.Activated && fila.Selected);
		Assert.Equal(1, tp->TP_Seleccionado);
		Assert.Contains(v.Mapa.markOverlay.Markers, m => m is GMap.NET.WindowsForms.Markers.GMapMarkerGoogleRed && m.ToolTipText == "Track point " + *(int*)((byte*)tp + 180));
		Assert.Equal(100.0, perfil.pkMarcado);

		perfil.VentanaPerfil_MouseClick(perfil, new MouseEventArgs(MouseButtons.Left, 1, (int)perfil.X(40.0), perfil.Area.Top + 10, 0));
		Assert.True(v.Tabla.tpActivo == v.ruta1->TrackPoints && perfil.pkMarcado == 0.0);
		Assert.True(perfil.ruta == v.ruta1);
		perfil.Close();
		v.Cerrar();
	}

	[Fact]
	public void OtraRutaActivaRedibujaElPerfil()
	{
		Ventana v = new Ventana();
		VentanaPerfil perfil = Abrir(v, 0);
		// Activating another row while the profile is open rebuilds it for trail 2, with two nodes
		// and no waypoints.
		v.Tabla.ultraGrid1.Rows[1].Activated = true;
		Assert.True(perfil.ruta == v.ruta2 && perfil.Visible);
		List<double[]> nodos = Nodos(perfil);
		Assert.Equal(2, nodos.Count);
		Assert.Equal(new[] { 700.0, 710 }, nodos.ConvertAll(n => n[2]));
		Assert.Equal(100.0, nodos[1][3]);
		Assert.Empty(perfil.waypoints);
		Assert.Contains("trail 2", perfil.Text);
		// the active trail's row deleted
		Module1.SendMessageW(*(int*)((byte*)v.dlg + 32), 1025, 2, 0);
		// Afterwards DameRuta finds no second trail, and the window stays open with trail 2 gone
		// from its title.
		Assert.True(perfil.Visible && Module1.DameRuta(v.lib, 1) == null);
		Assert.DoesNotContain("trail 2", perfil.Text);
		perfil.Close();
		v.Cerrar();
	}

	[Fact]
	public void RutaConMenosDeDosTrackPointsDaUnMensajeYNoUnaVentana()
	{
		Ventana v = new Ventana();
		_RUTA* ruta3 = LibreriaTests.NuevaRuta(v.lib, 3);
		LibreriaTests.NuevoTrackPoint(v.lib, ruta3, 0, 0, 0);
		// A third trail with a single track point is loaded into the table, so the click meets the
		// fewer-than-two case.
		Module1.LlenarTabla(v.dlg, true, (int)ruta3);
		Assert.Contains("two track points", Assert.Single(Ventana.Mensajes(() => v.Barra.buttonProfile.PerformClick())));
		Assert.True(Module1.DamePerfil(v.dlg) == null);
		Assert.Equal(0, *((byte*)v.dlg + 28625));
		Assert.False(v.Barra.buttonProfile.Checked);
		foreach (Form abierta in Application.OpenForms)
			Assert.False(abierta is VentanaPerfil);
		v.Cerrar();
	}
}
