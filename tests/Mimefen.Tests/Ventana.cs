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
		lib = (CLibreriaMimefen*)((byte*)dlg + 26744);
		ruta1 = LibreriaTests.NuevaRuta(lib, 1);
		Module1.EscribirTexto(ruta1, 4, "Uno", 256);
		LibreriaTests.NuevoTrackPoint(lib, ruta1, -3700, 40400, 600);
		LibreriaTests.NuevoTrackPoint(lib, ruta1, -3600, 40400, 650);
		LibreriaTests.NuevoTrackPoint(lib, ruta1, -3600, 40500, 620);
		_WAYPOINT* wp = LibreriaTests.NuevoWayPoint(-3700, 40400);
		wp->Siguiente = LibreriaTests.NuevoWayPoint(-3600, 40500);
		Module1.dfv(lib, ruta1, wp);
		ruta2 = LibreriaTests.NuevaRuta(lib, 2);
		LibreriaTests.NuevoTrackPoint(lib, ruta2, -3000, 41000, 700);
		LibreriaTests.NuevoTrackPoint(lib, ruta2, -2900, 41000, 710);
		Module1.dqf(dlg, false, 0);
		Mapa.DibujarGMapRutas(true);
		Application.DoEvents();
	}

	public TableMimefen Tabla => Module1.drd((ib*)((byte*)dlg + 116));
	public GMapMimefen Mapa => Module1.drg((ie*)((byte*)dlg + 976));
	public ToolBarMimefen Barra => Module1.dri((ig*)((byte*)dlg + 1380));

	public void Cerrar() => ventana.Dispose();
}
