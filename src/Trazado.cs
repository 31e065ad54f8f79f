/*
 * Works on native structures through raw byte offsets: doubly linked lists of profile points,
 * lists of lines and texts, clothoid series, and field-by-field initialising, copying and clearing
 * of point records. Links are stored as 32-bit integers inside the nodes, so each list routine
 * reads and writes them with int casts. Several routines return 5100 as their status regardless of
 * input. The structs at the end give string and 3D point values their copy and destroy hooks.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using Microsoft.VisualC;

internal partial class Module1
{
	/// <summary>
	/// Reads each node's next link, 36 bytes in, before freeing the node, then empties the head. An
	/// empty list just returns 5100.
	/// </summary>
	internal static unsafe short BorrarPerfill(CPerfill* perfill, _PERFILL** inicio)
	{
		_PERFILL* perFill = *inicio;
		while (perFill != null)
		{
			_PERFILL* siguiente = (_PERFILL*)*(int*)((nint)perFill + 36);
			free(perFill);
			perFill = siguiente;
		}
		*inicio = null;
		return 5100;
	}
	
	/// <summary>
	/// Allocates a 40-byte node holding punto's three doubles and pk, with its previous (32) and
	/// next (36) links zeroed. An empty list takes it as head, and a null referencia means the last
	/// node. The node is appended after referencia only when referencia is last and insertar is
	/// false; otherwise it goes just before referencia, becoming the head if referencia was first.
	/// Example: in A-B with referencia null it follows B, or lands between A and B if insertar is
	/// true. Returns null if allocation fails.
	/// </summary>
	internal static unsafe _PERFILL* InsertarPuntoPerfill(CPerfill* perfill, _PERFILL** inicio, _PERFILL* referencia, [MarshalAs(UnmanagedType.U1)] bool insertar, double* punto, double pk)
	{
		_PERFILL* nuevo = (_PERFILL*)@new(40u);
		_PERFILL* resultado;
		if (nuevo == null)
		{
			resultado = null;
		}
		else
		{
			*(double*)nuevo = *punto;
			*(double*)((nint)nuevo + 8) = *(double*)((nint)punto + 8);
			*(double*)((nint)nuevo + 16) = *(double*)((nint)punto + 16);
			*(double*)((nint)nuevo + 24) = pk;
			*(int*)((nint)nuevo + 36) = 0;
			*(int*)((nint)nuevo + 32) = 0;
			if (*inicio == null)
			{
				*inicio = nuevo;
				resultado = nuevo;
			}
			else
			{
				if (referencia == null)
				{
					referencia = *inicio;
					while (*(int*)((nint)referencia + 36) != 0)
					{
						referencia = (_PERFILL*)*(int*)((nint)referencia + 36);
					}
				}
				if (*(int*)((nint)referencia + 36) == 0 & !insertar)
				{
					*(int*)((nint)referencia + 36) = (int)nuevo;
					*(int*)((nint)nuevo + 32) = (int)referencia;
					resultado = nuevo;
				}
				else
				{
					if (*(int*)((nint)referencia + 32) == 0)
					{
						*inicio = nuevo;
						*(int*)((nint)nuevo + 36) = (int)referencia;
						*(int*)((nint)referencia + 32) = (int)nuevo;
						resultado = nuevo;
					}
					else
					{
						_PERFILL* anterior = (_PERFILL*)*(int*)((nint)referencia + 32);
						*(int*)((nint)anterior + 36) = (int)nuevo;
						*(int*)((nint)nuevo + 32) = (int)anterior;
						*(int*)((nint)nuevo + 36) = (int)referencia;
						*(int*)((nint)referencia + 32) = (int)nuevo;
						resultado = nuevo;
					}
				}
			}
		}
		return resultado;
	}
	
	/// <summary>
	/// Unlinks punto, moving the head if punto was first, frees it and returns the node after it so
	/// a caller can keep walking. Returns null for an empty list, a null punto, or when punto was
	/// last. punto must belong to this list.
	/// </summary>
	internal static unsafe _PERFILL* BorrarPuntoPerfill(CPerfill* perfill, _PERFILL** inicio, _PERFILL* punto)
	{
		_PERFILL* resultado;
		if (*inicio == null | punto == null)
		{
			resultado = null;
		}
		else
		{
			_PERFILL* prevPF = (_PERFILL*)*(int*)((nint)punto + 32);
			_PERFILL* nextPF = (_PERFILL*)*(int*)((nint)punto + 36);
			if (prevPF == null)
			{
				*inicio = nextPF;
				if (nextPF != null)
				{
					*(int*)((nint)nextPF + 32) = 0;
				}
			}
			else
			{
				*(int*)((nint)prevPF + 36) = (int)nextPF;
				if (nextPF != null)
				{
					*(int*)((nint)nextPF + 32) = (int)prevPF;
				}
			}
			free(punto);
			resultado = nextPF;
		}
		return resultado;
	}
	
	/// <summary>
	/// Sums six terms of an odd-power series in l, using 2AR as divisor, or 0.001 when that product
	/// is zero; l = 0 gives 0. Example: l = 10 and 2AR = 100 give 10 - 1 + 0.046 - 0.001, about
	/// 9.045.
	/// </summary>
	internal static unsafe double ClotoideX(CClotoide* clotoide, double l, double A, double R)
	{
		double num;
		if (l == 0.0)
		{
			num = 0.0;
		}
		else
		{
			double num2;
			if (2.0 * A * R == 0.0)
			{
				num2 = 1E-3;
			}
			else
			{
				num2 = 2.0 * A * R;
			}
			num = l - Math.Pow(l, 5.0) / (10.0 * Math.Pow(num2, 2.0)) + Math.Pow(l, 9.0) / (216.0 * Math.Pow(num2, 4.0)) - Math.Pow(l, 13.0) / (9360.0 * Math.Pow(num2, 6.0)) + Math.Pow(l, 17.0) / (685440.0 * Math.Pow(num2, 8.0)) - Math.Pow(l, 21.0) / (7.62048E+07 * Math.Pow(num2, 10.0));
		}
		return num;
	}
	
	/// <summary>
	/// Uses the same scheme with the companion series, starting at l^3 / (3 * 2AR); l = 0 gives 0.
	/// </summary>
	internal static unsafe double ClotoideY(CClotoide* clotoide, double l, double A, double R)
	{
		double num;
		if (l == 0.0)
		{
			num = 0.0;
		}
		else
		{
			double num2;
			if (2.0 * A * R == 0.0)
			{
				num2 = 1E-3;
			}
			else
			{
				num2 = 2.0 * A * R;
			}
			num = Math.Pow(l, 3.0) / (3.0 * num2) - Math.Pow(l, 7.0) / (42.0 * Math.Pow(num2, 3.0)) + Math.Pow(l, 11.0) / (1320.0 * Math.Pow(num2, 5.0)) - Math.Pow(l, 15.0) / (75600.0 * Math.Pow(num2, 7.0)) + Math.Pow(l, 19.0) / (6.89472E+06 * Math.Pow(num2, 9.0)) - Math.Pow(l, 23.0) / (9.180864E+08 * Math.Pow(num2, 11.0));
		}
		return num;
	}
	
	/// <summary>
	/// Takes absolute values of l and A, gets x and y from the two series with R set to l, and
	/// computes tau = l / (2A) radians, replaced by 1e-6 when zero so the sine and tangent
	/// divisions stay finite. From these it derives xm, retranqueo and both tangents, then converts
	/// tau to gon by multiplying by 200 / pi, since Acos(0) * 2 is pi. Example: l = 100 and A = 200
	/// give 0.25 rad, about 15.92 gon. Always returns true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DatosClotoide(CClotoide* clotoide, double l, double A, double* x, double* y, double* tau, double* xm, double* retranqueo, double* tangenteCorta, double* tangenteLarga)
	{
		A = Math.Abs(A);
		l = Math.Abs(l);
		double num;
		if (A * l == 0.0)
		{
			num = 1E-4;
		}
		else
		{
			num = Math.Sqrt(A * l);
		}
		*x = ClotoideX(clotoide, l, A, l);
		*y = ClotoideY(clotoide, l, A, l);
		*tau = 0.5 * l / num * l / num;
		if (*tau == 0.0)
		{
			*tau = 1E-06;
		}
		*xm = *x - A * Math.Sin(*tau);
		*retranqueo = *y + A * (Math.Cos(*tau) - 1.0);
		*tangenteCorta = *y / Math.Sin(*tau);
		*tangenteLarga = *x - *y / Math.Tan(*tau);
		*tau = *tau * (200.0 / (Math.Acos(0.0) * 2.0));
		return true;
	}
	
	/// <summary>
	/// Zeroes two flag bytes, nine doubles and two ints, sets the doubles at 88 and 96 to -1, and
	/// returns 5100.
	/// </summary>
	internal static unsafe short InicializarPlanta(Planta* planta)
	{
		*(sbyte*)((nint)planta + 8) = 0;
		*(sbyte*)((nint)planta + 9) = 0;
		*(double*)((nint)planta + 32) = 0.0;
		*(double*)((nint)planta + 24) = 0.0;
		*(double*)((nint)planta + 16) = 0.0;
		*(double*)((nint)planta + 56) = 0.0;
		*(double*)((nint)planta + 48) = 0.0;
		*(double*)((nint)planta + 40) = 0.0;
		*(double*)((nint)planta + 80) = 0.0;
		*(double*)((nint)planta + 72) = 0.0;
		*(double*)((nint)planta + 64) = 0.0;
		*(double*)((nint)planta + 96) = -1.0;
		*(double*)((nint)planta + 88) = -1.0;
		*(int*)((nint)planta + 108) = 0;
		*(int*)((nint)planta + 104) = 0;
		return 5100;
	}
	
	/// <summary>
	/// Copies fields one by one rather than the whole record. Three zero-terminated strings at
	/// offsets 48, 63 and 168 are copied byte by byte, terminator included, and copying stops only
	/// at that terminator, so each source string must end within its field. Returns destino.
	/// </summary>
	internal static unsafe CPunto* CopiarPunto(CPunto* destino, CPunto* origen)
	{
		*(uint*)((nint)destino + 44) = *(uint*)((nint)origen + 44);
		*(byte*)((nint)destino + 24) = *(byte*)((nint)origen + 24);
		*(byte*)((nint)destino + 41) = *(byte*)((nint)origen + 41);
		*(double*)((nint)destino + 16) = *(double*)((nint)origen + 16);
		*(double*)((nint)destino + 32) = *(double*)((nint)origen + 32);
		*(bool*)((nint)destino + 40) = *(bool*)((nint)origen + 40);
		*(bool*)((nint)destino + 104) = *(bool*)((nint)origen + 104);
		*(double*)((nint)destino + 112) = *(double*)((nint)origen + 112);
		*(uint*)((nint)destino + 120) = *(uint*)((nint)origen + 120);
		*(bool*)((nint)destino + 124) = *(bool*)((nint)origen + 124);
		*(double*)((nint)destino + 152) = *(double*)((nint)origen + 152);
		*(byte*)((nint)destino + 160) = *(byte*)((nint)origen + 160);
		*(uint*)((nint)destino + 164) = *(uint*)((nint)origen + 164);
		*(bool*)((nint)destino + 248) = *(bool*)((nint)origen + 248);
		*(double*)((nint)destino + 256) = *(double*)((nint)origen + 256);
		*(uint*)((nint)destino + 264) = *(uint*)((nint)origen + 264);
		*(bool*)((nint)destino + 8) = *(bool*)((nint)origen + 8);
		CPunto* ptr = (CPunto*)((nint)destino + 48);
		CPunto* ptr2 = (CPunto*)((nint)origen + 48);
		sbyte b;
		do
		{
			b = *(sbyte*)ptr2;
			*(sbyte*)ptr = b;
			ptr2 = (CPunto*)((nint)ptr2 + 1);
			ptr = (CPunto*)((nint)ptr + 1);
		}
		while (b != 0);
		CPunto* ptr3 = (CPunto*)((nint)destino + 63);
		CPunto* ptr4 = (CPunto*)((nint)origen + 63);
		sbyte b2;
		do
		{
			b2 = *(sbyte*)ptr4;
			*(sbyte*)ptr3 = b2;
			ptr4 = (CPunto*)((nint)ptr4 + 1);
			ptr3 = (CPunto*)((nint)ptr3 + 1);
		}
		while (b2 != 0);
		CPunto* ptr5 = (CPunto*)((nint)destino + 168);
		CPunto* ptr6 = (CPunto*)((nint)origen + 168);
		sbyte b3;
		do
		{
			b3 = *(sbyte*)ptr6;
			*(sbyte*)ptr5 = b3;
			ptr6 = (CPunto*)((nint)ptr6 + 1);
			ptr5 = (CPunto*)((nint)ptr5 + 1);
		}
		while (b3 != 0);
		*(double*)((nint)destino + 80 + 0 * 8) = *(double*)((nint)origen + 80 + 0 * 8);
		*(double*)((nint)destino + 80 + 1 * 8) = *(double*)((nint)origen + 80 + 1 * 8);
		*(double*)((nint)destino + 128 + 0 * 8) = *(double*)((nint)origen + 128 + 0 * 8);
		*(double*)((nint)destino + 128 + 1 * 8) = *(double*)((nint)origen + 128 + 1 * 8);
		*(double*)((nint)destino + 224 + 0 * 8) = *(double*)((nint)origen + 224 + 0 * 8);
		*(double*)((nint)destino + 224 + 1 * 8) = *(double*)((nint)origen + 224 + 1 * 8);
		return destino;
	}
	
	internal static unsafe void Clear_Punto(CPunto* punto)
	{
		// Zeroes all 272 bytes of the record.
		for (int i = 0; i < 272; i++)
		{
			*(byte*)((nint)punto + i) = 0;
		}
	}
	
	internal static unsafe void DestruirPunto(CPunto* punto)
	{
		// Only clears the record; nothing is freed.
		Clear_Punto(punto);
	}
	
	/// <summary>
	/// Follows the same pattern as BorrarPerfill, with the next link 32 bytes in.
	/// </summary>
	internal static unsafe short BorrarLineas(CLineas* lineas, _LINEASS** inicio)
	{
		_LINEASS* lINEASS = *inicio;
		while (lINEASS != null)
		{
			_LINEASS* siguiente = (_LINEASS*)*(int*)((nint)lINEASS + 32);
			free(lINEASS);
			lINEASS = siguiente;
		}
		*inicio = null;
		return 5100;
	}
	
	/// <summary>
	/// Walks the next links 588 bytes in, releasing each node with delete rather than free, then
	/// empties the head.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool BorrarTextos(CTexto* texto, _TEXTO** inicio)
	{
		_TEXTO* actual = *inicio;
		while (actual != null)
		{
			_TEXTO* siguiente = (_TEXTO*)*(int*)((nint)actual + 588);
			delete(actual);
			actual = siguiente;
		}
		*inicio = null;
		return true;
	}
	
	/// <summary>
	/// Follows next links to the last text, returning null for an empty list.
	/// </summary>
	internal static unsafe _TEXTO* UltimoTexto(CTexto* texto, _TEXTO* inicio)
	{
		_TEXTO* resultado;
		if (inicio == null)
		{
			resultado = null;
		}
		else
		{
			_TEXTO* ptr = inicio;
			while (*(int*)((nint)ptr + 588) != 0)
			{
				ptr = (_TEXTO*)*(int*)((nint)ptr + 588);
			}
			resultado = ptr;
		}
		return resultado;
	}
	
	internal static unsafe CRuntimeClass* GetThisClass()
	{
		return ClaseBase();
	}
	
	internal static unsafe AFX_MSGMAP* GetMessageMap(CInternet* internet)
	{
		return MapaMensajesBase();
	}
}
namespace ATL
{
	[StructLayout(LayoutKind.Sequential, Size=4)]
	[NativeCppClass]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	public struct CStringT
	{
		/// <summary>
		/// Copy and destroy hooks that forward to Module1's string routines.
		/// </summary>
		[SpecialName]
		public unsafe static void MarshalCopy(CStringT* destino, CStringT* origen)
		{
			Module1.CopiarString(destino, origen);
		}
	
		[SpecialName]
		public unsafe static void MarshalDestroy(CStringT* cadena)
		{
			Module1.DestruirString(cadena);
		}
	}
}
[StructLayout(LayoutKind.Sequential, Size=24)]
[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(64)]
internal struct AcGePoint3d
{
	/// <summary>
	/// Copies the three doubles that make up the 24-byte point.
	/// </summary>
	[SpecialName]
	public unsafe static void MarshalCopy(AcGePoint3d* destino, AcGePoint3d* origen)
	{
		*(double*)destino = *(double*)origen;
		*(double*)((nint)destino + 8) = *(double*)((nint)origen + 8);
		*(double*)((nint)destino + 16) = *(double*)((nint)origen + 16);
	}
}
