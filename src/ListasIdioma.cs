/*
 * Manages native linked lists and arrays whose fields sit at fixed byte offsets, with every
 * pointer stored and read as a 32-bit int. For the lists it can free them, count them, find the
 * last node, unlink one node, reverse them and sort them. It also grows arrays by a set rule. It
 * reads a language file into a list of text and translation pairs that later translates Windows
 * Forms windows and the message dialog. A few geometry helpers sit alongside: a pseudo-azimuth, a
 * point-in-polygon test and lookups over a list of grids. The module-level fields ficheroIdioma
 * and idiomaLeido hold the loaded language file between calls.
 */
using System;

internal partial class Module1 {
    /// <summary>
    /// Frees each _LINEAS node, reading its next link at +24 before free because the node's memory
    /// can't be read afterwards. It then writes 0 into the caller's head so the head no longer
    /// points at freed memory. It returns true on every path, including an empty list where the
    /// loop never runs.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _LINEAS** line) {
        // The head is read through an int pointer, so these lists only hold addresses that fit in
        // 32 bits.
        _LINEAS* actual = (_LINEAS*)*(int*)line;
        while (actual != null) {
            _LINEAS* siguiente = (_LINEAS*)*(int*)((IntPtr)actual + 24);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// Same walk-and-free as the _LINEAS overload, but the next link of a _TRIANGULOS node is at
    /// +28. The caller's head ends as 0.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _TRIANGULOS** line) {
        _TRIANGULOS* actual = (_TRIANGULOS*)*(int*)line;
        while (actual != null) {
            _TRIANGULOS* siguiente = (_TRIANGULOS*)*(int*)((IntPtr)actual + 28);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// Frees a _HAZ list through its next link at +16, the same link OrdenarHaz uses. OrdenarHaz
    /// keeps the previous link at +20, which this walk ignores.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _HAZ** line) {
        _HAZ* actual = (_HAZ*)*(int*)line;
        while (actual != null) {
            _HAZ* siguiente = (_HAZ*)*(int*)((IntPtr)actual + 16);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// Each _HAZPUNTOS node keeps its next link at +4 and the head of a _HAZ list at +0. Passing
    /// the node itself as the _HAZ** frees that inner list and zeroes its slot before the node is
    /// freed. Inner lists must be freed first, or they become unreachable.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _HAZPUNTOS** line) {
        _HAZPUNTOS* actual = (_HAZPUNTOS*)*(int*)line;
        while (actual != null) {
            _HAZPUNTOS* siguiente = (_HAZPUNTOS*)*(int*)((IntPtr)actual + 4);
            BorrarLista(mdt, (_HAZ**)actual);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// A _LINEASROTURA node owns a _LINEAS list whose head sits at +260, and its next link is at
    /// +264. The inner list is freed through the _LINEAS overload before the node itself is freed.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _LINEASROTURA** line) {
        _LINEASROTURA* actual = (_LINEASROTURA*)*(int*)line;
        while (actual != null) {
            _LINEASROTURA* siguiente = (_LINEASROTURA*)*(int*)((IntPtr)actual + 264);
            BorrarLista(mdt, (_LINEAS**)((IntPtr)actual + 260));
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// A _CONTORNOS node keeps its next link at +264 and owns a _PUNTOS list headed at +260. That
    /// list goes to the _PUNTOS overload of BorrarLista with true before the node is freed.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _CONTORNOS** line) {
        _CONTORNOS* actual = (_CONTORNOS*)*(int*)line;
        while (actual != null) {
            _CONTORNOS* siguiente = (_CONTORNOS*)*(int*)((IntPtr)actual + 264);
            BorrarLista(mdt, (_PUNTOS**)((IntPtr)actual + 260), true);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// A _CURVASNIVEL node keeps its next link at +16 and its _PUNTOS list head at +12. That list
    /// is released with the same _PUNTOS overload before the node is freed.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _CURVASNIVEL** line) {
        _CURVASNIVEL* actual = (_CURVASNIVEL*)*(int*)line;
        while (actual != null) {
            _CURVASNIVEL* siguiente = (_CURVASNIVEL*)*(int*)((IntPtr)actual + 16);
            BorrarLista(mdt, (_PUNTOS**)((IntPtr)actual + 12), true);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// Frees a _TRIANGULOSROTURA list through its next link at +16; its nodes own nothing else.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarLista(CMDTVar* mdt, _TRIANGULOSROTURA** line) {
        _TRIANGULOSROTURA* actual = (_TRIANGULOSROTURA*)*(int*)line;
        while (actual != null) {
            _TRIANGULOSROTURA* siguiente = (_TRIANGULOSROTURA*)*(int*)((IntPtr)actual + 16);
            free((void*)actual);
            actual = siguiente;
        }
        *(int*)line = 0;
        return true;
    }
    /// <summary>
    /// Counts nodes by following the _PUNTOS next link at +32. The increment in the for header runs
    /// once per step, so A-&gt;B-&gt;C-&gt;null gives 3 and a null head gives 0.
    /// </summary>
    internal static unsafe int Contar(CMDTVar* mdt, _PUNTOS* head) {
        int count = 0;
        for (; head != null; head = (_PUNTOS*)*(int*)((IntPtr)head + 32), count++) ;
        return count;
    }
    /// <summary>
    /// Counts a _LINEAS list through the +24 link, the same link BorrarLista and Ultimo use.
    /// </summary>
    internal static unsafe int Contar(CMDTVar* mdt, _LINEAS* head) {
        int count = 0;
        for (; head != null; head = (_LINEAS*)*(int*)((IntPtr)head + 24), count++) ;
        return count;
    }
    /// <summary>
    /// Counts a _TRIANGULOS list through the +28 link.
    /// </summary>
    internal static unsafe int Contar(CMDTVar* mdt, _TRIANGULOS* head) {
        int count = 0;
        for (; head != null; head = (_TRIANGULOS*)*(int*)((IntPtr)head + 28), count++) ;
        return count;
    }
    /// <summary>
    /// Counts a _LINEASROTURA list through the +264 link; the node's inner _LINEAS list is not
    /// counted.
    /// </summary>
    internal static unsafe int Contar(CMDTVar* mdt, _LINEASROTURA* head) {
        int count = 0;
        for (; head != null; head = (_LINEASROTURA*)*(int*)((IntPtr)head + 264), count++) ;
        return count;
    }
    /// <summary>
    /// Counts a _CONTORNOS list through the +264 link.
    /// </summary>
    internal static unsafe int Contar(CMDTVar* mdt, _CONTORNOS* head) {
        int count = 0;
        for (; head != null; head = (_CONTORNOS*)*(int*)((IntPtr)head + 264), count++) ;
        return count;
    }
    /// <summary>
    /// Counts a _CURVASNIVEL list through the +16 link.
    /// </summary>
    internal static unsafe int Contar(CMDTVar* mdt, _CURVASNIVEL* head) {
        int count = 0;
        for (; head != null; head = (_CURVASNIVEL*)*(int*)((IntPtr)head + 16), count++) ;
        return count;
    }
    /// <summary>
    /// Insertion sort of a doubly linked _HAZ list, ascending by the double at +8, with next at +16
    /// and previous at +20. The head can change, so callers must keep the returned pointer. For
    /// keys 5, 3, 8, node 3 moves before 5 and becomes the head, while 8 stays put, giving 3, 5, 8.
    /// A null list returns null.
    /// </summary>
    internal static unsafe _HAZ* OrdenarHaz(CMDTVar* mdt, _HAZ* grid) {
        _HAZ* hazActual;
        _HAZ* hazSiguiente;
        _HAZ* haz2;

        _HAZ* l_pAnterior;
        _HAZ* l_pSiguiente;

        _HAZ* result;

        if (grid == null) {
            result = null;
        } else {
            hazActual = grid;
            // The first node alone is already sorted, so the work starts from the second node.
            hazActual = (_HAZ*)*(int*)((IntPtr)hazActual + 16); // siguiente
            while (hazActual != null) {
                // The successor is saved here because moving hazActual rewrites its next link.
                hazSiguiente = (_HAZ*)*(int*)((IntPtr)hazActual + 16); // siguiente

                // The scan covers every node up to and including hazActual and stops at the first
                // node whose key is strictly greater. Equal keys therefore stay in their current
                // order.
                for (haz2 = grid; (IntPtr)haz2 != (IntPtr)hazSiguiente; haz2 = (_HAZ*)*(int*)((IntPtr)haz2 + 16) /* siguiente */) {
                    if (*(double*)((IntPtr)hazActual + 8) < *(double*)((IntPtr)haz2 + 8)) {
                        break;
                    }
                }

                // If the scan reached hazSiguiente, no earlier node is larger and hazActual stays
                // put. Otherwise it is cut out and relinked before haz2. hazActual is never the
                // head at this point, so its previous link is non-null.
                if ((IntPtr)haz2 != (IntPtr)hazSiguiente) {
                    // extraer
                    l_pAnterior = (_HAZ*)*(int*)((IntPtr)hazActual + 20);
                    l_pSiguiente = (_HAZ*)*(int*)((IntPtr)hazActual + 16);
                    *(int*)((IntPtr)l_pAnterior + 16) = (int)l_pSiguiente; // anterior->siguiente
                    if (l_pSiguiente != null) {
                        *(int*)((IntPtr)l_pSiguiente + 20) = (int)l_pAnterior; // siguiente->anterior
                    }
                    // insertar
                    l_pAnterior = (_HAZ*)*(int*)((IntPtr)haz2 + 20);
                    *(int*)((IntPtr)hazActual + 16) = (int)haz2; // siguiente
                    *(int*)((IntPtr)hazActual + 20) = (int)l_pAnterior; // anterior
                    *(int*)((IntPtr)haz2 + 20) = (int)hazActual; // anterior
                    // When the node moves before the current head it becomes the new head, and it
                    // takes over the old head's previous link copied just above.
                    if ((IntPtr)haz2 == (IntPtr)grid) {
                        grid = hazActual;
                    } else {
                        *(int*)((IntPtr)l_pAnterior + 16) = (int)hazActual; // anterior->siguiente
                    }
                }

                // Moves on to the saved successor, not hazActual's new next, so the walk continues
                // where it left off.
                hazActual = hazSiguiente;
            }

            result = grid;
        }

        return result;
    }
    /// <summary>
    /// Returns the last _PUNTOS node, the first one whose next link at +32 is 0. It walks the whole
    /// list, and an empty list returns null.
    /// </summary>
    internal static unsafe _PUNTOS* Ultimo(CMDTVar* mdt, _PUNTOS* head) {
        _PUNTOS* lineaActual, result;

        if (head == null) {
            result = null;
        } else {
            lineaActual = head;
            while (*(int*)((IntPtr)lineaActual + 32) != 0) {
                lineaActual = (_PUNTOS*)*(int*)((IntPtr)lineaActual + 32); // siguiente
            }

            result = lineaActual;
        }
        return result;
    }
    /// <summary>
    /// Same tail search for _LINEAS through the +24 link.
    /// </summary>
    internal static unsafe _LINEAS* Ultimo(CMDTVar* mdt, _LINEAS* head) {
        _LINEAS* lineaActual, result;

        if (head == null) {
            result = null;
        } else {
            lineaActual = head;
            while (*(int*)((IntPtr)lineaActual + 24) != 0) {
                lineaActual = (_LINEAS*)*(int*)((IntPtr)lineaActual + 24); // siguiente
            }

            result = lineaActual;
        }
        return result;
    }
    /// <summary>
    /// Same tail search for _TRIANGULOS through the +28 link.
    /// </summary>
    internal static unsafe _TRIANGULOS* Ultimo(CMDTVar* mdt, _TRIANGULOS* head) {
        _TRIANGULOS* lineaActual, result;

        if (head == null) {
            result = null;
        } else {
            lineaActual = head;
            while (*(int*)((IntPtr)lineaActual + 28) != 0) {
                lineaActual = (_TRIANGULOS*)*(int*)((IntPtr)lineaActual + 28); // siguiente
            }

            result = lineaActual;
        }
        return result;
    }
    /// <summary>
    /// Same tail search for _CURVASNIVEL through the +16 link.
    /// </summary>
    internal static unsafe _CURVASNIVEL* Ultimo(CMDTVar* mdt, _CURVASNIVEL* head) {
        _CURVASNIVEL* indiceActual, result;

        if (head == null) {
            result = null;
        } else {
            indiceActual = head;
            while (*(int*)((IntPtr)indiceActual + 16) != 0) {
                indiceActual = (_CURVASNIVEL*)*(int*)((IntPtr)indiceActual + 16);
            }

            result = indiceActual;
        }
        return result;
    }
    /// <summary>
    /// Reverses a doubly linked _PUNTOS list in place, with next at +32 and previous at +36. The
    /// old tail becomes the head, and the walk goes back through the previous links, swapping each
    /// node's two links. For A&lt;-&gt;B&lt;-&gt;C, C gets next B and previous null, B gets next A
    /// and previous C, and A gets next null. An empty list leaves the head 0.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool InvertirLista(CMDTVar* mdt, _PUNTOS** head) {
        _PUNTOS* l_pPunto = Ultimo(mdt, (_PUNTOS*)*(int*)head);
        *(int*)head = (int)l_pPunto;
        while (l_pPunto != null) {
            _PUNTOS* l_pPuntoDelete;

            l_pPuntoDelete = l_pPunto;
            // The previous link must be read before the swap below overwrites it.
            l_pPunto = (_PUNTOS*)*(int*)((IntPtr)l_pPunto + 36); // anterior
            *(int*)((IntPtr)l_pPuntoDelete + 36) = *(int*)((IntPtr)l_pPuntoDelete + 32); // anterior = siguiente
            *(int*)((IntPtr)l_pPuntoDelete + 32) = (int)l_pPunto; // siguiente = anterior
        }

        return true;
    }
    /// <summary>
    /// Unlinks one _PUNTOS node, frees it and returns its successor so a caller can keep walking. A
    /// node with no previous link is treated as the head, and the head moves to the successor. A
    /// null head or null node frees nothing and returns null. Removing the tail also returns null.
    /// </summary>
    internal static unsafe _PUNTOS* BorrarNodo(CMDTVar* mdt, _PUNTOS** head, _PUNTOS* punto) {
        _PUNTOS* anterior, siguiente, result;

        if (*(int*)head == 0 || punto == null) {
            result = null;
        } else {
            anterior = (_PUNTOS*)*(int*)((IntPtr)punto + 36); // anterior
            siguiente = (_PUNTOS*)*(int*)((IntPtr)punto + 32); // siguiente
            if (anterior == null) {
                *(int*)head = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 36) = 0;
                }
            } else {
                // anterior->siguiente
                *(int*)((IntPtr)anterior + 32) = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 36) = (int)anterior;
                }
            }
            free((void*)punto);
            result = siguiente;
        }
        return result;
    }
    /// <summary>
    /// Same unlink and free for _LINEAS, with next at +24 and previous at +28.
    /// </summary>
    internal static unsafe _LINEAS* BorrarNodo(CMDTVar* mdt, _LINEAS** head, _LINEAS* line) {
        _LINEAS* anterior, siguiente, result;

        if (*(int*)head == 0 || line == null) {
            result = null;
        } else {
            anterior = (_LINEAS*)*(int*)((IntPtr)line + 28); // anterior
            siguiente = (_LINEAS*)*(int*)((IntPtr)line + 24); // siguiente
            if (anterior == null) {
                *(int*)head = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 28) = 0;
                }
            } else {
                // anterior->siguiente
                *(int*)((IntPtr)anterior + 24) = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 28) = (int)anterior;
                }
            }
            free((void*)line);
            result = siguiente;
        }
        return result;
    }
    /// <summary>
    /// Same unlink and free for _TRIANGULOS, with next at +28 and previous at +32.
    /// </summary>
    internal static unsafe _TRIANGULOS* BorrarNodo(CMDTVar* mdt, _TRIANGULOS** head, _TRIANGULOS* triangulo) {
        _TRIANGULOS* anterior, siguiente, result;

        if (*(int*)head == 0 || triangulo == null) {
            result = null;
        } else {
            anterior = (_TRIANGULOS*)*(int*)((IntPtr)triangulo + 32); // anterior
            siguiente = (_TRIANGULOS*)*(int*)((IntPtr)triangulo + 28); // siguiente
            if (anterior == null) {
                *(int*)head = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 32) = 0;
                }
            } else {
                // anterior->siguiente
                *(int*)((IntPtr)anterior + 28) = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 32) = (int)anterior;
                }
            }
            free((void*)triangulo);
            result = siguiente;
        }
        return result;
    }
    /// <summary>
    /// Same unlink and free for _CONTORNOS, with next at +264 and previous at +268. The node's
    /// _PUNTOS list at +260 is not released here.
    /// </summary>
    internal static unsafe _CONTORNOS* BorrarNodo(CMDTVar* mdt, _CONTORNOS** head, _CONTORNOS* contorno) {
        _CONTORNOS* anterior, siguiente, result;

        if (*(int*)head == 0 || contorno == null) {
            result = null;
        } else {
            anterior = (_CONTORNOS*)*(int*)((IntPtr)contorno + 268); // anterior
            siguiente = (_CONTORNOS*)*(int*)((IntPtr)contorno + 264); // siguiente
            if (anterior == null) {
                *(int*)head = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 268) = 0;
                }
            } else {
                // anterior->siguiente
                *(int*)((IntPtr)anterior + 264) = (int)siguiente;
                if (siguiente != null) {
                    // siguiente->anterior
                    *(int*)((IntPtr)siguiente + 268) = (int)anterior;
                }
            }
            free((void*)contorno);
            result = siguiente;
        }
        return result;
    }
    internal static unsafe CFechaHora* ConstruirFechaHora(CFechaHora* fecha) {
        return fecha;
    }

    internal static unsafe void DestruirFechaHora(CFechaHora* fecha) {
    }
    /// <summary>
    /// Frees each Planta through the next link at +104 and zeroes the caller's head. It returns
    /// 5100 on every path, including an empty list.
    /// </summary>
    internal static unsafe int BorrarLista(libreria* lib, Planta** planta) {
        Planta* l_pPlantaActual = (Planta*)*(int*)planta;
        while (l_pPlantaActual != null) {
            Planta* l_pPlantaSiguiente;

            l_pPlantaSiguiente = (Planta*)*(int*)((IntPtr)l_pPlantaActual + 104); // siguiente

            free((void*)l_pPlantaActual);
            l_pPlantaActual = l_pPlantaSiguiente;
        }

        *(int*)planta = 0;
        return 5100;
    }
    /// <summary>
    /// Reads one line with fgetc from the file handle stored at reader+4. It skips LF, form feed,
    /// CR and NUL, copies every other character, and ends the text with 0. It returns false only
    /// when ferror reports an error. End of file returns true, possibly with an empty line. Nothing
    /// limits the length, so the buffer must fit the longest line plus its terminator.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool LeerLinea(CLeerLineaFichero* reader, sbyte* line) {
        sbyte c = 0;
        sbyte* p = line;
        while (c != 10 && c != -1) {
            c = (sbyte)fgetc(*(int*)((IntPtr)reader + 4));
            // At end of file fgetc has already failed, so the value it returned is not stored.
            if (feof(*(int*)((IntPtr)reader + 4)) != 0) {   // EOF 
                break;
            }
            switch (c) {
                case 10:
                case 12:
                case 13:
                case 0:
                    break;
                default:
                    *p++ = c;
                    break;
            }
            if (ferror(*(int*)((IntPtr)reader + 4)) != 0) {
                return false;
            }
        }
        *p = 0;
        return true;
    }
    /// <summary>
    /// Passes the pointer to delete only when it is not null.
    /// </summary>
    internal static unsafe void Liberar(void* p) {
        if (p != null) {
            delete(p);
        }
    }
    /// <summary>
    /// Zeroes the 16-byte _CADENA: the text and translation CStrings at +0 and +4, the next link at
    /// +8 and the word at +12. A zero next link makes the new entry the end of any list it joins.
    /// </summary>
    internal static unsafe _CADENA* ConstruirCadena(_CADENA* cadena) {
        *(int*)cadena = 0;
        *(int*)((IntPtr)cadena + 4) = 0;
        *(int*)((IntPtr)cadena + 8) = 0;
        *(int*)((IntPtr)cadena + 12) = 0;
        return cadena;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarCadenas(CFicheroIdioma* idioma) {
        // Remove everything
        _CADENA* p = (_CADENA*)*(int*)((IntPtr)idioma + 8);
        while (p != null) {
            _CADENA* q = (_CADENA*)*(int*)((IntPtr)p + 8);
            delete((void*)p);
            p = q;
        }

        *(int*)((IntPtr)idioma + 8) = 0;
        return true;
    }
    /// <summary>
    /// Returns the last _CADENA, the first one whose next link at +8 is 0, or null for an empty
    /// list.
    /// </summary>
    internal static unsafe _CADENA* Ultimo(CFicheroIdioma* idioma, _CADENA* inicio) {
        _CADENA* cadenaActual, result;

        if (inicio == null) {
            result = null;
        } else {
            cadenaActual = inicio;
            while (*(int*)((IntPtr)cadenaActual + 8) != 0) {
                cadenaActual = (_CADENA*)*(int*)((IntPtr)cadenaActual + 8); // siguiente
            }

            result = cadenaActual;
        }
        return result;
    }
    /// <summary>
    /// Copies one line from p into st and stops at CR, LF, the buffer's stored length, or 499
    /// copied characters. The pointer difference is halved to turn bytes into a character index. It
    /// then skips an LF, a CR and an LF, each only if present and in that order. For "ab\r\ncd" st
    /// becomes "ab" and the return points at 'c'. An empty line, or a line reaching 499 characters,
    /// returns null.
    /// </summary>
    internal static unsafe char* LeerLinea(CFicheroIdioma* idioma, char* p, char* st) {
        char* destino = st;
        while (*p != '\r' && *p != '\n'
            && ((int)p - *(int*)((IntPtr)idioma + 4) >> 1) < *(int*)((IntPtr)idioma + 12)
            && ((int)destino - (int)st >> 1) < 499) {
            *destino = *p;
            p++;
            destino++;
        }
        *destino = '\0';
        // Each skip checks the stored length again, so p never moves past the buffer's last
        // character.
        if (*p == '\n' && ((int)p - *(int*)((IntPtr)idioma + 4) >> 1) < *(int*)((IntPtr)idioma + 12)) {
            p++;
        }
        if (*p == '\r' && ((int)p - *(int*)((IntPtr)idioma + 4) >> 1) < *(int*)((IntPtr)idioma + 12)) {
            p++;
        }
        if (*p == '\n' && ((int)p - *(int*)((IntPtr)idioma + 4) >> 1) < *(int*)((IntPtr)idioma + 12)) {
            p++;
        }
        char* result;
        // Null tells the caller to stop: the buffer ran out, or the line was blank or too long.
        if (*st != '\0' && ((int)destino - (int)st >> 1) < 499) {
            result = p;
        } else {
            result = null;
        }
        return result;
    }
    internal static unsafe void DestruirObjeto(AcRxObject* obj) {
    }
    internal static unsafe void DestruirReactor(AcRxEventReactor* reactor) {
    }
    internal static unsafe void DestruirReactorEditor(AcEditorReactor* reactor) {
    }
    /// <summary>
    /// Copies the fields of the defaults one by one: ints at 1536 to 1556, bytes at 1592 and 1632,
    /// doubles at 1560 to 1584 and 1600 to 1624, and UTF-16 strings at 0, 512 and 1024. Each string
    /// copy stops after its terminator, so the source strings must be terminated inside their
    /// slots. Bytes after a terminator keep whatever the destination held.
    /// </summary>
    internal static unsafe _DEFECTOCREARKMLPUNTOS* CopiarDefecto(_DEFECTOCREARKMLPUNTOS* destino, _DEFECTOCREARKMLPUNTOS* origen) {
        *(int*)((IntPtr)destino + 1544) = *(int*)((IntPtr)origen + 1544);
        *(int*)((IntPtr)destino + 1548) = *(int*)((IntPtr)origen + 1548);
        *(int*)((IntPtr)destino + 1536) = *(int*)((IntPtr)origen + 1536);
        *(int*)((IntPtr)destino + 1540) = *(int*)((IntPtr)origen + 1540);
        *(int*)((IntPtr)destino + 1552) = *(int*)((IntPtr)origen + 1552);
        *(int*)((IntPtr)destino + 1556) = *(int*)((IntPtr)origen + 1556);
        *(byte*)((IntPtr)destino + 1592) = *(byte*)((IntPtr)origen + 1592);
        short* cadenaOrigen = (short*)origen;
        short* cadenaDestino = (short*)destino;
        short caracter;
        // The test comes after the store, so the terminating 0 is copied too.
        do {
            caracter = *cadenaOrigen++;
            *cadenaDestino++ = caracter;
        } while (caracter != 0);
        *(double*)((IntPtr)destino + 1600) = *(double*)((IntPtr)origen + 1600);
        *(double*)((IntPtr)destino + 1608) = *(double*)((IntPtr)origen + 1608);
        *(double*)((IntPtr)destino + 1616) = *(double*)((IntPtr)origen + 1616);
        *(double*)((IntPtr)destino + 1624) = *(double*)((IntPtr)origen + 1624);
        *(byte*)((IntPtr)destino + 1632) = *(byte*)((IntPtr)origen + 1632);
        cadenaOrigen = (short*)((IntPtr)origen + 512);
        cadenaDestino = (short*)((IntPtr)destino + 512);
        do {
            caracter = *cadenaOrigen++;
            *cadenaDestino++ = caracter;
        } while (caracter != 0);
        cadenaOrigen = (short*)((IntPtr)origen + 1024);
        cadenaDestino = (short*)((IntPtr)destino + 1024);
        do {
            caracter = *cadenaOrigen++;
            *cadenaDestino++ = caracter;
        } while (caracter != 0);
        *(double*)((IntPtr)destino + 1560) = *(double*)((IntPtr)origen + 1560);
        *(double*)((IntPtr)destino + 1568) = *(double*)((IntPtr)origen + 1568);
        *(double*)((IntPtr)destino + 1576) = *(double*)((IntPtr)origen + 1576);
        *(double*)((IntPtr)destino + 1584) = *(double*)((IntPtr)origen + 1584);
        return destino;
    }
    /// <summary>
    /// Same field-by-field copy for the triangulation defaults: ints at 512 to 528, bytes at 532
    /// and 568, doubles at 536 to 560, and the UTF-16 string at offset 0.
    /// </summary>
    internal static unsafe _DEFECTOCREARKMLTRIANGULACION* CopiarDefecto(_DEFECTOCREARKMLTRIANGULACION* destino, _DEFECTOCREARKMLTRIANGULACION* origen) {
        *(int*)((IntPtr)destino + 512) = *(int*)((IntPtr)origen + 512);
        *(int*)((IntPtr)destino + 516) = *(int*)((IntPtr)origen + 516);
        *(int*)((IntPtr)destino + 520) = *(int*)((IntPtr)origen + 520);
        *(int*)((IntPtr)destino + 524) = *(int*)((IntPtr)origen + 524);
        *(int*)((IntPtr)destino + 528) = *(int*)((IntPtr)origen + 528);
        *(byte*)((IntPtr)destino + 532) = *(byte*)((IntPtr)origen + 532);
        short* cadenaOrigen = (short*)origen;
        short* cadenaDestino = (short*)destino;
        short caracter;
        do {
            caracter = *cadenaOrigen++;
            *cadenaDestino++ = caracter;
        } while (caracter != 0);
        *(double*)((IntPtr)destino + 536) = *(double*)((IntPtr)origen + 536);
        *(double*)((IntPtr)destino + 544) = *(double*)((IntPtr)origen + 544);
        *(double*)((IntPtr)destino + 552) = *(double*)((IntPtr)origen + 552);
        *(double*)((IntPtr)destino + 560) = *(double*)((IntPtr)origen + 560);
        *(byte*)((IntPtr)destino + 568) = *(byte*)((IntPtr)origen + 568);
        return destino;
    }
    /// <summary>
    /// Same field-by-field copy for the curved defaults: ints at 512 to 532 and at 568, bytes at
    /// 536, 537 and 584, doubles at 544 to 560 and 576, and the UTF-16 string at offset 0.
    /// </summary>
    internal static unsafe _DEFECTOCREARKMLCURVADO* CopiarDefecto(_DEFECTOCREARKMLCURVADO* destino, _DEFECTOCREARKMLCURVADO* origen) {
        *(int*)((IntPtr)destino + 512) = *(int*)((IntPtr)origen + 512);
        *(int*)((IntPtr)destino + 516) = *(int*)((IntPtr)origen + 516);
        *(int*)((IntPtr)destino + 520) = *(int*)((IntPtr)origen + 520);
        *(int*)((IntPtr)destino + 524) = *(int*)((IntPtr)origen + 524);
        *(int*)((IntPtr)destino + 528) = *(int*)((IntPtr)origen + 528);
        *(int*)((IntPtr)destino + 532) = *(int*)((IntPtr)origen + 532);
        *(byte*)((IntPtr)destino + 536) = *(byte*)((IntPtr)origen + 536);
        *(byte*)((IntPtr)destino + 537) = *(byte*)((IntPtr)origen + 537);
        short* cadenaOrigen = (short*)origen;
        short* cadenaDestino = (short*)destino;
        short caracter;
        do {
            caracter = *cadenaOrigen++;
            *cadenaDestino++ = caracter;
        } while (caracter != 0);
        *(double*)((IntPtr)destino + 544) = *(double*)((IntPtr)origen + 544);
        *(double*)((IntPtr)destino + 552) = *(double*)((IntPtr)origen + 552);
        *(double*)((IntPtr)destino + 560) = *(double*)((IntPtr)origen + 560);
        *(int*)((IntPtr)destino + 568) = *(int*)((IntPtr)origen + 568);
        *(double*)((IntPtr)destino + 576) = *(double*)((IntPtr)origen + 576);
        *(byte*)((IntPtr)destino + 584) = *(byte*)((IntPtr)origen + 584);
        return destino;
    }
    internal static unsafe void DestruirArray(jo* array) {
        DestruirArray((js*)array);
    }
    internal static unsafe void DestruirArray(jp* array) {
        DestruirArray((jt*)array);
    }
    /// <summary>
    /// Frees the data pointer at +0 when it is non-zero. The pointer and counts are left as they
    /// were.
    /// </summary>
    internal static unsafe void DestruirArray(jq* array) {
        if (*(int*)array != 0) {
            free(*(int*)array);
        }
    }
    /// <summary>
    /// The array keeps data at +0, capacity at +4, size at +8 and a grow step at +12. Growth
    /// happens only when newSize exceeds capacity: it doubles while capacity times 16 stays under
    /// 65536, then adds 4096. It adds at least the grow step, and jumps straight to newSize when
    /// that is larger. With capacity 100, step 10 and newSize 101, growBy is 100 and capacity
    /// becomes 200. Capacity never shrinks, and a negative size is stored as 0.
    /// </summary>
    internal static unsafe jq* SetSize(jq* array, int newSize) {
        if (newSize > *(int*)((IntPtr)array + 4)) {
            int growBy;
            if ((uint)(*(int*)((IntPtr)array + 4) * 16) < 65536u) {
                growBy = *(int*)((IntPtr)array + 4);
            } else {
                growBy = 4096;
            }
            // With capacity 0 and step 0, growBy stays 0, and the check below raises the capacity
            // to newSize itself.
            if (growBy <= *(int*)((IntPtr)array + 12)) {
                growBy = *(int*)((IntPtr)array + 12);
            }
            int newCapacity = *(int*)((IntPtr)array + 4) + growBy;
            if (newSize > newCapacity) {
                newCapacity = newSize;
            }
            AmpliarArray(array, newCapacity);
        }
        *(int*)((IntPtr)array + 8) = newSize >= 0 ? newSize : 0;
        return array;
    }
    internal static unsafe void DestruirArray(dj* array) {
        if (*(int*)array != 0) {
            free(*(int*)array);
        }
    }
    /// <summary>
    /// Same growth rule with a multiplier of 24 and a fixed step of 2730, and 2730 times 24 is
    /// 65520, just under 65536. With capacity 3000 and step 0, 72000 is past the limit, so capacity
    /// becomes 5730.
    /// </summary>
    internal static unsafe dj* SetSize(dj* array, int newSize) {
        if (newSize > *(int*)((IntPtr)array + 4)) {
            int growBy;
            if ((uint)(*(int*)((IntPtr)array + 4) * 24) < 65536u) {
                growBy = *(int*)((IntPtr)array + 4);
            } else {
                growBy = 2730;
            }
            if (growBy <= *(int*)((IntPtr)array + 12)) {
                growBy = *(int*)((IntPtr)array + 12);
            }
            int newCapacity = *(int*)((IntPtr)array + 4) + growBy;
            if (newSize > newCapacity) {
                newCapacity = newSize;
            }
            AmpliarArray(array, newCapacity);
        }
        *(int*)((IntPtr)array + 8) = newSize >= 0 ? newSize : 0;
        return array;
    }
    /// <summary>
    /// Sets data 0, capacity to initPhysicalLength, size 0 and the grow step to initGrowLength. It
    /// allocates capacity times 8 bytes only when capacity is positive. If malloc fails, capacity
    /// is reset to 0 so it still matches the missing data.
    /// </summary>
    internal static unsafe jr* ConstruirArray(jr* array, int initPhysicalLength, int initGrowLength) {
        *(int*)array = 0;
        *(int*)((IntPtr)array + 4) = initPhysicalLength;
        *(int*)((IntPtr)array + 8) = 0;
        *(int*)((IntPtr)array + 12) = initGrowLength;
        if (*(int*)((IntPtr)array + 4) > 0) {
            uint count = (uint)(*(int*)((IntPtr)array + 4));
            uint bytes;
            // 536870911 times 8 is the largest product that fits in 32 bits; beyond it the request
            // becomes uint.MaxValue instead of a wrapped, smaller size.
            if (count <= 536870911u) {
                bytes = count * 8u;
            } else {
                bytes = uint.MaxValue;
            }
            double* data = (double*)malloc(bytes);
            *(int*)array = (int)data;
            if (*(int*)array == 0) {
                *(int*)((IntPtr)array + 4) = 0;
            }
        }
        return array;
    }
    internal static unsafe void DestruirArray(jr* array) {
        if (*(int*)array != 0) {
            free(*(int*)array);
        }
    }
    /// <summary>
    /// Same growth rule with a multiplier of 8 and a fixed step of 8192, and 8192 times 8 is
    /// exactly 65536. With capacity 4 and step 0, newSize 5 gives a capacity of 8.
    /// </summary>
    internal static unsafe jr* SetSize(jr* array, int newSize) {
        if (newSize > *(int*)((IntPtr)array + 4)) {
            int growBy;
            if ((uint)(*(int*)((IntPtr)array + 4) * 8) < 65536u) {
                growBy = *(int*)((IntPtr)array + 4);
            } else {
                growBy = 8192;
            }
            if (growBy <= *(int*)((IntPtr)array + 12)) {
                growBy = *(int*)((IntPtr)array + 12);
            }
            int newCapacity = *(int*)((IntPtr)array + 4) + growBy;
            if (newSize > newCapacity) {
                newCapacity = newSize;
            }
            AmpliarArray(array, newCapacity);
        }
        *(int*)((IntPtr)array + 8) = newSize >= 0 ? newSize : 0;
        return array;
    }
    internal static unsafe CRuntimeClass* ClaseBaseMensajes() {
        return ClaseDialogo();
    }
    /// <summary>
    /// Runs the base exchange first, then binds control 51300 to the CString at +116, limited to
    /// 500 characters, and control 51301 to the CString at +120, limited to 100.
    /// </summary>
    internal static unsafe void DoDataExchange(CLibMensajes* dialog, CDataExchange* pDX) {
        DoDataExchange((CWnd*)dialog, pDX);
        DDX_Text(pDX, 51300, (ATL.CStringT*)((IntPtr)dialog + 116));
        DDV_MaxChars(pDX, (ATL.CStringT*)((IntPtr)dialog + 116), 500);
        DDX_Text(pDX, 51301, (ATL.CStringT*)((IntPtr)dialog + 120));
        DDV_MaxChars(pDX, (ATL.CStringT*)((IntPtr)dialog + 120), 100);
    }
    internal static unsafe AFX_MSGMAP* GetMessageMap(CLibMensajes* dialog) {
        return MapaMensajesDialogo();
    }
    // the program's language file (a CFicheroIdioma*), read the first time a window is translated
    private static int ficheroIdioma;
    /// <summary>
    /// Set by CargarIdioma even when no file loads, so the configured name is looked up only once.
    /// </summary>
    private static bool idiomaLeido;

    // A language file holds each string in two lines (ending in LF or CR LF), the text as the program
    // writes it and its translation. Each _CADENA keeps them as CStrings, the text at +0 and its
    // translation at +4.
    internal static unsafe CFicheroIdioma* LeerFicheroIdioma(string nombre) {
        // File.ReadAllText decodes the whole file. The text is copied into a native buffer of
        // Length+1 characters. The buffer is stored at +4 and the character count at +12, and
        // LeerLinea uses both as its bound.
        string contenido = System.IO.File.ReadAllText(nombre);
        CFicheroIdioma* idioma = (CFicheroIdioma*)@new(16u);
        char* buffer = (char*)@new((uint)(contenido.Length + 1) * 2u);
        for (int i = 0; i < contenido.Length; i++) {
            buffer[i] = contenido[i];
        }
        *(int*)((IntPtr)idioma + 4) = (int)buffer;
        *(int*)((IntPtr)idioma + 12) = contenido.Length;
        // 500 characters hold LeerLinea's 499-character limit plus the terminator.
        char* texto = stackalloc char[500];
        char* traduccion = stackalloc char[500];
        char* p = buffer;
        // Each pass reads one text line and then its translation. Reading stops at the end of the
        // buffer, at a blank line, or at a line of 499 or more characters. A text with no
        // translation line after it is not added.
        while ((p = LeerLinea(idioma, p, texto)) != null && (p = LeerLinea(idioma, p, traduccion)) != null) {
            _CADENA* cadena = ConstruirCadena((_CADENA*)@new(16u));
            AsignarString((ATL.CSimpleStringT*)cadena, new string(texto));
            AsignarString((ATL.CSimpleStringT*)((IntPtr)cadena + 4), new string(traduccion));
            // Each entry is appended at the tail found by Ultimo, so file order is kept, and with
            // a duplicated text the first entry is the one found. This costs one full walk per
            // entry.
            _CADENA* ultima = Ultimo(idioma, (_CADENA*)*(int*)((IntPtr)idioma + 8));
            if (ultima == null) {
                *(int*)((IntPtr)idioma + 8) = (int)cadena;
            } else {
                *(int*)((IntPtr)ultima + 8) = (int)cadena;
            }
        }
        return idioma;
    }
    /// <summary>
    /// The CStrings of each entry are emptied while the nodes still exist. BorrarCadenas then
    /// deletes the nodes, and the text buffer and the file object are freed last.
    /// </summary>
    internal static unsafe void BorrarFicheroIdioma(CFicheroIdioma* idioma) {
        for (_CADENA* cadena = (_CADENA*)*(int*)((IntPtr)idioma + 8); cadena != null; cadena = (_CADENA*)*(int*)((IntPtr)cadena + 8)) {
            Empty((ATL.CSimpleStringT*)cadena);
            Empty((ATL.CSimpleStringT*)((IntPtr)cadena + 4));
        }
        BorrarCadenas(idioma);
        free((void*)*(int*)((IntPtr)idioma + 4));
        free((void*)idioma);
    }
    // the translation of a text, null when the language file does not hold it
    internal static unsafe string TraducirTexto(CFicheroIdioma* idioma, string texto) {
        // A linear scan in file order with an exact, case-sensitive comparison; the first matching
        // entry wins.
        for (_CADENA* cadena = (_CADENA*)*(int*)((IntPtr)idioma + 8); cadena != null; cadena = (_CADENA*)*(int*)((IntPtr)cadena + 8)) {
            if (new string(GetString((ATL.CSimpleStringT*)cadena)) == texto) {
                return new string(GetString((ATL.CSimpleStringT*)((IntPtr)cadena + 4)));
            }
        }
        return null;
    }
    // sets the program's language file: a name relative to the program's folder, none when empty or missing
    internal static unsafe void CargarIdioma(string nombre) {
        // Any file loaded before is freed before the pointer is replaced.
        if (ficheroIdioma != 0) {
            BorrarFicheroIdioma((CFicheroIdioma*)ficheroIdioma);
        }
        ficheroIdioma = 0;
        if (!string.IsNullOrEmpty(nombre)) {
            string ruta = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nombre);
            if (System.IO.File.Exists(ruta)) {
                ficheroIdioma = (int)LeerFicheroIdioma(ruta);
            }
        }
        idiomaLeido = true;
    }
    /// <summary>
    /// Replaces the control's Text when the language file holds it and leaves it untouched
    /// otherwise. It then recurses into the child controls, and for a ToolStrip into its Items,
    /// which are not in Controls.
    /// </summary>
    private static unsafe void TraducirControl(CFicheroIdioma* idioma, System.Windows.Forms.Control control) {
        string traduccion = TraducirTexto(idioma, control.Text);
        if (traduccion != null) {
            control.Text = traduccion;
        }
        foreach (System.Windows.Forms.Control hijo in control.Controls) {
            TraducirControl(idioma, hijo);
        }
        if (control is System.Windows.Forms.ToolStrip) {
            foreach (System.Windows.Forms.ToolStripItem item in ((System.Windows.Forms.ToolStrip)control).Items) {
                TraducirItem(idioma, item);
            }
        }
    }
    // a menu or toolbar item: its text, its tooltip and its drop-down items
    private static unsafe void TraducirItem(CFicheroIdioma* idioma, System.Windows.Forms.ToolStripItem item) {
        // The ?? keeps the current text or tooltip when no translation exists.
        item.Text = TraducirTexto(idioma, item.Text) ?? item.Text;
        item.ToolTipText = TraducirTexto(idioma, item.ToolTipText) ?? item.ToolTipText;
        if (item is System.Windows.Forms.ToolStripDropDownItem) {
            foreach (System.Windows.Forms.ToolStripItem hijo in ((System.Windows.Forms.ToolStripDropDownItem)item).DropDownItems) {
                TraducirItem(idioma, hijo);
            }
        }
    }
    /// <summary>
    /// On the first call it loads the file named by the FicheroIdioma app setting. It then finds
    /// the Forms control that wraps the dialog's window handle. If no file is loaded or the handle
    /// maps to no control, nothing is translated.
    /// </summary>
    internal static unsafe void LibTraducirVentana(CDialog* dialog) {
        if (!idiomaLeido) {
            CargarIdioma(System.Configuration.ConfigurationSettings.AppSettings["FicheroIdioma"]);
        }
        System.Windows.Forms.Control ventana = System.Windows.Forms.Control.FromHandle((IntPtr)((CWnd*)dialog)->m_hWnd);
        if (ficheroIdioma != 0 && ventana != null) {
            TraducirControl((CFicheroIdioma*)ficheroIdioma, ventana);
        }
    }
    /// <summary>
    /// Base initialisation runs first so the controls already hold their texts when the translation
    /// replaces them. It returns 1 whatever happens.
    /// </summary>
    internal static unsafe int OnInitDialog(CLibMensajes* dialog) {
        OnInitDialog((CDialog*)dialog);
        LibTraducirVentana((CDialog*)dialog);
        return 1;
    }
    // shows a message in the program's message dialog (CLibMensajes): the text (control 51300)
    // under its title (control 51301)
    internal static unsafe void MostrarMensaje(string texto, string titulo) {
        // The 124-byte block holds the dialog, with the message and title CStrings at +116 and
        // +120. The window handle comes from a Forms window so that the data exchange and the
        // translation work on its controls.
        CLibMensajes* dialogo = (CLibMensajes*)@new(124u);
        AsignarString((ATL.CSimpleStringT*)((IntPtr)dialogo + 116), texto);
        AsignarString((ATL.CSimpleStringT*)((IntPtr)dialogo + 120), titulo);
        using (Mimefen.VentanaMensajes ventana = new Mimefen.VentanaMensajes()) {
            ((CWnd*)dialogo)->m_hWnd = (HWND__*)ventana.Handle;
            // +0 0: from the CStrings to the window; +4 the window
            CDataExchange* pDX = (CDataExchange*)@new(8u);
            *(int*)((IntPtr)pDX + 4) = (int)ventana.Handle;
            // The exchange fills the controls before OnInitDialog translates, so a message text
            // that matches an entry is shown translated. ShowDialog blocks until the window
            // closes, and pDX is freed before the window is disposed.
            DoDataExchange(dialogo, pDX);
            OnInitDialog(dialogo);
            ventana.ShowDialog();
            free((void*)pDX);
        }
        // The CStrings are emptied before the block holding them is freed.
        Empty((ATL.CSimpleStringT*)((IntPtr)dialogo + 116));
        Empty((ATL.CSimpleStringT*)((IntPtr)dialogo + 120));
        free((void*)dialogo);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ExisteMalla(CMalla* malla, double xMin, double yMin, double xMax, double yMax) {
        _MGRID* l_pGrid;
        int l_nNumGrids = *(int*)((IntPtr)malla + 8);
        if (l_nNumGrids > 0) {
            if (l_nNumGrids > 3) {
                return false;
            }
            l_pGrid = (_MGRID*)*(int*)((IntPtr)malla + 12);
            while (l_pGrid != null) {
                if (xMin + 0.0001 > *(double*)((IntPtr)l_pGrid + 8)                             // pGrid->x
                    && xMin - 0.0001 < *(double*)((IntPtr)l_pGrid + 8) && yMin + 0.0001 > *(double*)((IntPtr)l_pGrid + 16)    // pGrid->y
                    && yMin - 0.0001 < *(double*)((IntPtr)l_pGrid + 16)) {
                    return true;
                }
                l_pGrid = (_MGRID*)*(int*)((IntPtr)l_pGrid + 1084);
            }
        }

        return false;
    }
    /// <summary>
    /// Returns the last grid, the first one whose link at +1084 is 0; null input returns null.
    /// </summary>
    internal static unsafe _MGRID* Ultimo(CMalla* malla, _MGRID* pGrid) {
        _MGRID* l_pGrid = pGrid;
        while (l_pGrid != null && *(int*)((IntPtr)l_pGrid + 1084) != 0) {
            l_pGrid = (_MGRID*)*(int*)((IntPtr)l_pGrid + 1084); // pGrid->siguiente
        }
        return l_pGrid;
    }
    /// <summary>
    /// Counts grids by walking the +1084 link; the count stored at +8 is not read.
    /// </summary>
    internal static unsafe int Contar(CMalla* malla) {
        int l_Count = 0;
        _MGRID* l_pGrid = (_MGRID*)*(int*)((IntPtr)malla + 12);
        while (l_pGrid != null) {
            l_pGrid = (_MGRID*)*(int*)((IntPtr)l_pGrid + 1084);
            l_Count++;
        }
        return l_Count;
    }
    /// <summary>
    /// Adds up, for each grid, the product of its ints at +1068 and +1072. Grids of 10 by 20 and 5
    /// by 5 give 225.
    /// </summary>
    internal static unsafe int ContarNodos(CMalla* malla) {
        int l_Count = 0;
        _MGRID* l_pGrid = (_MGRID*)*(int*)((IntPtr)malla + 12);
        while (l_pGrid != null) {
            l_Count += *(int*)((IntPtr)l_pGrid + 1068) * *(int*)((IntPtr)l_pGrid + 1072);
            l_pGrid = (_MGRID*)*(int*)((IntPtr)l_pGrid + 1084);
        }
        return l_Count;
    }
    /// <summary>
    /// Gives a value from 0 to 360 that rises with the direction of p1 to p2, counterclockwise from
    /// +x, without trigonometry. t is dy over |dx|+|dy| and is mapped per quadrant. (1,0) gives 0,
    /// (0,1) gives 90, (-1,0) gives 180 and (0,-1) gives 270. (2,1) gives 30 where the true angle
    /// is about 26.6, so only the order is kept. Equal points give 0.
    /// </summary>
    internal static unsafe double PseudoAcimut(CPMath* math, double* p1, double* p2) {
        double dAzimuth, dDeltaX, dDeltaY, dAbsX, dAbsY, dTg;
        dDeltaX = *p2 - *p1;
        dAbsX = Math.Abs(dDeltaX);
        dDeltaY = *(double*)((IntPtr)p2 + 8) - *(double*)((IntPtr)p1 + 8);
        dAbsY = Math.Abs(dDeltaY);
        if (dAbsX + dAbsY == 0) {
            dTg = 0;
        } else {
            dTg = dDeltaY / (dAbsX + dAbsY);
        }

        dAzimuth = dTg;

        // Negative dx maps t from -1..1 to 3..1, covering 90 to 270. Positive or zero dx with
        // negative dy maps t to 3..4, covering 270 to 360.
        if (dDeltaX < 0) {
            dAzimuth = 2 - dAzimuth;
        } else if (dDeltaY < 0) {
            dAzimuth = 4 + dAzimuth;
        }
        return dAzimuth * 90;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool PuntoEnPoligono(CPMath* math, Punto2D* pgon, int numverts, double vX, double vY) {
        Punto2D* p;
        Punto2D* q;
        double v;
        int n;
        bool oddNodes;
        int x;
        int ov;
        v = vY;
        q = (Punto2D*)((IntPtr)pgon + (numverts - 1) * 16); // last vertex; each vertex holds x and y as doubles
        int l_identificadorOn;
        // Using >= counts a vertex lying on the line as above, so the two edges meeting there do
        // not both count it.
        if (*(double*)((IntPtr)q + 8) >= v) {
            l_identificadorOn = 1;
        } else {
            l_identificadorOn = 0;
        }
        p = pgon;
        // n starts at numverts+1 and is decremented before the test, so the body runs exactly
        // numverts times.
        for (n = numverts + 1, oddNodes = false; --n != 0;) {
            if (*(double*)((IntPtr)p + 8) >= v) {
                x = 1;
            } else {
                x = 0;
            }
            ov = x;
            if (l_identificadorOn != ov) {
                // Cross-multiplying avoids dividing by the edge's height. The outcome combined
                // with p's side says whether the crossing lies at or to the right of vX.
                if ((*(double*)((IntPtr)p + 8) - v) * (*(double*)q - *(double*)p) >= (*(double*)p - vX) * (*(double*)((IntPtr)q + 8) - *(double*)((IntPtr)p + 8))) {
                    x = 1;
                } else {
                    x = 0;
                }
                // Reached only for a crossing on the right; the two assignments just flip
                // oddNodes.
                if (x == ov) {
                    if (!oddNodes) {
                        x = 1;
                    } else {
                        x = 0;
                    }
                    oddNodes = x != 0;
                }
            }
            l_identificadorOn = ov;
            q = p;
            p = (Punto2D*)((IntPtr)p + 16);
        }
        return oddNodes;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool BorrarPuntos(CPuntoProp* puntoProp) {
        _PUNTOPROP* siguente;
        _PUNTOPROP* l_pPuntoProp = (_PUNTOPROP*)*(int*)((IntPtr)puntoProp + 4); // m_pPuntos
        while (l_pPuntoProp != null) {
            siguente = (_PUNTOPROP*)*(int*)((IntPtr)l_pPuntoProp + 296); // siguiente
            DestruirPunto((CPunto*)((IntPtr)l_pPuntoProp + 24));
            delete((void*)l_pPuntoProp);

            l_pPuntoProp = siguente;
        }

        *(int*)((IntPtr)puntoProp + 4) = 0;
        return true;
    }
    /// <summary>
    /// Returns the last _PUNTOPROP, the first one whose link at +296 is 0; null input returns null.
    /// </summary>
    internal static unsafe _PUNTOPROP* Ultimo(CPuntoProp* puntoProp, _PUNTOPROP* p) {
        _PUNTOPROP* l_pPunto = p;
        while (l_pPunto != null && *(int*)((IntPtr)l_pPunto + 296) != 0) {
            l_pPunto = (_PUNTOPROP*)*(int*)((IntPtr)l_pPunto + 296); // l_pPunto->siguiente
        }
        return l_pPunto;
    }
}
