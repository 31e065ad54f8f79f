// Stand-in for the native (C++/MFC/ATL) types that the decompiled code names: each is a
// block of the size the code uses, with its named members at the offsets that the
// raw-offset code reads. Pointers read through *(int*) are 4-byte ints with a
// pointer-typed property; opaque types are sized blocks with no members.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size = 13480)]
public unsafe struct _RUTA
{
	[FieldOffset(13432)] public int RUTA_Seleccionada;
	[FieldOffset(13464)] private int trackPoints;
	[FieldOffset(13468)] private int wayPoints;
	[FieldOffset(13472)] private int siguiente;
	public _TRACKPOINT* TrackPoints { get => (_TRACKPOINT*)trackPoints; set => trackPoints = (int)value; }
	public _WAYPOINT* WayPoints { get => (_WAYPOINT*)wayPoints; set => wayPoints = (int)value; }
	public _RUTA* Siguiente { get => (_RUTA*)siguiente; set => siguiente = (int)value; }
	public int RUTA_FotosCount { get { fixed (_RUTA* r = &this) return Module1.ContarFotos(null, r, null); } }
}

[StructLayout(LayoutKind.Explicit, Size = 224)]
public unsafe struct _TRACKPOINT
{
	[FieldOffset(0)] public int TP_Seleccionado;
	[FieldOffset(216)] private int siguiente;
	public _TRACKPOINT* Siguiente { get => (_TRACKPOINT*)siguiente; set => siguiente = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 6888)]
public unsafe struct _WAYPOINT
{
	[FieldOffset(6156)] public int WP_Seleccionado;
	[FieldOffset(6880)] private int siguiente;
	public _WAYPOINT* Siguiente { get => (_WAYPOINT*)siguiente; set => siguiente = (int)value; }
	public int WP_FotosCount { get { fixed (_WAYPOINT* w = &this) return Module1.ContarFotos(null, null, w); } }
}

[StructLayout(LayoutKind.Explicit, Size = 560)]
public unsafe struct CLibreriaMimefen
{
	[FieldOffset(552)] private int primera;
	public _RUTA* Primera { get => (_RUTA*)primera; set => primera = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 20616)]
public struct CDefectoMimefen
{
	[FieldOffset(0)] public int AncNom;
	[FieldOffset(4)] public int AncDes;
}

[StructLayout(LayoutKind.Explicit, Size = 84)]
public unsafe struct CWnd
{
	[FieldOffset(32)] private int hWnd;
	/// <summary>
	/// In MFC, m_hWnd is a public HWND field on CWnd. Here it is a property over a 4-byte int, so
	/// C# cannot pass it by ref or take its address. This stub also carries none of CWnd's window
	/// methods.
	/// </summary>
	public HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

/// <summary>
/// MFC's CDialog derives from CWnd and has methods such as DoModal. This stub is an empty sized
/// block with no link to the CWnd stub, so no window handle or dialog behaviour can be reached
/// through it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct CDialog { }
[StructLayout(LayoutKind.Sequential, Size = 28648)] public struct CMimefenDlg { }
[StructLayout(LayoutKind.Sequential, Size = 124)] public struct CLibMensajes { }
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct CWinFormsControl_TableMimefen { }
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct CWinFormsControl_DivisionBar { }
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct CWinFormsControl_GMapMimefen { }
[StructLayout(LayoutKind.Sequential, Size = 84)] public struct CWinFormsControl_ToolBarMimefen { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct CWinFormsControlSite { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct CDataExchange { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct CMenu { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct HMENU__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct IUnknown { }
[StructLayout(LayoutKind.Sequential, Size = 24)] public struct CRuntimeClass { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct AFX_MSGMAP { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct CInternet { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct AcRxObject { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct AcRxEventReactor { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct AcEditorReactor { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CGeometria { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CClotoide { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CPerfill { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CLineas { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CTexto { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CPMath { }
[StructLayout(LayoutKind.Sequential, Size = 1)] public struct CFechaHora { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct libreria { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct CFicheroIdioma { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct CLeerLineaFichero { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct CMalla { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct CPuntoProp { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct _CADENA { }
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct _PERFILL { }
[StructLayout(LayoutKind.Sequential, Size = 112)] public struct Planta { }
[StructLayout(LayoutKind.Sequential, Size = 1088)] public struct _MGRID { }
[StructLayout(LayoutKind.Sequential, Size = 300)] public struct _PUNTOPROP { }
[StructLayout(LayoutKind.Sequential, Size = 592)] public struct _TEXTO { }
[StructLayout(LayoutKind.Sequential, Size = 40)] public struct _LINEASS { }
[StructLayout(LayoutKind.Sequential, Size = 32)] public struct _LINEAS { }
[StructLayout(LayoutKind.Sequential, Size = 24)] public struct _HAZ { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _HAZPUNTOS { }
[StructLayout(LayoutKind.Sequential, Size = 268)] public struct _LINEASROTURA { }
[StructLayout(LayoutKind.Sequential, Size = 20)] public struct _TRIANGULOSROTURA { }
[StructLayout(LayoutKind.Sequential, Size = 64)] public struct _DEFECTODATOSTOPOGRAFICOS { }
[StructLayout(LayoutKind.Sequential, Size = 1640)] public struct _DEFECTOCREARKMLPUNTOS { }
[StructLayout(LayoutKind.Sequential, Size = 576)] public struct _DEFECTOCREARKMLTRIANGULACION { }
[StructLayout(LayoutKind.Sequential, Size = 592)] public struct _DEFECTOCREARKMLCURVADO { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct jo { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct jp { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct jq { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct jr { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct js { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct jt { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct dj { }

[StructLayout(LayoutKind.Sequential, Size = 16)] public struct Punto2D { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct VerticePoligono { }

namespace ATL
{
	/// <summary>
	/// ATL's CSimpleStringT holds a pointer to its character data and offers GetString, GetLength
	/// and related members. This stub keeps only the 4-byte size and has no members.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct CSimpleStringT { }
	/// <summary>
	/// ATL's CA2WEX converts a narrow string to wide characters in its constructor and hands the
	/// result out through an implicit conversion. This stub is a bare 260-byte block with no
	/// constructor, so no conversion ever happens.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 260)] public struct CA2WEX { }
	/// <summary>
	/// ATL's CW2AEX does the reverse conversion, wide to narrow, in its constructor. This stub is a
	/// bare 132-byte block with no constructor, so no conversion happens and there is no converted
	/// text to read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 132)] public struct CW2AEX { }
}

[StructLayout(LayoutKind.Sequential)]
public struct CGeoUTM
{
	public double rho;
	public double d400k;
	public double eps2;
	public double e;
	public double OBC;
	public double FE;
	public double e1;
}

[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct _PUNTOS
{
	[FieldOffset(0)] public double x;
	[FieldOffset(8)] public double y;
	[FieldOffset(16)] public double z;
	[FieldOffset(32)] private int siguiente;
	[FieldOffset(36)] private int anterior;
	[FieldOffset(40)] public bool rotura;
	public _PUNTOS* next { get => (_PUNTOS*)siguiente; set => siguiente = (int)value; }
	public _PUNTOS* padre { get => (_PUNTOS*)anterior; set => anterior = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 36)]
public unsafe struct _TRIANGULOS
{
	[FieldOffset(0)] private int v1;
	[FieldOffset(4)] private int v2;
	[FieldOffset(8)] private int v3;
	[FieldOffset(12)] private int n1;
	[FieldOffset(16)] private int n2;
	[FieldOffset(20)] private int n3;
	[FieldOffset(28)] private int siguiente;
	public _PUNTOS* vertice1 { get => (_PUNTOS*)v1; set => v1 = (int)value; }
	public _PUNTOS* vertice2 { get => (_PUNTOS*)v2; set => v2 = (int)value; }
	public _PUNTOS* vertice3 { get => (_PUNTOS*)v3; set => v3 = (int)value; }
	public _TRIANGULOS* vecino1 { get => (_TRIANGULOS*)n1; set => n1 = (int)value; }
	public _TRIANGULOS* vecino2 { get => (_TRIANGULOS*)n2; set => n2 = (int)value; }
	public _TRIANGULOS* vecino3 { get => (_TRIANGULOS*)n3; set => n3 = (int)value; }
	public _TRIANGULOS* next { get => (_TRIANGULOS*)siguiente; set => siguiente = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 272)]
public unsafe struct _CONTORNOS
{
	[FieldOffset(260)] private int primera;
	[FieldOffset(264)] private int siguiente;
	public _PUNTOS* primera_linea { get => (_PUNTOS*)primera; set => primera = (int)value; }
	public _CONTORNOS* next { get => (_CONTORNOS*)siguiente; set => siguiente = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct _CURVASNIVEL
{
	[FieldOffset(12)] private int primero;
	[FieldOffset(16)] private int siguiente;
	public _PUNTOS* cabeza { get => (_PUNTOS*)primero; set => primero = (int)value; }
	public _CURVASNIVEL* next { get => (_CURVASNIVEL*)siguiente; set => siguiente = (int)value; }
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _MDTCONFIGURACION
{
	public fixed sbyte ObraActiva[260];
	public fixed sbyte Directorio[260];
	public int forzadoHuso;
	public int modo_huso;
	public double cota_boundary;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct CMDT
{
	public double Dato_min_X;
	public double Dato_min_Y;
	public double Dato_min_Z;
	public double Dato_max_X;
	public double Dato_max_Y;
	public double Dato_max_Z;
	public _TRIANGULOS* MDT_Triangles;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct CMDTVar
{
	public double Dato_min_X;
	public double Dato_min_Y;
	public double Dato_min_Z;
	public double Dato_max_X;
	public double Dato_max_Y;
	public double Dato_max_Z;
	public _TRIANGULOS* MDT_Triangles;
	public _LINEAS* MDT_Lines;
	public _PUNTOS* MDT_Points;
	public _HAZPUNTOS* MDT_HazPoints;
	public _LINEASROTURA* MDT_Breaklines;
	public _CONTORNOS* MDT_Contours;
	public _CURVASNIVEL* MDT_Levels;
	public int CurArc;
	public int CurVal;
	public _MDTCONFIGURACION config;
}
