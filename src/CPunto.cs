/// <summary>
/// Fixed-size 272-byte point record without managed fields; copying and clearing are delegated, by
/// pointer, to Module1 routines.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 272)]
internal struct CPunto
{
    public static unsafe void Copiar(CPunto* pcDest, CPunto* pcSource)
    {
        Module1.CopiarPunto(pcDest, pcSource);
        return;
    }

    public static unsafe void Borrar(CPunto* pcDest)
    {
        Module1.Clear_Punto(pcDest);
        return;
    }
}
