/*
 * Checks what MostrarMensaje shows and which text and title DoDataExchange copies from a
 * VentanaMensajes into a raw dialog block.
 */
using Mimefen;
using Xunit;

public unsafe class MensajesTests
{
	[Fact]
	public void MensajeMostradoEnSuVentanaHastaQueSeAcepta()
	{
		Assert.Equal(new[] { "Guardar rutas: Se han guardado 3 rutas." }, Ventana.Mensajes(() => Module1.MostrarMensaje("Se han guardado 3 rutas.", "Guardar rutas")));
	}

	[Fact]
	public void DatosDelDialogoTomadosDeSuVentana()
	{
		using (VentanaMensajes ventana = new VentanaMensajes())
		{
			byte* dialogo = (byte*)Module1.@new(124u);
			int* pDX = (int*)Module1.@new(8u);
			// The exchange block's first int is set to 1 and its second to the window handle
			// before DoDataExchange reads the controls.
			pDX[0] = 1;
			pDX[1] = (int)ventana.Handle;
			ventana.textBoxMensaje.Text = "Texto";
			ventana.labelTitulo.Text = "Título";
			Module1.DoDataExchange((CLibMensajes*)dialogo, (CDataExchange*)pDX);
			Assert.Equal("Texto", new string(Module1.GetString((ATL.CSimpleStringT*)(dialogo + 116))));
			Assert.Equal("Título", new string(Module1.GetString((ATL.CSimpleStringT*)(dialogo + 120))));
		}
	}
}
