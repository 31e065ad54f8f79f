using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using Mimefen;

namespace Mimefen
{
	// El perfil longitudinal: la cota frente a la distancia de la ruta activa, dibujado desde la lista
	// _PERFILL (x, y, z, pk) que construye Module1.CrearPerfil, con los waypoints donde los pone PkWayPoint.
	// Un clic busca el track point a esa distancia (ClicPerfil); al cerrarse, CerrarPerfil.
	public unsafe class VentanaPerfil : Form
	{
		internal CMimefenDlg* dlg;
		internal _PERFILL* perfil;
		internal _RUTA* ruta;
		/// <summary>
		/// Each waypoint's distance along the trail, its elevation and its label.
		/// </summary>
		internal List<(double pk, double cota, string nombre)> waypoints = new List<(double, double, string)>();
		/// <summary>
		/// pkMarcado below 0 means no marked position.
		/// </summary>
		internal double pkMax, cotaMin, cotaMax, pasoPk, pasoCota, pkMarcado = -1.0;
		/// <summary>
		/// Pixel margins around the plot that leave room for the axis labels.
		/// </summary>
		private const int Izquierda = 70, Derecha = 25, Arriba = 20, Abajo = 45;

		public VentanaPerfil()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.BackColor = Color.White;
			this.ClientSize = new Size(760, 360);
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.Name = "VentanaPerfil";
			this.ShowInTaskbar = false;
			this.Text = "Longitudinal profile";
			this.MouseClick += new MouseEventHandler(this.VentanaPerfil_MouseClick);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Width and height are at least 1, so X, Y and Pk never divide by zero. Example: a 760×360
		/// client area gives a 665×295 plot.
		/// </summary>
		internal Rectangle Area => new Rectangle(Izquierda, Arriba, Math.Max(1, ClientSize.Width - Izquierda - Derecha), Math.Max(1, ClientSize.Height - Arriba - Abajo));
		internal float X(double pk) => Area.Left + (float)(pk / pkMax * Area.Width);
		/// <summary>
		/// Screen Y grows downward, so elevation is measured up from the bottom. This relies on
		/// cotaMax &gt; cotaMin, which Escalas ensures.
		/// </summary>
		internal float Y(double cota) => Area.Bottom - (float)((cota - cotaMin) / (cotaMax - cotaMin) * Area.Height);
		/// <summary>
		/// The result is clamped to the range [0, pkMax].
		/// </summary>
		internal double Pk(int x) => Math.Max(0.0, Math.Min(pkMax, (x - Area.Left) * pkMax / Area.Width));

		// Un paso redondo (1, 2 o 5 por una potencia de 10) que parte el rango en unas divisiones
		internal static double Paso(double rango, int divisiones)
		{
			// rango must be positive, because Log10 of 0 or less gives no usable power. Example:
			// 1234 over 8 gives a raw step of 154.25 and a power of 100, so 200. A raw step of 7
			// gives 10 through the final return.
			double bruto = rango / divisiones;
			double potencia = Math.Pow(10.0, Math.Floor(Math.Log10(bruto)));
			foreach (double factor in new[] { 1.0, 2.0, 5.0 })
				if (factor * potencia >= bruto)
					return factor * potencia;
			return 10.0 * potencia;
		}

		// Los límites de los ejes: la distancia de 0 al pk final, la cota redondeada a su paso
		internal void Escalas()
		{
			// These sentinels are replaced by the first node. Nodes hold elevation at +16,
			// distance at +24 and the next node at +36; distance accumulates, so pkMax ends as the
			// last node's value.
			double minimo = 1E+11, maximo = -1E+11;
			pkMax = 0.0;
			for (_PERFILL* p = perfil; p != null; p = (_PERFILL*)*(int*)((byte*)p + 36))
			{
				minimo = Math.Min(minimo, *(double*)((byte*)p + 16));
				maximo = Math.Max(maximo, *(double*)((byte*)p + 16));
				pkMax = *(double*)((byte*)p + 24);
			}
			// A zero-length or single-point trail gets pkMax 1 so X and Pk do not divide by zero.
			if (pkMax <= 0.0)
				pkMax = 1.0;
			pasoPk = Paso(pkMax, 8);
			// An elevation range of at least 1 m gives a flat trail a usable step. Example: 412 to
			// 587 m gives a step of 50 and axes from 400 to 600.
			pasoCota = Paso(Math.Max(maximo - minimo, 1.0), 5);
			cotaMin = Math.Floor(minimo / pasoCota) * pasoCota;
			cotaMax = Math.Ceiling(maximo / pasoCota) * pasoCota;
			if (cotaMax <= cotaMin)
				cotaMax = cotaMin + pasoCota;
		}

		private static string Valor(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle area = Area;
			// At least two nodes are needed, meaning the first node has a successor at +36.
			if (perfil == null || *(int*)((byte*)perfil + 36) == 0)
			{
				g.DrawString("The active trail has fewer than two track points.", Font, Brushes.Black, area.Left, area.Top);
				return;
			}
			StringFormat derecha = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
			StringFormat centro = new StringFormat { Alignment = StringAlignment.Center };
			using (Pen rejilla = new Pen(Color.Gainsboro))
			{
				// The half-step margin absorbs floating-point drift so the top line is still
				// drawn; the 1E-6 step plays the same role for distance.
				for (double cota = cotaMin; cota <= cotaMax + pasoCota / 2; cota += pasoCota)
				{
					float y = Y(cota);
					g.DrawLine(rejilla, area.Left, y, area.Right, y);
					g.DrawString(Valor(cota), Font, Brushes.Black, new RectangleF(0, y - 8, area.Left - 6, 16), derecha);
				}
				for (double pk = 0.0; pk <= pkMax + pasoPk * 1E-6; pk += pasoPk)
				{
					float x = X(pk);
					g.DrawLine(rejilla, x, area.Top, x, area.Bottom + 4);
					g.DrawString(Valor(pk), Font, Brushes.Black, x, area.Bottom + 6, centro);
				}
			}
			g.DrawRectangle(Pens.Black, area);
			g.DrawString("Distance (m)", Font, Brushes.Black, area.Left + area.Width / 2, area.Bottom + 24, centro);
			g.DrawString("Elevation (m)", Font, Brushes.Black, 2, 2);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			List<PointF> puntos = new List<PointF>();
			for (_PERFILL* p = perfil; p != null; p = (_PERFILL*)*(int*)((byte*)p + 36))
				puntos.Add(new PointF(X(*(double*)((byte*)p + 24)), Y(*(double*)((byte*)p + 16))));
			// Closes the outline down to the bottom edge so the area under the profile can be
			// filled.
			List<PointF> relleno = new List<PointF>(puntos) { new PointF(puntos[puntos.Count - 1].X, area.Bottom), new PointF(puntos[0].X, area.Bottom) };
			using (Brush tierra = new SolidBrush(Color.FromArgb(70, Color.SaddleBrown)))
				g.FillPolygon(tierra, relleno.ToArray());
			using (Pen linea = new Pen(Color.SaddleBrown, 2f))
				g.DrawLines(linea, puntos.ToArray());
			foreach (var wp in waypoints)
			{
				float x = X(wp.pk), y = Y(wp.cota);
				g.FillPolygon(Brushes.Green, new[] { new PointF(x, y), new PointF(x - 6, y - 12), new PointF(x + 6, y - 12) });
				g.DrawString(wp.nombre, Font, Brushes.DarkGreen, x, y - 28, centro);
			}
			if (pkMarcado >= 0.0)
				using (Pen marca = new Pen(Color.Red, 2f))
					g.DrawLine(marca, X(pkMarcado), area.Top, X(pkMarcado), area.Bottom);
			// The early return above comes before these objects are created, so only this path
			// disposes them.
			derecha.Dispose();
			centro.Dispose();
		}

		internal void VentanaPerfil_MouseClick(object sender, MouseEventArgs e)
		{
			if (perfil != null && e.Button == MouseButtons.Left && Area.Contains(e.Location))
				Module1.ClicPerfil(this, Pk(e.X));
		}

		// Se cierra con la ventana principal, su dueña
		internal void Principal_Disposed(object sender, EventArgs e)
		{
			if (!IsDisposed)
				Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Unhooks from the owner so the main form no longer holds this closed window through
			// its event.
			if (Owner != null)
				Owner.Disposed -= Principal_Disposed;
			Module1.CerrarPerfil(this);
			base.OnFormClosed(e);
		}
	}
}

internal partial class Module1
{
	// +28625: el perfil está a la vista (menú 32819, botón Profile); +28628: el handle de su ventana
	internal static unsafe VentanaPerfil DamePerfil(CMimefenDlg* dlg)
	{
		int handle = *(int*)((byte*)dlg + 28628);
		// FromHandle gives null for a handle that is not a live control here, and the as cast
		// gives null for any other control type.
		return handle == 0 ? null : Control.FromHandle((IntPtr)handle) as VentanaPerfil;
	}

	// El perfil longitudinal de la ruta activa: lo muestra o, si ya está a la vista, lo cierra
	internal static unsafe void AbrirCerrarPerfil(CMimefenDlg* dlg)
	{
		VentanaPerfil ventana = DamePerfil(dlg);
		if (ventana != null)
		{
			ventana.Close();
			return;
		}
		_RUTA* ruta = (_RUTA*)*(int*)((byte*)dlg + 28064);
		// The trail needs a first track point and a second one linked at +216.
		if (ruta == null || *(int*)((byte*)ruta + 13464) == 0 || *(int*)((byte*)*(int*)((byte*)ruta + 13464) + 216) == 0)
		{
			MostrarMensaje("The longitudinal profile needs an active trail with at least two track points.", "Longitudinal profile");
			return;
		}
		ventana = new VentanaPerfil();
		ventana.dlg = dlg;
		CrearPerfil(ventana, ruta);
		*((sbyte*)dlg + 28625) = 1;
		*(int*)((byte*)dlg + 28628) = (int)ventana.Handle;
		((ToolBarMimefen)GetControl((CWinFormsControlSite*)*(int*)((byte*)dlg + 1460))).buttonProfile.Checked = true;
		// Owning the window from the main form keeps it above that form, and the Disposed handler
		// closes it together with that form.
		Form principal = (Form)Control.FromHandle((IntPtr)(*(int*)((byte*)dlg + 32)));
		principal.Disposed += ventana.Principal_Disposed;
		ventana.Show(principal);
	}

	// La lista _PERFILL de la ruta: un nodo por track point (x, y UTM, la cota que dice +22200 como el XYZ de
	// PkWayPoint: Z UTM +24 o elevación GPS +48, y el pk acumulado en planta); los waypoints en el pk y la cota de PkWayPoint
	internal static unsafe int CrearPerfil(VentanaPerfil ventana, _RUTA* ruta)
	{
		CMimefenDlg* dlg = ventana.dlg;
		CLibreriaMimefen* libreria = (CLibreriaMimefen*)((byte*)dlg + 26744);
		// The byte at +22200 picks the elevation source: UTM Z at +24 when set, GPS elevation at
		// +48 otherwise.
		bool XYZ = *((byte*)dlg + 22200) != 0;
		double* punto = stackalloc double[3];
		double pk = 0.0;
		int numero = 0;
		ventana.ruta = ruta;
		ventana.waypoints.Clear();
		ventana.pkMarcado = -1.0;
		// The field is pinned so the list routines can write the new head straight into
		// ventana.perfil.
		fixed (_PERFILL** inicio = &ventana.perfil)
		{
			// Any previous list is freed before the rebuild.
			BorrarPerfill(null, inicio);
			_PERFILL* ultimo = null;
			_TRACKPOINT* anterior = null;
			for (_TRACKPOINT* tp = ruta == null ? null : (_TRACKPOINT*)*(int*)((byte*)ruta + 13464); tp != null; tp = (_TRACKPOINT*)*(int*)((byte*)tp + 216))
			{
				// pk is the cumulative plan distance between consecutive points; the first point
				// sits at 0.
				if (anterior != null)
					pk += Distancia((CGeometria*)((byte*)libreria + 1248), (double*)((byte*)anterior + 8), (double*)((byte*)tp + 8));
				punto[0] = *(double*)((byte*)tp + 8);
				punto[1] = *(double*)((byte*)tp + 16);
				punto[2] = XYZ ? *(double*)((byte*)tp + 24) : *(double*)((byte*)tp + 48);
				ultimo = InsertarPuntoPerfill(null, inicio, ultimo, false, punto, pk);
				anterior = tp;
				numero++;
			}
		}
		// Waypoints are placed only when the trail has two or more track points.
		for (_WAYPOINT* wp = ruta == null ? null : (_WAYPOINT*)*(int*)((byte*)ruta + 13468); wp != null && numero > 1; wp = (_WAYPOINT*)*(int*)((byte*)wp + 6880))
		{
			double cota;
			double pkWp = PkWayPoint(libreria, ruta, wp, &cota, XYZ);
			string nombre = LeerTexto(wp, 4);
			// An unnamed waypoint is labelled with the number held at its offset 0.
			ventana.waypoints.Add((pkWp, cota, nombre.Length > 0 ? nombre : "WP " + *(int*)wp));
		}
		ventana.Escalas();
		ventana.Text = ruta == null ? "Longitudinal profile" : "Longitudinal profile: trail " + *(int*)ruta + " " + LeerTexto(ruta, 4) + (XYZ ? " (UTM Z)" : " (GPS elevation)");
		ventana.Invalidate();
		return numero;
	}

	// Un perfil abierto sigue a la ruta activa (siempre: también cuando cambia la fuente de la cota)
	internal static unsafe void RehacerPerfil(CMimefenDlg* dlg, bool siempre)
	{
		VentanaPerfil ventana = DamePerfil(dlg);
		_RUTA* ruta = (_RUTA*)*(int*)((byte*)dlg + 28064);
		// Rebuilds when forced or when the active trail differs from the one drawn.
		if (ventana != null && (siempre || ventana.ruta != ruta))
			CrearPerfil(ventana, ruta);
	}

	// Un clic en el perfil: el track point a esa distancia (TrackPointEnPk), por el camino del clic en su marca del mapa
	// (MensajeMapa 1 activa y selecciona su fila, pero deja el mapa sin redibujar: aquí se redibuja con la marca roja)
	internal static unsafe _TRACKPOINT* ClicPerfil(VentanaPerfil ventana, double pk)
	{
		CMimefenDlg* dlg = ventana.dlg;
		// The click is ignored once the active trail is no longer the one this profile shows.
		if (ventana.ruta == null || (int)ventana.ruta != *(int*)((byte*)dlg + 28064))
			return null;
		_TRACKPOINT* tp = TrackPointEnPk((CLibreriaMimefen*)((byte*)dlg + 26744), ventana.ruta, pk);
		SendMessageW(*(int*)((byte*)dlg + 32), 1026, 1, (int)tp);
		GetControl((CWinFormsControl_GMapMimefen*)((byte*)dlg + 976)).DibujarGMapRutas(false);
		ventana.pkMarcado = -1.0;
		// Marks the node whose x and y match the track point. When a trail passes the same spot
		// more than once, the match whose distance is closest to the clicked one wins.
		for (_PERFILL* p = ventana.perfil; p != null; p = (_PERFILL*)*(int*)((byte*)p + 36))
			if (*(double*)p == *(double*)((byte*)tp + 8) && *(double*)((byte*)p + 8) == *(double*)((byte*)tp + 16)
				&& (ventana.pkMarcado < 0.0 || Math.Abs(*(double*)((byte*)p + 24) - pk) < Math.Abs(ventana.pkMarcado - pk)))
				ventana.pkMarcado = *(double*)((byte*)p + 24);
		ventana.Invalidate();
		return tp;
	}

	// Al cerrarse el perfil: libera su lista y se lo dice al diálogo (MensajeMapa 2 desmarca el botón)
	internal static unsafe void CerrarPerfil(VentanaPerfil ventana)
	{
		fixed (_PERFILL** inicio = &ventana.perfil)
			BorrarPerfill(null, inicio);
		SendMessageW(*(int*)((byte*)ventana.dlg + 32), 1026, 2, 0);
	}
}
