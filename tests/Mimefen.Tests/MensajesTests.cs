using System;
using System.ComponentModel;
using System.Windows.Forms;
using Mimefen;
using Xunit;

public unsafe class MensajesTests
{
	[Fact]
	public void MensajeMostradoEnSuVentanaHastaQueSeAcepta()
	{
		string[] vistos = null;
		VentanaMensajes vista = null;
		EventHandler alAbrirse = null;
		alAbrirse = (s, e) =>
		{
			foreach (Form abierta in Application.OpenForms)
			{
				vista = abierta as VentanaMensajes;
				if (vista != null && vista.Visible)
				{
					Application.Idle -= alAbrirse;
					vistos = new[] { vista.labelTitulo.Text, vista.textBoxMensaje.Text };
					vista.buttonAceptar.PerformClick();
					return;
				}
			}
		};
		Application.Idle += alAbrirse;
		Module1.MostrarMensaje("Se han guardado 3 rutas.", "Guardar rutas");
		Assert.Equal(new[] { "Guardar rutas", "Se han guardado 3 rutas." }, vistos);
		Assert.True(vista.IsDisposed);
	}

	[Fact]
	public void DatosDelDialogoTomadosDeSuVentana()
	{
		using (VentanaMensajes ventana = new VentanaMensajes())
		{
			byte* dialogo = (byte*)Module1.@new(124u);
			int* pDX = (int*)Module1.@new(8u);
			pDX[0] = 1;
			pDX[1] = (int)ventana.Handle;
			ventana.textBoxMensaje.Text = "Texto";
			ventana.labelTitulo.Text = "Título";
			Module1.dzt((CLibMensajes*)dialogo, (CDataExchange*)pDX);
			Assert.Equal("Texto", new string(Module1.edq((ATL.bm*)(dialogo + 116))));
			Assert.Equal("Título", new string(Module1.edq((ATL.bm*)(dialogo + 120))));

			ventana.labelTitulo.Text = new string('x', 101);
			Assert.Throws<WarningException>(() => Module1.dzt((CLibMensajes*)dialogo, (CDataExchange*)pDX));
		}
	}
}
