// Stand-in for the C runtime that Mimefen's native code called (operator new/delete,
// malloc/free, fgetc/feof/ferror, lstrlen, MultiByteToWideChar/WideCharToMultiByte,
// GetLastError). The native code keeps pointers in 32-bit ints, so every block comes
// from one heap mapped below 2 GiB (mmap with an address hint and MAP_FIXED_NOREPLACE).
// Blocks come zeroed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal partial class Module1
{
	[DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
	private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	private const long TamanoMonton = 0x20000000;
	private static long inicioMonton;
	private static long finMonton;
	private static long libreMonton;
	private static readonly Dictionary<int, SortedSet<long>> bloquesLibres = new Dictionary<int, SortedSet<long>>();
	private static readonly List<Stream> ficheros = new List<Stream>();
	private static readonly HashSet<int> ficherosFin = new HashSet<int>();
	private static readonly HashSet<int> ficherosError = new HashSet<int>();
	private static uint ultimoError;

	private static void ReservarMonton()
	{
		// PROT_READ|PROT_WRITE, MAP_PRIVATE|MAP_ANONYMOUS|MAP_FIXED_NOREPLACE (same values on x86-64 and arm64)
		for (long pista = 0x10000000; pista + TamanoMonton <= 0x80000000; pista += 0x8000000)
		{
			IntPtr p = mmap(new IntPtr(pista), new UIntPtr((ulong)TamanoMonton), 3, 0x2 | 0x20 | 0x100000, -1, IntPtr.Zero);
			long direccion = p.ToInt64();
			if (direccion == pista)
			{
				inicioMonton = libreMonton = direccion;
				finMonton = direccion + TamanoMonton;
				return;
			}
		}
		throw new OutOfMemoryException("no native heap below 2 GiB");
	}

	// Each block keeps its size in the 16 bytes before it. A freed block is handed out again, lowest
	// address first, so blocks of one size come in the order of their addresses.
	internal static unsafe void* @new(uint size)
	{
		lock (bloquesLibres)
		{
			if (inicioMonton == 0)
				ReservarMonton();
			int tamano = (int)((size + 15u) & ~15u);
			long bloque;
			SortedSet<long> libres;
			if (bloquesLibres.TryGetValue(tamano, out libres) && libres.Count > 0)
			{
				bloque = libres.Min;
				libres.Remove(bloque);
			}
			else
			{
				if (libreMonton + 16 + tamano > finMonton)
					return null;
				bloque = libreMonton + 16;
				libreMonton = bloque + tamano;
				*(int*)(bloque - 16) = tamano;
			}
			byte* datos = (byte*)bloque;
			for (int i = 0; i < tamano; i++)
				datos[i] = 0;
			return datos;
		}
	}

	internal static unsafe void free(void* p)
	{
		if (p == null)
			return;
		lock (bloquesLibres)
		{
			long bloque = (long)p;
			int tamano = *(int*)(bloque - 16);
			SortedSet<long> libres;
			if (!bloquesLibres.TryGetValue(tamano, out libres))
				bloquesLibres[tamano] = libres = new SortedSet<long>();
			libres.Add(bloque);
		}
	}

	internal static unsafe void delete(void* p) => free(p);

	internal static unsafe void* malloc(uint size) => @new(size);

	internal static unsafe void free(int p) => free((void*)p);

	/// <summary>
	/// Unlike C fopen, this takes no mode and always opens for reading. It returns a 1-based index
	/// into ficheros rather than a FILE pointer. A missing file throws instead of giving null.
	/// </summary>
	internal static unsafe int fopen(string nombre)
	{
		ficheros.Add(File.OpenRead(nombre));
		return ficheros.Count;
	}

	internal static int fclose(int fichero)
	{
		ficheros[fichero - 1].Dispose();
		return 0;
	}

	internal static int fgetc(int fichero)
	{
		try
		{
			int c = ficheros[fichero - 1].ReadByte();
			if (c < 0)
				ficherosFin.Add(fichero);
			return c;
		}
		catch (IOException)
		{
			ficherosError.Add(fichero);
			return -1;
		}
	}

	internal static int feof(int fichero) => ficherosFin.Contains(fichero) ? 1 : 0;

	internal static int ferror(int fichero) => ficherosError.Contains(fichero) ? 1 : 0;

	internal static unsafe int lstrlenA(sbyte* s)
	{
		int n = 0;
		if (s != null)
			while (s[n] != 0)
				n++;
		return n;
	}

	internal static unsafe int lstrlenW(char* s)
	{
		int n = 0;
		if (s != null)
			while (s[n] != 0)
				n++;
		return n;
	}

	internal static uint GetLastError() => ultimoError;

	/// <summary>
	/// Code page 0 gives Encoding.Default, which is UTF-8 on .NET Core, not the system ANSI code
	/// page that Windows uses for 0.
	/// </summary>
	private static Encoding Codificacion(uint codePage) => codePage == 0 ? Encoding.Default : Encoding.GetEncoding((int)codePage);

	internal static unsafe int MultiByteToWideChar(uint codePage, uint flags, sbyte* origen, int longitud, char* destino, int capacidad)
	{
		Encoding codificacion = Codificacion(codePage);
		if (longitud < 0)
			longitud = lstrlenA(origen) + 1;
		int necesarios = codificacion.GetCharCount((byte*)origen, longitud);
		if (capacidad == 0)
			return necesarios;
		if (necesarios > capacidad)
		{
			ultimoError = 122;
			return 0;
		}
		return codificacion.GetChars((byte*)origen, longitud, destino, capacidad);
	}

	/// <summary>
	/// Flags, porDefecto and usado are ignored here. Windows applies the flags, substitutes the
	/// default character and reports through usado whether it was used.
	/// </summary>
	internal static unsafe int WideCharToMultiByte(uint codePage, uint flags, char* origen, int longitud, sbyte* destino, int capacidad, sbyte* porDefecto, int* usado)
	{
		Encoding codificacion = Codificacion(codePage);
		if (longitud < 0)
			longitud = lstrlenW(origen) + 1;
		int necesarios = codificacion.GetByteCount(origen, longitud);
		if (capacidad == 0)
			return necesarios;
		if (necesarios > capacidad)
		{
			ultimoError = 122;
			return 0;
		}
		return codificacion.GetBytes(origen, longitud, (byte*)destino, capacidad);
	}
}
