// Stand-in for the MFC/ATL functions the native code called: CString (a 4-byte pointer
// to its characters, with length and capacity in the 8 bytes before them), GetDlgItem
// and SetWindowText, CWinFormsControl creation and its site (a GCHandle of the hosted
// control), dialog data exchange, CArray growth and release, ATL conversion buffers,
// runtime class and message-map getters. MFC itself is not rebuilt: where a function
// only has to let the code run (CWnd::Default, CDialog::OnInitDialog), it does no more.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mimefen;

internal partial class Module1
{
	private static readonly char[] cadenaVacia = new char[1];
	private static readonly GCHandle cadenaVaciaFija = GCHandle.Alloc(cadenaVacia, GCHandleType.Pinned);
	private static readonly Dictionary<IntPtr, int> ventanasTemporales = new Dictionary<IntPtr, int>();
	private static int claseRuntime;
	private static int mapaMensajes;

	// CString::operator LPCWSTR
	internal static unsafe char* GetString(ATL.CSimpleStringT* cadena)
	{
		if (*(int*)cadena == 0)
			return (char*)cadenaVaciaFija.AddrOfPinnedObject();
		return (char*)*(int*)cadena;
	}

	// CString::Empty
	internal static unsafe void Empty(ATL.CSimpleStringT* cadena)
	{
		if (*(int*)cadena != 0)
			free((byte*)*(int*)cadena - 8);
		*(int*)cadena = 0;
	}

	// CString::ReleaseBuffer(-1): the length is that of the characters up to the first nul
	internal static unsafe void ReleaseBuffer(ATL.CStringT* cadena, uint longitud)
	{
		char* texto = (char*)*(int*)cadena;
		if (texto != null)
			*(int*)((byte*)texto - 8) = longitud == uint.MaxValue ? lstrlenW(texto) : (int)longitud;
	}

	// CString::GetBuffer(n)
	internal static unsafe char* GetBuffer(ATL.CSimpleStringT* cadena, int minimo)
	{
		char* texto = (char*)*(int*)cadena;
		if (texto != null && *(int*)((byte*)texto - 4) >= minimo)
			return texto;
		byte* bloque = (byte*)@new((uint)(8 + (minimo + 1) * 2));
		char* nuevo = (char*)(bloque + 8);
		*(int*)(bloque + 4) = minimo;
		int longitud = 0;
		if (texto != null)
			for (; texto[longitud] != 0 && longitud < minimo; longitud++)
				nuevo[longitud] = texto[longitud];
		*(int*)bloque = longitud;
		Empty(cadena);
		*(int*)cadena = (int)nuevo;
		return nuevo;
	}

	// CString::operator=(LPCWSTR)
	internal static unsafe void AsignarString(ATL.CSimpleStringT* cadena, string valor)
	{
		char* texto = GetBuffer(cadena, valor.Length);
		for (int i = 0; i < valor.Length; i++)
			texto[i] = valor[i];
		texto[valor.Length] = '\0';
		ReleaseBuffer((ATL.CStringT*)cadena, uint.MaxValue);
	}

	// CString copy constructor
	internal static unsafe void CopiarString(ATL.CStringT* destino, ATL.CStringT* origen)
	{
		*(int*)destino = 0;
		AsignarString((ATL.CSimpleStringT*)destino, new string(GetString((ATL.CSimpleStringT*)origen)));
	}

	// CString destructor
	internal static unsafe void DestruirString(ATL.CStringT* cadena)
	{
		Empty((ATL.CSimpleStringT*)cadena);
	}

	/// <summary>
	/// Searches every descendant by the id in Tag; the Win32 GetDlgItem looks only at direct
	/// children.
	/// </summary>
	private static Control BuscarHijo(Control padre, int id)
	{
		foreach (Control hijo in padre.Controls)
		{
			if (hijo.Tag is int && (int)hijo.Tag == id)
				return hijo;
			Control encontrado = BuscarHijo(hijo, id);
			if (encontrado != null)
				return encontrado;
		}
		return null;
	}

	// CWnd::GetDlgItem: a temporary CWnd for the child whose control id (Tag) is nID
	internal static unsafe CWnd* GetDlgItem(CWnd* ventana, int nID)
	{
		Control padre = Control.FromHandle((IntPtr)ventana->m_hWnd);
		Control hijo = padre == null ? null : BuscarHijo(padre, nID);
		if (hijo == null)
			return null;
		int temporal;
		// Cached per handle and never freed; MFC frees its temporary CWnd objects at idle time.
		if (!ventanasTemporales.TryGetValue(hijo.Handle, out temporal))
		{
			temporal = (int)@new(84u);
			((CWnd*)temporal)->m_hWnd = (HWND__*)hijo.Handle;
			ventanasTemporales[hijo.Handle] = temporal;
		}
		return (CWnd*)temporal;
	}

	// CWnd::SetWindowTextW
	internal static unsafe void SetWindowText(CWnd* ventana, char* texto)
	{
		Control control = Control.FromHandle((IntPtr)ventana->m_hWnd);
		if (control != null)
			control.Text = new string(texto);
	}

	// CWnd::Default
	internal static unsafe int Default(CWnd* ventana) => 0;

	// CWnd::SetFocus
	internal static unsafe void SetFocus(CWnd* ventana)
	{
		Control control = Control.FromHandle((IntPtr)ventana->m_hWnd);
		if (control != null)
			control.Focus();
	}

	// CWnd::GetControlUnknown: the site of a hosted control, null before it is created
	internal static unsafe IUnknown* GetControlUnknown(CWnd* ventana) => (IUnknown*)*(int*)((byte*)ventana + 80);

	internal static void AfxThrowNotSupportedException()
	{
		throw new NotSupportedException();
	}

	// CWinFormsControl<T>::CreateManagedControl: the control becomes a child of the window
	// parentHwnd with control id nID; its handle goes to +32 and its site to +80
	private static unsafe int CrearControl(byte* bloque, Control control, int nID, int parentHwnd)
	{
		Control padre = Control.FromHandle((IntPtr)parentHwnd);
		control.Tag = nID;
		if (padre != null)
			padre.Controls.Add(control);
		*(int*)(bloque + 32) = (int)control.Handle;
		long* sitio = (long*)@new(8u);
		*sitio = (long)GCHandle.ToIntPtr(GCHandle.Alloc(control));
		*(int*)(bloque + 80) = (int)sitio;
		return 1;
	}

	/// <summary>
	/// dwStyle is ignored; MFC creates the control window with that style.
	/// </summary>
	internal static unsafe int CreateManagedControl(CWinFormsControl_TableMimefen* control, uint dwStyle, int nID, int parentHwnd) => CrearControl((byte*)control, new TableMimefen(), nID, parentHwnd);

	internal static unsafe int CreateManagedControl(CWinFormsControl_DivisionBar* control, uint dwStyle, int nID, int parentHwnd) => CrearControl((byte*)control, new DivisionBar(), nID, parentHwnd);

	internal static unsafe int CreateManagedControl(CWinFormsControl_GMapMimefen* control, uint dwStyle, int nID, int parentHwnd) => CrearControl((byte*)control, new GMapMimefen(), nID, parentHwnd);

	internal static unsafe int CreateManagedControl(CWinFormsControl_ToolBarMimefen* control, uint dwStyle, int nID, int parentHwnd) => CrearControl((byte*)control, new ToolBarMimefen(), nID, parentHwnd);

	// CWinFormsControlSite -> the hosted control
	internal static unsafe Control GetControl(CWinFormsControlSite* sitio) => (Control)GCHandle.FromIntPtr((IntPtr)(*(long*)sitio)).Target;

	// CMenu::CheckMenuItem
	internal static unsafe uint CheckMenuItem(CMenu* menu, uint nIDCheckItem, uint nCheck) => CheckMenuItem((HMENU__*)*(int*)((byte*)menu + 4), nIDCheckItem, nCheck);

	// CDialog::DoDataExchange
	internal static unsafe void DoDataExchange(CWnd* ventana, CDataExchange* pDX)
	{
	}

	// DDX_Text: +0 m_bSaveAndValidate, +4 the dialog's window
	internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringT* valor)
	{
		Control control = BuscarHijo(Control.FromHandle((IntPtr)(*(int*)((byte*)pDX + 4))), nIDC);
		if (*(int*)pDX != 0)
			AsignarString((ATL.CSimpleStringT*)valor, control.Text);
		else
			control.Text = new string(GetString((ATL.CSimpleStringT*)valor));
	}

	internal static unsafe void DDV_MaxChars(CDataExchange* pDX, ATL.CStringT* valor, int nChars)
	{
		// Throws WarningException; MFC shows a message box and calls Fail, which throws
		// CUserException.
		if (*(int*)pDX != 0 && lstrlenW(GetString((ATL.CSimpleStringT*)valor)) > nChars)
			throw new WarningException("Enter no more than " + nChars + " characters.");
	}

	// CDialog::OnInitDialog
	internal static unsafe int OnInitDialog(CDialog* dialogo) => 1;

	/// <summary>
	/// A zeroed block shared with ClaseBase, so no name, size or base is set, unlike MFC's filled
	/// per-class records.
	/// </summary>
	internal static unsafe CRuntimeClass* ClaseDialogo() => (CRuntimeClass*)(claseRuntime != 0 ? claseRuntime : claseRuntime = (int)@new(24u));

	internal static unsafe CRuntimeClass* ClaseBase() => ClaseDialogo();

	internal static unsafe AFX_MSGMAP* MapaMensajesDialogo() => (AFX_MSGMAP*)(mapaMensajes != 0 ? mapaMensajes : mapaMensajes = (int)@new(8u));

	internal static unsafe AFX_MSGMAP* MapaMensajesBase() => MapaMensajesDialogo();

	// CArray::SetSize growth: data at +0, capacity at +4, size at +8
	private static unsafe void CrecerArray(byte* array, int capacidad, int tamanoElemento)
	{
		byte* datos = (byte*)malloc((uint)(capacidad * tamanoElemento));
		byte* anteriores = (byte*)*(int*)array;
		for (int i = 0; i < *(int*)(array + 8) * tamanoElemento; i++)
			datos[i] = anteriores[i];
		if (anteriores != null)
			free((int)anteriores);
		*(int*)array = (int)datos;
		*(int*)(array + 4) = capacidad;
	}

	internal static unsafe void AmpliarArray(jq* array, int capacidad) => CrecerArray((byte*)array, capacidad, 16);

	internal static unsafe void AmpliarArray(jr* array, int capacidad) => CrecerArray((byte*)array, capacidad, 8);

	internal static unsafe void AmpliarArray(dj* array, int capacidad) => CrecerArray((byte*)array, capacidad, 24);

	internal static unsafe void DestruirArray(js* array)
	{
		if (*(int*)array != 0)
			free(*(int*)array);
	}

	internal static unsafe void DestruirArray(jt* array)
	{
		if (*(int*)array != 0)
			free(*(int*)array);
	}

	// ATL::AtlConvAllocMemory: the fixed buffer while it is enough, else a heap block
	internal static unsafe void AtlConvAllocMemory(char** buffer, int longitud, char* fijo, int longitudFija)
	{
		char* actual = (char*)*(int*)buffer;
		if (actual != fijo && actual != null)
			free(actual);
		*(int*)buffer = longitud > longitudFija ? (int)@new((uint)(longitud * 2)) : (int)fijo;
	}

	internal static unsafe void AtlConvAllocMemory(sbyte** buffer, int longitud, sbyte* fijo, int longitudFija)
	{
		sbyte* actual = (sbyte*)*(int*)buffer;
		if (actual != fijo && actual != null)
			free(actual);
		*(int*)buffer = longitud > longitudFija ? (int)@new((uint)longitud) : (int)fijo;
	}

	// ATL::AtlThrowLastWin32
	internal static void AtlThrowLastWin32()
	{
		throw new Win32Exception((int)GetLastError());
	}
}
