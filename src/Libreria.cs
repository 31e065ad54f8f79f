/*
 * Maintains the in-memory route data of a CLibreriaMimefen instance through raw byte offsets. The
 * data is a doubly linked list of _RUTA nodes whose head sits at library offset 552, and each
 * route owns a trackpoint list (head at 13464) and a waypoint list (head at 13468). Links are
 * stored as 32-bit ints: next at 13472/6880/216 and previous at 13476/6884/220 for routes,
 * waypoints and trackpoints. Lookups walk these chains by index, by identity or by nearest
 * distance, measured through Distancia with the CGeometria object embedded at library offset 1248.
 * Insert and delete helpers keep both link directions and the head consistent, while other helpers
 * cycle, count and compact fixed arrays of 512-byte text slots and convert UTF-16 text between
 * code pages.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Follows the next link at offset 13472 until it is null and returns that final route. A null
	/// first gives null, and a single-node list returns first itself.
	/// </summary>
	internal static unsafe _RUTA* Ultimo(CLibreriaMimefen* library, _RUTA* first)
	{
		if (first == null)
		{
			return null;
		}
		_RUTA* last = first;
		_RUTA* next = (_RUTA*)*(int*)((byte*)first + 13472);
		while (next != null)
		{
			last = next;
			next = (_RUTA*)*(int*)((byte*)last + 13472);
		}
		return last;
	}

	/// <summary>
	/// Same tail walk for waypoints, using the next link at offset 6880.
	/// </summary>
	internal static unsafe _WAYPOINT* Ultimo(CLibreriaMimefen* library, _WAYPOINT* first)
	{
		if (first == null)
		{
			return null;
		}
		_WAYPOINT* last = first;
		_WAYPOINT* next = (_WAYPOINT*)*(int*)((byte*)first + 6880);
		while (next != null)
		{
			last = next;
			next = (_WAYPOINT*)*(int*)((byte*)last + 6880);
		}
		return last;
	}

	/// <summary>
	/// Same tail walk for trackpoints, using the next link at offset 216; TrackPointEnPk uses it as
	/// its fallback when the requested distance lies beyond the track.
	/// </summary>
	internal static unsafe _TRACKPOINT* Ultimo(CLibreriaMimefen* library, _TRACKPOINT* first)
	{
		if (first == null)
		{
			return null;
		}
		_TRACKPOINT* last = first;
		_TRACKPOINT* next = (_TRACKPOINT*)*(int*)((byte*)first + 216);
		while (next != null)
		{
			last = next;
			next = (_TRACKPOINT*)*(int*)((byte*)last + 216);
		}
		return last;
	}

	/// <summary>
	/// Frees every trackpoint reachable from *head, reading each next link before the node is
	/// freed, then writes 0 into the head so the owner sees an empty list. Returns true in every
	/// case, including an already empty list.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool BorrarLista(CLibreriaMimefen* library, _TRACKPOINT** head)
	{
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)head;
		while (point != null)
		{
			_TRACKPOINT* next = (_TRACKPOINT*)*(int*)((byte*)point + 216);
			free(point);
			point = next;
		}
		*(int*)head = 0;
		return true;
	}

	/// <summary>
	/// Waypoint counterpart of the list release above: it reads next at offset 6880 before each
	/// free and clears the head.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool BorrarLista(CLibreriaMimefen* library, _WAYPOINT** head)
	{
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)head;
		while (waypoint != null)
		{
			_WAYPOINT* next = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
			free(waypoint);
			waypoint = next;
		}
		*(int*)head = 0;
		return true;
	}

	/// <summary>
	/// Allocates a 6888-byte waypoint, links it into the list at *head and returns it, or null if
	/// allocation fails. When origen is given, only its first 6880 bytes are copied, stopping short
	/// of the link words at 6880 and 6884 so the source's neighbours are not carried over. With
	/// insertar true the node goes before referencia, otherwise after it; a null referencia means
	/// after the current tail. Example: with A&lt;-&gt;B, referencia B and insertar false, the
	/// result is A&lt;-&gt;B&lt;-&gt;new.
	/// </summary>
	internal static unsafe _WAYPOINT* InsertarWayPoint(CLibreriaMimefen* library, _WAYPOINT** head, _WAYPOINT* referencia, [MarshalAs(UnmanagedType.U1)] bool insertar, [MarshalAs(UnmanagedType.U1)] bool seleccionado, _WAYPOINT* origen)
	{
		_WAYPOINT* nuevo = (_WAYPOINT*)@new(6888u);
		if (nuevo == null)
		{
			return null;
		}
		if (origen != null)
		{
			for (int index = 0; index < 6880; index++)
			{
				*((byte*)nuevo + index) = *((byte*)origen + index);
			}
		}
		*(int*)((byte*)nuevo + 6156) = seleccionado ? 1 : 0;
		// An empty list makes the new node the head, and the method returns straight away without
		// consulting referencia.
		if (*(int*)head == 0)
		{
			*(int*)head = (int)nuevo;
			return nuevo;
		}
		if (referencia == null)
		{
			referencia = Ultimo(library, (_WAYPOINT*)*(int*)head);
		}
		_WAYPOINT* next = (_WAYPOINT*)*(int*)((byte*)referencia + 6880);
		if (insertar)
		{
			// Insert-before path: a null previous means referencia was the head, so the head word
			// is redirected to the new node; otherwise previous's next link is.
			_WAYPOINT* previous = (_WAYPOINT*)*(int*)((byte*)referencia + 6884);
			if (previous == null)
			{
				*(int*)head = (int)nuevo;
			}
			else
			{
				*(int*)((byte*)previous + 6880) = (int)nuevo;
			}
			*(int*)((byte*)nuevo + 6884) = (int)previous;
			*(int*)((byte*)nuevo + 6880) = (int)referencia;
			*(int*)((byte*)referencia + 6884) = (int)nuevo;
			return nuevo;
		}
		*(int*)((byte*)referencia + 6880) = (int)nuevo;
		*(int*)((byte*)nuevo + 6884) = (int)referencia;
		*(int*)((byte*)nuevo + 6880) = (int)next;
		// When appending after the tail, next is null and there is no back link to patch.
		if (next != null)
		{
			*(int*)((byte*)next + 6884) = (int)nuevo;
		}
		return nuevo;
	}

	/// <summary>
	/// Scans every route whose byte at offset 13432 is nonzero and returns, as an int, the address
	/// of the trackpoint closest to (lng, lat), or 0 if there is none. XYZ picks the coordinate
	/// pair at point offset 8 instead of offset 32. The starting minimum of 1E+08 excludes points
	/// at that distance or farther, and ties keep the earliest point.
	/// </summary>
	internal static unsafe int TrackPointCercano(CLibreriaMimefen* library, double lng, double lat, [MarshalAs(UnmanagedType.U1)] bool XYZ)
	{
		double minimum = 1E+08;
		_TRACKPOINT* nearest = null;
		double* punto = stackalloc double[2];
		punto[0] = lng;
		punto[1] = lat;
		_RUTA* route = (_RUTA*)*(int*)((byte*)library + 552);
		CGeometria* geometry = (CGeometria*)((byte*)library + 1248);
		while (route != null)
		{
			if (*((byte*)route + 13432) != 0)
			{
				_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)route + 13464);
				while (point != null)
				{
					double* coordinates = XYZ ? (double*)((byte*)point + 8) : (double*)((byte*)point + 32);
					double distance = Distancia(geometry, coordinates, punto);
					if (distance < minimum)
					{
						nearest = point;
						minimum = distance;
					}
					point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
				}
			}
			route = (_RUTA*)*(int*)((byte*)route + 13472);
		}
		return (int)nearest;
	}

	/// <summary>
	/// Unlinks route from the list at *head, frees its trackpoint and waypoint lists and then the
	/// route, and returns the following route so a caller walking the list can continue. A null
	/// previous link is taken to mean route is the head. With an empty list or a null route, it
	/// returns null and changes nothing.
	/// </summary>
	internal static unsafe _RUTA* BorrarNodo(CLibreriaMimefen* library, _RUTA** head, _RUTA* route)
	{
		if (*(int*)head != 0 && route != null)
		{
			_RUTA* previous = (_RUTA*)*(int*)((byte*)route + 13476);
			_RUTA* next = (_RUTA*)*(int*)((byte*)route + 13472);
			if (previous == null)
			{
				*(int*)head = (int)next;
				if (next != null)
				{
					*(int*)((byte*)next + 13476) = 0;
				}
			}
			else
			{
				*(int*)((byte*)previous + 13472) = (int)next;
				if (next != null)
				{
					*(int*)((byte*)next + 13476) = (int)previous;
				}
			}
			// The child lists are released before free(route) because their head words live inside
			// the route block.
			BorrarLista(library, (_TRACKPOINT**)((byte*)route + 13464));
			BorrarLista(library, (_WAYPOINT**)((byte*)route + 13468));
			free(route);
			return next;
		}
		return null;
	}

	/// <summary>
	/// Waypoint version of the unlink-and-free above, with next at 6880 and previous at 6884; only
	/// the node itself is freed.
	/// </summary>
	internal static unsafe _WAYPOINT* BorrarNodo(CLibreriaMimefen* library, _WAYPOINT** head, _WAYPOINT* waypoint)
	{
		if (*(int*)head != 0 && waypoint != null)
		{
			_WAYPOINT* previous = (_WAYPOINT*)*(int*)((byte*)waypoint + 6884);
			_WAYPOINT* next = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
			if (previous == null)
			{
				*(int*)head = (int)next;
				if (next != null)
				{
					*(int*)((byte*)next + 6884) = 0;
				}
			}
			else
			{
				*(int*)((byte*)previous + 6880) = (int)next;
				if (next != null)
				{
					*(int*)((byte*)next + 6884) = (int)previous;
				}
			}
			free(waypoint);
			return next;
		}
		return null;
	}

	/// <summary>
	/// Trackpoint version of the unlink-and-free, with next at 216 and previous at 220.
	/// </summary>
	internal static unsafe _TRACKPOINT* BorrarNodo(CLibreriaMimefen* library, _TRACKPOINT** head, _TRACKPOINT* point)
	{
		if (*(int*)head != 0 && point != null)
		{
			_TRACKPOINT* previous = (_TRACKPOINT*)*(int*)((byte*)point + 220);
			_TRACKPOINT* next = (_TRACKPOINT*)*(int*)((byte*)point + 216);
			if (previous == null)
			{
				*(int*)head = (int)next;
				if (next != null)
				{
					*(int*)((byte*)next + 220) = 0;
				}
			}
			else
			{
				*(int*)((byte*)previous + 216) = (int)next;
				if (next != null)
				{
					*(int*)((byte*)next + 220) = (int)previous;
				}
			}
			free(point);
			return next;
		}
		return null;
	}

	/// <summary>
	/// Finds the trackpoint of Rtr nearest to the waypoint position at offset 6160. It copies two
	/// null-terminated UTF-16 strings from that point (offsets 56 and 116) into the waypoint
	/// (offsets 6720 and 6780), terminators included. Returns false and copies nothing when the
	/// route has no trackpoints.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CopiarFechaCercana(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* Wtr)
	{
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)Rtr + 13464);
		_TRACKPOINT* closest = null;
		double minimum = 1E+09;
		CGeometria* geometry = (CGeometria*)((byte*)library + 1248);
		double* position = (double*)((byte*)Wtr + 6160);
		while (point != null)
		{
			double distance = Distancia(geometry, position, (double*)((byte*)point + 8));
			if (distance < minimum)
			{
				minimum = distance;
				closest = point;
			}
			point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
		}
		if (closest == null)
		{
			return false;
		}
		short* source = (short*)((byte*)closest + 56);
		short* target = (short*)((byte*)Wtr + 6720);
		short character;
		do
		{
			character = *source++;
			*target++ = character;
		}
		while (character != 0);
		source = (short*)((byte*)closest + 116);
		target = (short*)((byte*)Wtr + 6780);
		do
		{
			character = *source++;
			*target++ = character;
		}
		while (character != 0);
		return true;
	}

	/// <summary>
	/// Returns the zero-based position of _Ltr in the library's route list by pointer identity, or
	/// -1 if it is absent. Example: for R0-&gt;R1-&gt;R2 with _Ltr = R2, it returns 2.
	/// </summary>
	internal static unsafe int IndiceRuta(CLibreriaMimefen* library, _RUTA* _Ltr)
	{
		_RUTA* route = (_RUTA*)*(int*)((byte*)library + 552);
		int index = 0;
		while (route != null)
		{
			if (route == _Ltr)
			{
				return index;
			}
			route = (_RUTA*)*(int*)((byte*)route + 13472);
			index++;
		}
		return -1;
	}

	/// <summary>
	/// Walks _indice steps from the head of the route list. Index 0 returns the head. An index past
	/// the end, or a negative one (which never matches the counter), returns null once the list
	/// runs out, and an empty list gives null.
	/// </summary>
	internal static unsafe _RUTA* DameRuta(CLibreriaMimefen* library, int _indice)
	{
		_RUTA* route = (_RUTA*)*(int*)((byte*)library + 552);
		int index = 0;
		if (route != null)
		{
			while (index != _indice)
			{
				route = (_RUTA*)*(int*)((byte*)route + 13472);
				index++;
				if (route == null)
				{
					break;
				}
			}
		}
		return route;
	}

	/// <summary>
	/// Same index walk over the route's trackpoint list; a null route, an empty list or an
	/// out-of-range index gives null.
	/// </summary>
	internal static unsafe _TRACKPOINT* DameTrackPoint(CLibreriaMimefen* library, _RUTA* route, int indice)
	{
		if (route == null)
		{
			return null;
		}
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)route + 13464);
		int index = 0;
		if (point != null)
		{
			while (index != indice)
			{
				index++;
				point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
				if (point == null)
				{
					break;
				}
			}
		}
		return point;
	}

	/// <summary>
	/// Gives the zero-based position of _Mtr in Ltr's trackpoint list by pointer identity, or -1
	/// when _Mtr is null or absent. Ltr's head is read directly, so Ltr must not be null.
	/// </summary>
	internal static unsafe int IndiceTrackPoint(CLibreriaMimefen* library, _RUTA* Ltr, _TRACKPOINT* _Mtr)
	{
		if (_Mtr == null)
		{
			return -1;
		}
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)Ltr + 13464);
		int index = 0;
		while (point != null)
		{
			if (point == _Mtr)
			{
				return index;
			}
			index++;
			point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
		}
		return -1;
	}

	/// <summary>
	/// Waypoint counterpart of DameTrackPoint, walking the list headed at route offset 13468.
	/// </summary>
	internal static unsafe _WAYPOINT* DameWayPoint(CLibreriaMimefen* library, _RUTA* route, int indice)
	{
		if (route == null)
		{
			return null;
		}
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)route + 13468);
		int index = 0;
		if (waypoint != null)
		{
			while (index != indice)
			{
				index++;
				waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
				if (waypoint == null)
				{
					break;
				}
			}
		}
		return waypoint;
	}

	/// <summary>
	/// Waypoint counterpart of IndiceTrackPoint, walking the same list as DameWayPoint.
	/// </summary>
	internal static unsafe int IndiceWayPoint(CLibreriaMimefen* library, _RUTA* Ltr, _WAYPOINT* _Mtr)
	{
		if (_Mtr == null)
		{
			return -1;
		}
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)Ltr + 13468);
		int index = 0;
		while (waypoint != null)
		{
			if (waypoint == _Mtr)
			{
				return index;
			}
			index++;
			waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
		}
		return -1;
	}

	/// <summary>
	/// Returns the largest int stored at offset 0 of Rtr's waypoints. The sentinel -10000000
	/// doubles as the empty result: with no waypoints, or no value above it, the method returns 0.
	/// Example: values 3, 7, 5 give 7.
	/// </summary>
	internal static unsafe int MaximoNumeroWayPoint(CLibreriaMimefen* library, _RUTA* Rtr)
	{
		int maximum = -10000000;
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)Rtr + 13468);
		while (waypoint != null)
		{
			int value = *(int*)waypoint;
			if (maximum < value)
			{
				maximum = value;
			}
			waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
		}
		if (maximum == -10000000)
		{
			return 0;
		}
		return maximum;
	}

	/// <summary>
	/// Same maximum, taken over the int at offset 0 of every route in the library list; an empty
	/// list gives 0.
	/// </summary>
	internal static unsafe int MaximoNumeroRuta(CLibreriaMimefen* library)
	{
		int maximum = -10000000;
		_RUTA* route = (_RUTA*)*(int*)((byte*)library + 552);
		while (route != null)
		{
			int value = *(int*)route;
			if (maximum < value)
			{
				maximum = value;
			}
			route = (_RUTA*)*(int*)((byte*)route + 13472);
		}
		if (maximum == -10000000)
		{
			return 0;
		}
		return maximum;
	}

	/// <summary>
	/// Moves the active index forward or backward within an array of 512-byte slots, where a slot
	/// is used when its first UTF-16 unit is nonzero. Exactly one of Rtr or Wtr must be non-null.
	/// Routes have 20 slots from offset 3180 with the index at 13420; waypoints have 10 slots from
	/// 1032 with the index at 6152. Returns false for other combinations, an empty current slot, or
	/// no other reachable slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CambiarFotoActiva(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* Wtr, [MarshalAs(UnmanagedType.U1)] bool siguiente)
	{
		if (Rtr != null && Wtr == null)
		{
			int active = *(int*)((byte*)Rtr + 13420);
			byte* entry = (byte*)Rtr + active * 512;
			if (*(ushort*)(entry + 3180) == 0)
			{
				return false;
			}
			if (siguiente)
			{
				// Going forward advances while the next slot (offset 3692 relative to the current
				// slot) is used and slot 20 is not reached; otherwise it wraps to slot 0 if that
				// slot is used. Example: with slots 0-2 used, active 2 wraps to 0.
				int next = active + 1;
				if (next != 20 && *(ushort*)(entry + 3692) != 0)
				{
					*(int*)((byte*)Rtr + 13420) = next;
				}
				else
				{
					if (*(ushort*)((byte*)Rtr + 3180) == 0)
					{
						return false;
					}
					*(int*)((byte*)Rtr + 13420) = 0;
				}
				return true;
			}
			// Going backward from slot 0 wraps to the highest used slot, scanning down from slot
			// 19 at offset 12908. The scan stops at 1, so when only slot 0 is used the result is
			// false and the index stays 0.
			if (active == 0)
			{
				int last = 19;
				byte* lastEntry = (byte*)Rtr + 12908;
				while (*(ushort*)lastEntry == 0)
				{
					last--;
					lastEntry -= 512;
					if (last == 0)
					{
						break;
					}
				}
				if (last == 0)
				{
					return false;
				}
				*(int*)((byte*)Rtr + 13420) = last;
			}
			else
			{
				*(int*)((byte*)Rtr + 13420) = active - 1;
			}
			return true;
		}
		// Waypoint branch, with the same logic over 10 slots: the next slot is at 1544 and the
		// last slot (9) is at 5640.
		if (Rtr == null && Wtr != null)
		{
			int active = *(int*)((byte*)Wtr + 6152);
			byte* entry = (byte*)Wtr + active * 512;
			if (*(ushort*)(entry + 1032) == 0)
			{
				return false;
			}
			if (siguiente)
			{
				int next = active + 1;
				if (next != 10 && *(ushort*)(entry + 1544) != 0)
				{
					*(int*)((byte*)Wtr + 6152) = next;
				}
				else
				{
					if (*(ushort*)((byte*)Wtr + 1032) == 0)
					{
						return false;
					}
					*(int*)((byte*)Wtr + 6152) = 0;
				}
				return true;
			}
			if (active == 0)
			{
				int last = 9;
				byte* lastEntry = (byte*)Wtr + 5640;
				while (*(ushort*)lastEntry == 0)
				{
					last--;
					lastEntry -= 512;
					if (last == 0)
					{
						break;
					}
				}
				if (last == 0)
				{
					return false;
				}
				*(int*)((byte*)Wtr + 6152) = last;
			}
			else
			{
				*(int*)((byte*)Wtr + 6152) = active - 1;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts used slots on the route (up to 20 from offset 3180) plus those on each of its
	/// waypoints (up to 10 from offset 1032). Each count stops at the first empty slot, so a used
	/// slot after a gap is not counted. Example: 3 route slots plus waypoints with 2 and 0 give 5.
	/// </summary>
	internal static unsafe int ContarFotosRuta(CLibreriaMimefen* library, _RUTA* Rtr)
	{
		int count = 0;
		while (count < 20 && *(ushort*)((byte*)Rtr + 3180 + count * 512) != 0)
		{
			count++;
		}
		int total = count;
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)Rtr + 13468);
		while (waypoint != null)
		{
			count = 0;
			while (count < 10 && *(ushort*)((byte*)waypoint + 1032 + count * 512) != 0)
			{
				count++;
			}
			total = count + total;
			waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
		}
		return total;
	}

	/// <summary>
	/// Returns the used-slot count of one array: the waypoint's when Wtr is given, otherwise the
	/// route's, with the same stop at the first empty slot.
	/// </summary>
	internal static unsafe int ContarFotos(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* Wtr)
	{
		int count = 0;
		if (Wtr == null)
		{
			while (count < 20 && *(ushort*)((byte*)Rtr + 3180 + count * 512) != 0)
			{
				count++;
			}
			return count;
		}
		while (count < 10 && *(ushort*)((byte*)Wtr + 1032 + count * 512) != 0)
		{
			count++;
		}
		return count;
	}

	/// <summary>
	/// Turns a zero-based active index into a 1-based number across the route's slots followed by
	/// each waypoint's, in list order. Example: 3 route slots and 2 on the first waypoint, with
	/// _Wtr the second waypoint and fotoActiva 1, give 1+3+2+1 = 7. If _Wtr is not in the list,
	/// every waypoint's count is added.
	/// </summary>
	internal static unsafe int NumeroFoto(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* _Wtr, int fotoActiva)
	{
		if (_Wtr == null)
		{
			return fotoActiva + 1;
		}
		int count = ContarFotos(library, Rtr, null);
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)Rtr + 13468);
		if (waypoint != null)
		{
			while (waypoint != _Wtr)
			{
				count = ContarFotos(library, Rtr, waypoint) + count;
				waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
				if (waypoint == null)
				{
					break;
				}
			}
		}
		return fotoActiva + count + 1;
	}

	/// <summary>
	/// Removes the active slot of the route, or of the waypoint when Rtr is null, keeping used
	/// slots packed from 0. If the active slot is the last, it is cleared and the index drops by
	/// one. If the next slot is empty, the active slot is cleared and the index drops unless it is
	/// 0. Otherwise later strings shift down one place. Returns false only when both pointers are
	/// null.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool BorrarFotoActiva(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* Wtr)
	{
		if (Rtr != null)
		{
			int active = *(int*)((byte*)Rtr + 13420);
			if (active == 19)
			{
				*(short*)((byte*)Rtr + 12908) = 0;
				*(int*)((byte*)Rtr + 13420) = *(int*)((byte*)Rtr + 13420) - 1;
				return true;
			}
			byte* entry = (byte*)Rtr + active * 512;
			if (*(ushort*)(entry + 3692) == 0)
			{
				*(short*)(entry + 3180) = 0;
				active = *(int*)((byte*)Rtr + 13420);
				if (active != 0)
				{
					*(int*)((byte*)Rtr + 13420) = active - 1;
				}
				return true;
			}
			// Each copy includes the source terminator; clearing slot 19 afterwards removes the
			// duplicate left at the end, and the index stays on the slot now holding the next
			// string.
			for (int index = active; index < 19; index++)
			{
				short* source = (short*)((byte*)Rtr + 3180 + (index + 1) * 512);
				short* target = (short*)((byte*)Rtr + 3180 + index * 512);
				short character;
				do
				{
					character = *source++;
					*target++ = character;
				}
				while (character != 0);
			}
			*(short*)((byte*)Rtr + 12908) = 0;
			return true;
		}
		if (Wtr == null)
		{
			return false;
		}
		// Waypoint branch of the removal: 10 slots from offset 1032, with the index at 6152 and
		// the last slot at 5640.
		int selected = *(int*)((byte*)Wtr + 6152);
		if (selected == 9)
		{
			*(short*)((byte*)Wtr + 5640) = 0;
			*(int*)((byte*)Wtr + 6152) = *(int*)((byte*)Wtr + 6152) - 1;
			return true;
		}
		byte* photo = (byte*)Wtr + selected * 512;
		if (*(ushort*)(photo + 1544) == 0)
		{
			*(short*)(photo + 1032) = 0;
			int current = *(int*)((byte*)Wtr + 6152);
			if (current != 0)
			{
				*(int*)((byte*)Wtr + 6152) = current - 1;
			}
			return true;
		}
		for (int index = selected; index < 9; index++)
		{
			short* source = (short*)((byte*)Wtr + 1032 + (index + 1) * 512);
			short* target = (short*)((byte*)Wtr + 1032 + index * 512);
			short character;
			do
			{
				character = *source++;
				*target++ = character;
			}
			while (character != 0);
		}
		*(short*)((byte*)Wtr + 5640) = 0;
		return true;
	}

	/// <summary>
	/// Fills min[0..2] and max[0..2] with the bounding box of the route's trackpoints (x, y and z
	/// at offsets 8, 16 and 48) and waypoints (6160, 6168 and 6200). Each array needs room for
	/// three doubles. The ±1E+11 starting values give way to the first point. The result is false
	/// when min[0] is still 1E+11 (no points); a null Rtr returns false before the arrays are
	/// written.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool LimitesRuta(CLibreriaMimefen* library, _RUTA* Rtr, double* min, double* max)
	{
		if (Rtr == null)
		{
			return false;
		}
		max[2] = -1E+11;
		max[1] = -1E+11;
		max[0] = -1E+11;
		min[2] = 1E+11;
		min[1] = 1E+11;
		min[0] = 1E+11;
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)Rtr + 13464);
		while (point != null)
		{
			double x = *(double*)((byte*)point + 8);
			double y = *(double*)((byte*)point + 16);
			double z = *(double*)((byte*)point + 48);
			if (x < min[0])
			{
				min[0] = x;
			}
			if (y < min[1])
			{
				min[1] = y;
			}
			if (z < min[2])
			{
				min[2] = z;
			}
			if (x > max[0])
			{
				max[0] = x;
			}
			if (y > max[1])
			{
				max[1] = y;
			}
			if (z > max[2])
			{
				max[2] = z;
			}
			point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
		}
		_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)Rtr + 13468);
		while (waypoint != null)
		{
			double x = *(double*)((byte*)waypoint + 6160);
			double y = *(double*)((byte*)waypoint + 6168);
			double z = *(double*)((byte*)waypoint + 6200);
			if (x < min[0])
			{
				min[0] = x;
			}
			if (y < min[1])
			{
				min[1] = y;
			}
			if (z < min[2])
			{
				min[2] = z;
			}
			if (x > max[0])
			{
				max[0] = x;
			}
			if (y > max[1])
			{
				max[1] = y;
			}
			if (z > max[2])
			{
				max[2] = z;
			}
			waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
		}
		return min[0] != 1E+11;
	}

	/// <summary>
	/// Returns the trackpoint whose along-track distance from the first point is closest to dist;
	/// distance holds the cumulative length to the current point and previousDistance the length to
	/// its predecessor. Example: with cumulative 0, 100, 250 and dist 180, 80 is not under 70, so
	/// the 250 point wins, while dist 160 gives 60 &lt; 90 and the 100 point. Past the end it
	/// returns the last point, and an empty list gives null.
	/// </summary>
	internal static unsafe _TRACKPOINT* TrackPointEnPk(CLibreriaMimefen* library, _RUTA* Rtr, double dist)
	{
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)Rtr + 13464);
		double previousDistance = 0.0;
		double distance = 0.0;
		CGeometria* geometry = (CGeometria*)((byte*)library + 1248);
		while (point != null)
		{
			if (distance > dist || (distance + 0.001 > dist && distance - 0.001 < dist))
			{
				_TRACKPOINT* previous = (_TRACKPOINT*)*(int*)((byte*)point + 220);
				if (previous != null && dist - previousDistance < distance - dist)
				{
					point = previous;
				}
				return point;
			}
			_TRACKPOINT* next = (_TRACKPOINT*)*(int*)((byte*)point + 216);
			if (next != null)
			{
				previousDistance = distance;
				distance = Distancia(geometry, (double*)((byte*)point + 8), (double*)((byte*)next + 8)) + distance;
			}
			point = next;
		}
		return Ultimo(library, (_TRACKPOINT*)*(int*)((byte*)Rtr + 13464));
	}

	/// <summary>
	/// Returns the along-track distance of the trackpoint nearest to the waypoint position (offset
	/// 6160) and writes that point's elevation to *cota, taken from offset 24 when XYZ is set and
	/// from 48 otherwise. The cumulative sum is advanced only after the comparison, so
	/// nearestDistance is the length up to the chosen point itself. With no trackpoints, it returns
	/// 0 and leaves *cota at 0.
	/// </summary>
	internal static unsafe double PkWayPoint(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* Wtr, double* cota, [MarshalAs(UnmanagedType.U1)] bool XYZ)
	{
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)Rtr + 13464);
		double minimum = 1E+11;
		double nearestDistance = 0.0;
		double distance = 0.0;
		*cota = 0.0;
		CGeometria* geometry = (CGeometria*)((byte*)library + 1248);
		double* position = (double*)((byte*)Wtr + 6160);
		while (point != null)
		{
			double separation = Distancia(geometry, (double*)((byte*)point + 8), position);
			if (separation < minimum)
			{
				minimum = separation;
				nearestDistance = distance;
				double elevation;
				if (XYZ)
				{
					elevation = *(double*)((byte*)point + 24);
				}
				else
				{
					elevation = *(double*)((byte*)point + 48);
				}
				*cota = elevation;
			}
			_TRACKPOINT* next = (_TRACKPOINT*)*(int*)((byte*)point + 216);
			if (next != null)
			{
				distance = Distancia(geometry, (double*)((byte*)point + 8), (double*)((byte*)next + 8)) + distance;
			}
			point = next;
		}
		return nearestDistance;
	}

	/// <summary>
	/// Returns the largest int at route offset 13428 across the library's routes, or 0 when there
	/// are none or none exceeds -100000000.
	/// </summary>
	internal static unsafe int dfo(CLibreriaMimefen* library)
	{
		int maximum = -100000000;
		_RUTA* route = (_RUTA*)*(int*)((byte*)library + 552);
		while (route != null)
		{
			int value = *(int*)((byte*)route + 13428);
			if (maximum < value)
			{
				maximum = value;
			}
			route = (_RUTA*)*(int*)((byte*)route + 13472);
		}
		if (maximum == -100000000)
		{
			return 0;
		}
		return maximum;
	}

	/// <summary>
	/// Returns the largest int at offset 180 over the trackpoint chain starting at first, or 0 for
	/// a null start.
	/// </summary>
	internal static unsafe int MaximoNumeroTrackPoint(CLibreriaMimefen* library, _TRACKPOINT* first)
	{
		int maximum = -100000000;
		if (first == null)
		{
			return 0;
		}
		_TRACKPOINT* point = first;
		do
		{
			int value = *(int*)((byte*)point + 180);
			if (maximum < value)
			{
				maximum = value;
			}
			point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
		}
		while (point != null);
		if (maximum == -100000000)
		{
			maximum = 0;
		}
		return maximum;
	}

	/// <summary>
	/// Returns the largest int at offset 6844 over the waypoint chain starting at first, or 0 for a
	/// null start; CopiarWayPoints takes this as its first number.
	/// </summary>
	internal static unsafe int dfq(CLibreriaMimefen* library, _WAYPOINT* first)
	{
		int maximum = -100000000;
		if (first == null)
		{
			return 0;
		}
		_WAYPOINT* waypoint = first;
		do
		{
			int value = *(int*)((byte*)waypoint + 6844);
			if (maximum < value)
			{
				maximum = value;
			}
			waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
		}
		while (waypoint != null);
		if (maximum == -100000000)
		{
			maximum = 0;
		}
		return maximum;
	}

	/// <summary>
	/// Searches every route's waypoint list for the target pointer and returns the owning route, or
	/// null if no route holds it.
	/// </summary>
	internal static unsafe _RUTA* RutaDeWayPoint(CLibreriaMimefen* library, _WAYPOINT* target)
	{
		if (target == null)
		{
			return null;
		}
		_RUTA* route = (_RUTA*)*(int*)((byte*)library + 552);
		while (route != null)
		{
			_WAYPOINT* waypoint = (_WAYPOINT*)*(int*)((byte*)route + 13468);
			while (waypoint != null)
			{
				if (waypoint == target)
				{
					return route;
				}
				waypoint = (_WAYPOINT*)*(int*)((byte*)waypoint + 6880);
			}
			route = (_RUTA*)*(int*)((byte*)route + 13472);
		}
		return null;
	}

	/// <summary>
	/// Appends copies of each waypoint in the _Wtr chain to Rtr's list, skipping any whose x and y
	/// (offsets 6160, 6168) are both within 0.001 of a waypoint already there. Copies join the list
	/// as they are made, so repeats within _Wtr are skipped too. Each copy gets the int at offset 0
	/// set to a running number that starts from dfq's result.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CopiarWayPoints(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* _Wtr)
	{
		if (Rtr == null || _Wtr == null)
		{
			return false;
		}
		_WAYPOINT* added = null;
		int identifier = dfq(library, (_WAYPOINT*)*(int*)((byte*)Rtr + 13468));
		_WAYPOINT* candidate = _Wtr;
		do
		{
			bool duplicate = false;
			_WAYPOINT* existing = (_WAYPOINT*)*(int*)((byte*)Rtr + 13468);
			while (existing != null)
			{
				double candidateX = *(double*)((byte*)candidate + 6160);
				double candidateY = *(double*)((byte*)candidate + 6168);
				double existingX = *(double*)((byte*)existing + 6160);
				double existingY = *(double*)((byte*)existing + 6168);
				if (candidateX < existingX + 0.001 && candidateX > existingX - 0.001 && candidateY < existingY + 0.001 && candidateY > existingY - 0.001)
				{
					duplicate = true;
					break;
				}
				existing = (_WAYPOINT*)*(int*)((byte*)existing + 6880);
			}
			if (!duplicate)
			{
				// Passing the previous copy as the reference with insertar false keeps copies in
				// source order; the first call passes null, which appends after the current tail.
				added = InsertarWayPoint(library, (_WAYPOINT**)((byte*)Rtr + 13468), added, false, false, candidate);
				*(int*)added = identifier;
				identifier++;
			}
			candidate = (_WAYPOINT*)*(int*)((byte*)candidate + 6880);
		}
		while (candidate != null);
		return true;
	}

	/// <summary>
	/// Returns the value at offset 48 of the trackpoint nearest to the waypoint position, or 0.0
	/// when the route has no trackpoints.
	/// </summary>
	internal static unsafe double ElevacionWayPoint(CLibreriaMimefen* library, _RUTA* Rtr, _WAYPOINT* Wtr)
	{
		double minimum = 1E+12;
		_TRACKPOINT* closest = null;
		_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)Rtr + 13464);
		CGeometria* geometry = (CGeometria*)((byte*)library + 1248);
		double* position = (double*)((byte*)Wtr + 6160);
		while (point != null)
		{
			double distance = Distancia(geometry, (double*)((byte*)point + 8), position);
			if (distance < minimum)
			{
				minimum = distance;
				closest = point;
			}
			point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
		}
		if (closest == null)
		{
			return 0.0;
		}
		return *(double*)((byte*)closest + 48);
	}

	/// <summary>
	/// Works like TrackPointCercano but starts from inicio and takes the point as a double pair. It
	/// returns the route owning the nearest trackpoint, or null when no point is closer than 1E+08.
	/// </summary>
	internal static unsafe _RUTA* RutaMasCercana(CLibreriaMimefen* library, _RUTA* inicio, double* punto, [MarshalAs(UnmanagedType.U1)] bool XYZ)
	{
		double minimum = 1E+08;
		_RUTA* nearest = null;
		_RUTA* route = inicio;
		CGeometria* geometry = (CGeometria*)((byte*)library + 1248);
		while (route != null)
		{
			if (*((byte*)route + 13432) != 0)
			{
				_TRACKPOINT* point = (_TRACKPOINT*)*(int*)((byte*)route + 13464);
				while (point != null)
				{
					double* coordinates;
					if (XYZ)
					{
						coordinates = (double*)((byte*)point + 8);
					}
					else
					{
						coordinates = (double*)((byte*)point + 32);
					}
					double distance = Distancia(geometry, coordinates, punto);
					if (distance < minimum)
					{
						nearest = route;
						minimum = distance;
					}
					point = (_TRACKPOINT*)*(int*)((byte*)point + 216);
				}
			}
			route = (_RUTA*)*(int*)((byte*)route + 13472);
		}
		return nearest;
	}

	/// <summary>
	/// The converter's first word points at its buffer, and an inline buffer follows at offset 4.
	/// The first word is aimed at that inline buffer before conversion so AtlConvAllocMemory can
	/// keep using it for short strings.
	/// </summary>
	internal static unsafe ATL.CA2WEX* ConstruirCA2WEX(ATL.CA2WEX* converter, sbyte* psz, uint nCodePage)
	{
		*(int*)converter = (int)((byte*)converter + 4);
		IniciarCA2WEX(converter, psz, nCodePage);
		return converter;
	}

	/// <summary>
	/// Frees the buffer only when it no longer points at the inline storage at offset 4, that is,
	/// when it was allocated separately.
	/// </summary>
	internal static unsafe void DestruirCA2WEX(ATL.CA2WEX* converter)
	{
		char* buffer = (char*)*(int*)converter;
		if ((byte*)buffer != (byte*)converter + 4)
		{
			free(buffer);
		}
	}

	/// <summary>
	/// Returns the converted UTF-16 text, which is null when the input string was null.
	/// </summary>
	internal static unsafe char* TextoCA2WEX(ATL.CA2WEX* converter)
	{
		return (char*)*(int*)converter;
	}

	internal static unsafe ATL.CW2AEX* ConstruirCW2AEX(ATL.CW2AEX* converter, char* psz, uint nCodePage)
	{
		*(int*)converter = (int)((byte*)converter + 4);
		IniciarCW2AEX(converter, psz, nCodePage);
		return converter;
	}

	internal static unsafe void DestruirCW2AEX(ATL.CW2AEX* converter)
	{
		sbyte* buffer = (sbyte*)*(int*)converter;
		if ((byte*)buffer != (byte*)converter + 4)
		{
			free(buffer);
		}
	}

	internal static unsafe sbyte* TextoCW2AEX(ATL.CW2AEX* converter)
	{
		return (sbyte*)*(int*)converter;
	}

	/// <summary>
	/// Converts the ANSI string, terminator included, to UTF-16 in code page nCodePage, into a
	/// buffer of length units that stays inline when 128 units suffice. If the call fails with
	/// error 122 (ERROR_INSUFFICIENT_BUFFER), the exact size is queried with a null output, the
	/// buffer regrown and the conversion retried. Any other failure throws through
	/// AtlThrowLastWin32.
	/// </summary>
	internal static unsafe void IniciarCA2WEX(ATL.CA2WEX* converter, sbyte* psz, uint nCodePage)
	{
		if (psz == null)
		{
			*(int*)converter = 0;
			return;
		}
		int length = lstrlenA(psz) + 1;
		AtlConvAllocMemory((char**)converter, length, (char*)((byte*)converter + 4), 128);
		if (MultiByteToWideChar(nCodePage, 0u, psz, length, (char*)*(int*)converter, length) == 0)
		{
			if (GetLastError() == 122u)
			{
				int required = MultiByteToWideChar(nCodePage, 0u, psz, length, null, 0);
				AtlConvAllocMemory((char**)converter, required, (char*)((byte*)converter + 4), 128);
				if (MultiByteToWideChar(nCodePage, 0u, psz, length, (char*)*(int*)converter, required) != 0)
				{
					return;
				}
			}
			AtlThrowLastWin32();
		}
	}

	/// <summary>
	/// Performs the reverse conversion from UTF-16 to the given code page. The first attempt
	/// reserves four bytes per UTF-16 unit (length &lt;&lt; 2, so 10 units including the terminator
	/// give 40 bytes), followed by the same insufficient-buffer retry and throw path.
	/// </summary>
	internal static unsafe void IniciarCW2AEX(ATL.CW2AEX* converter, char* psz, uint nConvertCodePage)
	{
		if (psz == null)
		{
			*(int*)converter = 0;
			return;
		}
		int length = lstrlenW(psz) + 1;
		int size = length << 2;
		AtlConvAllocMemory((sbyte**)converter, size, (sbyte*)((byte*)converter + 4), 128);
		if (WideCharToMultiByte(nConvertCodePage, 0u, psz, length, (sbyte*)*(int*)converter, size, null, null) == 0)
		{
			if (GetLastError() == 122u)
			{
				size = WideCharToMultiByte(nConvertCodePage, 0u, psz, length, null, 0, null, null);
				AtlConvAllocMemory((sbyte**)converter, size, (sbyte*)((byte*)converter + 4), 128);
				if (WideCharToMultiByte(nConvertCodePage, 0u, psz, length, (sbyte*)*(int*)converter, size, null, null) != 0)
				{
					return;
				}
			}
			AtlThrowLastWin32();
		}
	}

	/// <summary>
	/// Reads the null-terminated UTF-16 string that starts offset bytes into the block.
	/// </summary>
	internal static unsafe string LeerTexto(void* bloque, int offset)
	{
		return new string((char*)((byte*)bloque + offset));
	}

	/// <summary>
	/// Writes texto as UTF-16 at offset bytes into the block, cut to maximo - 1 characters so text
	/// plus terminator fits in maximo units when maximo is at least 1. Example: maximo 4 and
	/// "hello" store "hel" plus a terminator. A null texto stores an empty string.
	/// </summary>
	internal static unsafe void EscribirTexto(void* bloque, int offset, string texto, int maximo)
	{
		char* destino = (char*)((byte*)bloque + offset);
		int index = 0;
		if (texto != null)
		{
			for (; index < texto.Length && index < maximo - 1; index++)
			{
				destino[index] = texto[index];
			}
		}
		destino[index] = '\0';
	}
}
