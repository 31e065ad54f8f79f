using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Mimefen;

// The program's window opened through its own start, with two trails in its library:
// trail 1 with three track points and two waypoints, trail 2 with two track points
// (longitude and latitude are the UTM x and y over 1000).
public unsafe class Ventana
{
	public VentanaMimefen ventana;
	internal CMimefenDlg* dlg;
	internal CLibreriaMimefen* lib;
	internal _RUTA* ruta1;
	internal _RUTA* ruta2;

	public Ventana()
	{
		ventana = new VentanaMimefen();
		ventana.Show();
		dlg = ventana.dlg;
		// The library is not a separate allocation: it is addressed inside the dialog at byte
		// 26744.
		lib = (CLibreriaMimefen*)((byte*)dlg + 26744);
		ruta1 = LibreriaTests.NuevaRuta(lib, 1);
		Module1.EscribirTexto(ruta1, 4, "Uno", 256);
		// The legs are 100 east, then 100 north, so trail 1 is 200 long.
		LibreriaTests.NuevoTrackPoint(lib, ruta1, -3700, 40400, 600);
		LibreriaTests.NuevoTrackPoint(lib, ruta1, -3600, 40400, 650);
		LibreriaTests.NuevoTrackPoint(lib, ruta1, -3600, 40500, 620);
		_WAYPOINT* wp = LibreriaTests.NuevoWayPoint(-3700, 40400);
		// The two waypoints sit on the first and last track points and are attached to trail 1 as
		// one chain.
		wp->Siguiente = LibreriaTests.NuevoWayPoint(-3600, 40500);
		Module1.CopiarWayPoints(lib, ruta1, wp);
		ruta2 = LibreriaTests.NuevaRuta(lib, 2);
		LibreriaTests.NuevoTrackPoint(lib, ruta2, -3000, 41000, 700);
		LibreriaTests.NuevoTrackPoint(lib, ruta2, -2900, 41000, 710);
		// The grid and map are filled only after the library is built, because the window was
		// shown empty.
		Module1.LlenarTabla(dlg, false, 0);
		Mapa.DibujarGMapRutas(true);
		// Pending messages are pumped so the controls are laid out before a test reads them.
		Application.DoEvents();
	}

	/// <summary>
	/// The hosted controls are reached through their sites at fixed dialog offsets.
	/// </summary>
	public TableMimefen Tabla => Module1.GetControl((CWinFormsControl_TableMimefen*)((byte*)dlg + 116));
	public GMapMimefen Mapa => Module1.GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976));
	public ToolBarMimefen Barra => Module1.GetControl((CWinFormsControl_ToolBarMimefen*)((byte*)dlg + 1380));

	public void Cerrar() => ventana.Dispose();

	// The map control's own On<evento> (MouseDown, MouseUp, MouseClick, MouseMove) at the pixel x, y
	public void Raton(string evento, long x, long y, MouseButtons boton = MouseButtons.Left) =>
		typeof(Control).GetMethod("On" + evento, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
			.Invoke(Mapa.gMapControl1, new object[] { new MouseEventArgs(boton, 1, (int)x, (int)y, 0) });

	// Runs the job accepting each message dialog it shows, as the user would; "title: text" of each
	internal static List<string> Mensajes(Action trabajo)
	{
		List<string> vistos = new List<string>();
		// A message dialog runs its own loop, and Idle fires while that loop waits. At most one
		// dialog is read and accepted per Idle call.
		EventHandler aceptar = (s, e) =>
		{
			foreach (Form abierta in Application.OpenForms)
				if (abierta is VentanaMensajes mensaje && mensaje.Visible)
				{
					vistos.Add(mensaje.labelTitulo.Text + ": " + mensaje.textBoxMensaje.Text);
					mensaje.buttonAceptar.PerformClick();
					return;
				}
		};
		Application.Idle += aceptar;
		// The finally removes the handler even when the job throws, so it cannot accept dialogs
		// shown later.
		try { trabajo(); }
		finally { Application.Idle -= aceptar; }
		return vistos;
	}
}
