/*
 * Handles menu, system-command, map and toolbar messages for an MFC dialog that hosts Windows
 * Forms map, table and toolbar controls, and supplies plane-geometry helpers. The handlers reach
 * dialog state through raw byte offsets into the dialog object. They read or flip flag bytes there
 * and then refresh menu checks, grid selection or the map drawing. The flags at offsets 7716 to
 * 7718 are set by the three Ver methods and read back by OnInitMenuPopup when it checks and
 * enables items. The geometry helpers work on arrays of doubles holding x, y and sometimes z, with
 * angles in gradians, 400 per full turn.
 */
using Infragistics.Win.UltraWinGrid;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Mimefen;

internal partial class Module1
{
  internal static unsafe void OnInitMenuPopup(CMimefenDlg* dlg, CMenu* pPopupMenu, uint nIndex, int bSysMenu)
  {
    // Default handling runs first, so the check and enable states set below are applied on top of
    // whatever it produced.
    Module1.Default((CWnd*) dlg);
    if ((int) nIndex == 3)
    {
      // Win32 MF_CHECKED is 8 and MF_UNCHECKED is 0. Under index 3 the two items mirror one byte
      // in opposite senses, so exactly one of them is checked.
      int check1 = *((byte*) dlg + 22200) != 0 ? 8 : 0;
      // The int at offset 4 of the CMenu is passed as the raw HMENU.
      Module1.CheckMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32811U, (uint) check1);
      int check2 = *((byte*) dlg + 22200) != 0 ? 0 : 8;
      Module1.CheckMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32812U, (uint) check2);
    }
    else
    {
      if ((int) nIndex == 4)
      {
        // These three checks follow the flags toggled by VerRutas, VerWayPoints and
        // VerTrackPoints.
        int check1 = *((byte*) dlg + 7716) != 0 ? 8 : 0;
        Module1.CheckMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32833U, (uint) check1);
        int check2 = *((byte*) dlg + 7717) != 0 ? 8 : 0;
        Module1.CheckMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32834U, (uint) check2);
        int check3 = *((byte*) dlg + 7718) != 0 ? 8 : 0;
        Module1.CheckMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32836U, (uint) check3);
        // EnableMenuItem gets 1, which is MF_GRAYED, when the flag at 7716 is off, and 0, which is
        // MF_ENABLED, when it is on. All seven items below follow that one flag.
        int enable1 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32834U, (uint) enable1);
        int enable2 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32836U, (uint) enable2);
        int enable3 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32835U, (uint) enable3);
        int enable4 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32838U, (uint) enable4);
        int enable5 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32839U, (uint) enable5);
        int enable6 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32840U, (uint) enable6);
        int enable7 = *((byte*) dlg + 7716) == 0 ? 1 : 0;
        Module1.EnableMenuItem((HMENU__*) *(int*) ((byte*) pPopupMenu + 4), 32856U, (uint) enable7);
      }
      else
      {
        // Any popup index other than 3, 4 or 5 is left as Default produced it.
        if ((int) nIndex != 5)
          return;
        int check1 = *((byte*) dlg + 28625) != 0 ? 8 : 0;
        // Here the CMenu pointer itself is passed instead of the HMENU read from offset 4.
        Module1.CheckMenuItem(pPopupMenu, 32819U, (uint) check1);
        int check2 = *((byte*) dlg + 28632) != 0 ? 8 : 0;
        Module1.CheckMenuItem(pPopupMenu, 32827U, (uint) check2);
      }
    }
  }

  internal static unsafe void CotaUTM(CMimefenDlg* dlg) => Module1.ElegirCota(dlg, true);

  internal static unsafe void CotaGPS(CMimefenDlg* dlg) => Module1.ElegirCota(dlg, false);

  internal static unsafe void ActualizarEstado(CMimefenDlg* dlg, [MarshalAs(UnmanagedType.U1)] bool borrar)
  {
    if (borrar)
    {
      // When clearing, the status text at offset 28596 is emptied but control 18300 is not
      // updated.
      Module1.Empty((ATL.CSimpleStringT*) ((byte*) dlg + 28596));
    }
    else
    {
      ATL.CStringT* texto = (ATL.CStringT*) ((byte*) dlg + 28596);
      // ReleaseBuffer with -1 (uint.MaxValue) recomputes the string length from its null
      // terminator. This keeps the length consistent with the buffer contents before GetString
      // reads the text for the control.
      Module1.ReleaseBuffer(texto, uint.MaxValue);
      CWnd* control = Module1.GetDlgItem((CWnd*) dlg, 18300);
      Module1.SetWindowText(control, Module1.GetString((ATL.CSimpleStringT*) texto));
    }
  }

  internal static unsafe void OnSysCommand(CMimefenDlg* dlg, uint nID, int lParam)
  {
    // 61536 is SC_CLOSE (0xF060). The byte at 28641 is set before Default runs, so it is already 1
    // while the close is processed.
    if ((int) nID == 61536)
      *((sbyte*) dlg + 28641) = (sbyte) 1;
    Module1.Default((CWnd*) dlg);
  }

  /// <summary>
  /// Returns width/step times height/step truncated to int, or 0 when the box is empty or inverted
  /// or the type is not 1 or 2.
  /// </summary>
  internal static unsafe int NumeroCeldas(CMimefenDlg* dlg, _DEFECTODATOSTOPOGRAFICOS* ddt)
  {
    // The doubles at indexes 1 to 4 are read as min x, min y, max x and max y, so width and height
    // are max minus min.
    double width = *((double*) ddt + 3) - *((double*) ddt + 1);
    if (width <= 0.0)
      return 0;
    double height = *((double*) ddt + 4) - *((double*) ddt + 2);
    if (height <= 0.0)
      return 0;
    // When the byte at offset 53 is set, the int at byte offset 56 scales the step. Otherwise the
    // factor is 1.
    double factor = *((byte*) ddt + 53) != 0 ? (double) *((int*) ddt + 14) : 1.0;
    switch (*(int*) ddt)
    {
      case 1:
        double step1 = factor * 0.0008333333333333333;
        // Example: type 1, factor 1, width 1 and height 1 give step 1/1200, so 1200 times 1200 =
        // 1,440,000 cells. Type 2 uses step 1/3600 and gives 12,960,000.
        return (int) (width / step1 * height / step1);
      case 2:
        double step2 = factor * 0.0002777777777777778;
        return (int) (width / step2 * height / step2);
      default:
        return 0;
    }
  }

  internal static unsafe void VerRutas(CMimefenDlg* dlg)
  {
    // The status text is cleared before the flag flips and the map redraws.
    Module1.ActualizarEstado(dlg, true);
    // Flips the byte at 7716 between 0 and 1. OnInitMenuPopup reads this byte to check and enable
    // items.
    int visible = *((byte*) dlg + 7716) == 0 ? 1 : 0;
    *((sbyte*) dlg + 7716) = (sbyte) visible;
    // The table is refilled with the route pointer stored at offset 28064.
    Module1.LlenarTabla(dlg, true, *(int*) ((byte*) dlg + 28064));
    // Only when the flag has just been turned off is the object at 27304 passed to BorrarMDT.
    if (*((byte*) dlg + 7716) == 0)
      Module1.BorrarMDT((CMDTVar*) ((byte*) dlg + 27304));
    CWinFormsControlSite* mapSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1056);
    // If the map site pointer at offset 1056 is null, map stays null and the DibujarGMapRutas call
    // throws NullReferenceException. The same pattern appears in VerWayPoints, VerTrackPoints,
    // MensajeMapa and MensajeBarra.
    Control map = null;
    if (mapSite != null)
      map = Module1.GetControl(mapSite);
    ((GMapMimefen) map).DibujarGMapRutas(false);
  }

  internal static unsafe void VerWayPoints(CMimefenDlg* dlg)
  {
    Module1.ActualizarEstado(dlg, true);
    // Same toggle-and-redraw pattern as VerRutas, applied to byte 7717, without refilling the
    // table.
    int visible = *((byte*) dlg + 7717) == 0 ? 1 : 0;
    *((sbyte*) dlg + 7717) = (sbyte) visible;
    CWinFormsControlSite* mapSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1056);
    Control map = null;
    if (mapSite != null)
      map = Module1.GetControl(mapSite);
    ((GMapMimefen) map).DibujarGMapRutas(false);
  }

  internal static unsafe void VerTrackPoints(CMimefenDlg* dlg)
  {
    Module1.ActualizarEstado(dlg, true);
    // Same pattern again for byte 7718.
    int visible = *((byte*) dlg + 7718) == 0 ? 1 : 0;
    *((sbyte*) dlg + 7718) = (sbyte) visible;
    CWinFormsControlSite* mapSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1056);
    Control map = null;
    if (mapSite != null)
      map = Module1.GetControl(mapSite);
    ((GMapMimefen) map).DibujarGMapRutas(false);
  }

  /// <summary>
  /// Handles map notifications, always returning 0. wParam 0 and 1 carry a waypoint or trackpoint
  /// pointer in lParam, and wParam 2 resets the profile state. Other codes do nothing.
  /// </summary>
  internal static unsafe int MensajeMapa(CMimefenDlg* dlg, uint wParam, int lParam)
  {
    switch (wParam)
    {
      case 0:
      {
        CWinFormsControlSite* mapSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1056);
        Control map = null;
        if (mapSite != null)
          map = Module1.GetControl(mapSite);
        // Row selection runs only outside edit mode, with a non-null point and a current route at
        // offset 28064.
        if (((GMapMimefen) map).modoEdicion == 0 && lParam != 0 && *(int*) ((byte*) dlg + 28064) != 0)
        {
          CWinFormsControl_TableMimefen* tableSite = (CWinFormsControl_TableMimefen*) ((byte*) dlg + 116);
          // The table's ActualizarGMapMimefen flag is cleared before the selection changes below,
          // so they happen while it is false. It is not set back in this method.
          Module1.GetControl(tableSite).ActualizarGMapMimefen = false;
          Module1.GetControl(tableSite).ultraGrid1.Selected.Rows.Clear();
          CLibreriaMimefen* libreria = (CLibreriaMimefen*) ((byte*) dlg + 26744);
          // Navigates from the route's top-level row to the first row of its Waypoints band, then
          // into the wps band by the waypoint's list index.
          UltraGridRow row = Module1.GetControl(tableSite).ultraGrid1.Rows.GetRowWithListIndex(Module1.IndiceRuta(libreria, (_RUTA*) *(int*) ((byte*) dlg + 28064)));
          row = row.ChildBands["Waypoints"].Rows[0].ChildBands["wps"].Rows.GetRowWithListIndex(Module1.IndiceWayPoint(libreria, (_RUTA*) *(int*) ((byte*) dlg + 28064), (_WAYPOINT*) lParam));
          row.Activated = true;
          row.Selected = true;
        }
        break;
      }
      case 1:
      {
        CWinFormsControlSite* mapSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1056);
        Control map = null;
        if (mapSite != null)
          map = Module1.GetControl(mapSite);
        // Unlike the waypoint case, the trackpoint index must be found (at least 0) before the
        // grid is touched.
        if (((GMapMimefen) map).modoEdicion == 0 && lParam != 0 && *(int*) ((byte*) dlg + 28064) != 0
          && Module1.IndiceTrackPoint((CLibreriaMimefen*) ((byte*) dlg + 26744), (_RUTA*) *(int*) ((byte*) dlg + 28064), (_TRACKPOINT*) lParam) >= 0)
        {
          CWinFormsControl_TableMimefen* tableSite = (CWinFormsControl_TableMimefen*) ((byte*) dlg + 116);
          Module1.GetControl(tableSite).ActualizarGMapMimefen = false;
          Module1.GetControl(tableSite).ultraGrid1.Selected.Rows.Clear();
          CLibreriaMimefen* libreria = (CLibreriaMimefen*) ((byte*) dlg + 26744);
          UltraGridRow row = Module1.GetControl(tableSite).ultraGrid1.Rows.GetRowWithListIndex(Module1.IndiceRuta(libreria, (_RUTA*) *(int*) ((byte*) dlg + 28064)));
          // Same navigation as the waypoint case, through the Trackpoints and tps bands.
          row = row.ChildBands["Trackpoints"].Rows[0].ChildBands["tps"].Rows.GetRowWithListIndex(Module1.IndiceTrackPoint(libreria, (_RUTA*) *(int*) ((byte*) dlg + 28064), (_TRACKPOINT*) lParam));
          row.Activated = true;
          row.Selected = true;
        }
        break;
      }
      case 2:
      {
        *((sbyte*) dlg + 28625) = (sbyte) 0;
        *(int*) ((byte*) dlg + 28628) = 0;
        // Clears the flag at 28625 and the int at 28628, then unchecks the toolbar's profile
        // button so it matches. OnInitMenuPopup reads 28625 for the index 5 popup.
        CWinFormsControlSite* toolBarSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1460);
        Control toolBar = null;
        if (toolBarSite != null)
          toolBar = Module1.GetControl(toolBarSite);
        ((ToolBarMimefen) toolBar).buttonProfile.Checked = false;
        break;
      }
    }
    return 0;
  }

  internal static unsafe int MensajeBarra(CMimefenDlg* dlg, uint wParam, int lParam)
  {
    CWinFormsControlSite* mapSite = (CWinFormsControlSite*) *(int*) ((byte*) dlg + 1056);
    Control map = null;
    if (mapSite != null)
      map = Module1.GetControl(mapSite);
    // In edit mode, only code 11, which opens or closes edit mode, gets through, so editing can
    // still be left.
    if (((GMapMimefen) map).modoEdicion != 0 && wParam != 11U)
      return 0;
    // Subtracting 1 maps codes 1 to 11 onto cases 0 to 10. Code 0 wraps to uint.MaxValue and
    // matches no case.
    switch (wParam - 1U)
    {
      case 0:
        Module1.GuardarRutas(dlg);
        break;
      case 1:
        Module1.ImportarRutas(dlg);
        break;
      case 2:
        Module1.ExportarRutas(dlg);
        break;
      case 3:
        Module1.CambiarDatos(dlg);
        break;
      case 4:
        Module1.SeleccionarRutas(dlg);
        break;
      case 5:
        Module1.SeleccionarTrackPoints(dlg);
        break;
      case 6:
        Module1.SeleccionarWayPoints(dlg);
        break;
      case 7:
        Module1.CapturarGrafico(dlg);
        break;
      case 8:
        Module1.AbrirCerrarVisor(dlg);
        break;
      case 9:
        Module1.AbrirCerrarPerfil(dlg);
        break;
      case 10:
        Module1.AbrirCerrarEdicion(dlg);
        break;
    }
    return 0;
  }

  /// <summary>
  /// The three export entry points differ only in the mode passed to ExportarComo: 0 for
  /// everything, 1 for trackpoints and 2 for waypoints.
  /// </summary>
  internal static unsafe void ExportarTodo(CMimefenDlg* dlg) => Module1.ExportarComo(dlg, 0U);

  internal static unsafe void ExportarTrackPoints(CMimefenDlg* dlg) => Module1.ExportarComo(dlg, 1U);

  internal static unsafe void ExportarWayPoints(CMimefenDlg* dlg) => Module1.ExportarComo(dlg, 2U);

  internal static unsafe TableMimefen GetControl(CWinFormsControl_TableMimefen* site)
  {
    // The hosted control's site pointer sits at offset 80 of the wrapper. A null site returns
    // null, and a control of another type makes the cast throw InvalidCastException.
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    return (TableMimefen) control;
  }

  internal static unsafe GMapMimefen GetControl(CWinFormsControl_GMapMimefen* site)
  {
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    return (GMapMimefen) control;
  }

  internal static unsafe ToolBarMimefen GetControl(CWinFormsControl_ToolBarMimefen* site)
  {
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    return (ToolBarMimefen) control;
  }

  internal static unsafe void DDX_ManagedControl(
    CDataExchange* pDX,
    int nIDC,
    CWinFormsControl_TableMimefen* control)
  {
    // A control is created only when the int at offset 32 is zero and no control IUnknown exists
    // yet. Because of short-circuit order, creation is never attempted otherwise, and a zero
    // result from creation raises an MFC not-supported exception.
    if (*(int*) ((byte*) control + 32) == 0 && Module1.GetControlUnknown((CWnd*) control) == null && Module1.CreateManagedControl(control, 0U, nIDC, *(int*) ((byte*) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
  }

  internal static unsafe void DDX_ManagedControl(
    CDataExchange* pDX,
    int nIDC,
    CWinFormsControl_DivisionBar* control)
  {
    if (*(int*) ((byte*) control + 32) == 0 && Module1.GetControlUnknown((CWnd*) control) == null && Module1.CreateManagedControl(control, 0U, nIDC, *(int*) ((byte*) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
  }

  internal static unsafe void DDX_ManagedControl(
    CDataExchange* pDX,
    int nIDC,
    CWinFormsControl_GMapMimefen* control)
  {
    if (*(int*) ((byte*) control + 32) == 0 && Module1.GetControlUnknown((CWnd*) control) == null && Module1.CreateManagedControl(control, 0U, nIDC, *(int*) ((byte*) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
  }

  internal static unsafe void DDX_ManagedControl(
    CDataExchange* pDX,
    int nIDC,
    CWinFormsControl_ToolBarMimefen* control)
  {
    if (*(int*) ((byte*) control + 32) == 0 && Module1.GetControlUnknown((CWnd*) control) == null && Module1.CreateManagedControl(control, 0U, nIDC, *(int*) ((byte*) pDX + 4)) == 0)
      Module1.AfxThrowNotSupportedException();
  }

  internal static unsafe HWND__* GetControlHandle(CWinFormsControl_TableMimefen* site)
  {
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    // Reading Control.Handle forces the window handle to be created if it does not exist yet. A
    // null site leaves control null and this line throws.
    return (HWND__*) control.Handle.ToPointer();
  }

  internal static unsafe HWND__* GetControlHandle(CWinFormsControl_DivisionBar* site)
  {
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    return (HWND__*) control.Handle.ToPointer();
  }

  internal static unsafe HWND__* GetControlHandle(CWinFormsControl_GMapMimefen* site)
  {
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    return (HWND__*) control.Handle.ToPointer();
  }

  internal static unsafe HWND__* GetControlHandle(CWinFormsControl_ToolBarMimefen* site)
  {
    CWinFormsControlSite* formsControlSitePtr = (CWinFormsControlSite*) *(int*) ((byte*) site + 80);
    Control control = null;
    if (formsControlSitePtr != null)
      control = Module1.GetControl(formsControlSitePtr);
    return (HWND__*) control.Handle.ToPointer();
  }

  /// <summary>
  /// Returns the angle at vertex between the rays to first and second, in gradians, using the law
  /// of cosines.
  /// </summary>
  internal static unsafe double Angulo(CGeometria* geometria, double* vertex, double* first, double* second)
  {
    double opposite = Module1.Distancia(geometria, first, second);
    double toSecond = Module1.Distancia(geometria, vertex, second);
    double toFirst = Module1.Distancia(geometria, vertex, first);
    double angle;
    // Any side shorter than 0.001 makes the angle undefined, so 0 is returned instead of dividing
    // by a near-zero length.
    if (opposite < 0.001 || toSecond < 0.001 || toFirst < 0.001)
    {
      angle = 0.0;
    }
    else
    {
      double cosine = (toSecond * toSecond + toFirst * toFirst - opposite * opposite) / (2.0 * toSecond * toFirst);
      // The cosine is clamped to [-1, 1] so rounding cannot push Acos out of its domain. Example:
      // vertex (0,0), first (1,0), second (0,1) gives cosine 0 and an angle of 100.
      angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosine))) * 200.0 / (Math.Acos(0.0) * 2.0);
    }
    return angle;
  }

  /// <summary>
  /// Returns the bearing from from to to in gradians, measured clockwise from +y, using atan of
  /// dx/dy plus a quadrant correction.
  /// </summary>
  internal static unsafe double Acimut(CGeometria* geometria, double* from, double* to)
  {
    double bearing;
    if (*((double*) to + 1) != *((double*) from + 1))
    {
      double ratio = (*to - *from) / (*((double*) to + 1) - *((double*) from + 1));
      double angle = Math.Atan(ratio) * 200.0;
      double halfPi = Math.Acos(0.0);
      bearing = angle / (halfPi * 2.0);
      double corrected;
      if (*from > *to)
      {
        // Example: (0,0) to (-1,1) has ratio -1, giving -50, then +400 = 350. (0,0) to (1,-1)
        // gives -50 + 200 = 150, and (0,0) to (1,1) stays 50.
        corrected = *((double*) from + 1) > *((double*) to + 1) ? bearing + 200.0 : bearing + 400.0;
      }
      else
      {
        corrected = *((double*) from + 1) > *((double*) to + 1) ? bearing + 200.0 : bearing;
      }
      bearing = corrected;
    }
    else
    {
      // With equal y the bearing is 300 when to lies left of from, and 100 otherwise, including
      // identical points.
      bearing = *from > *to ? 300.0 : 100.0;
    }
    // Values within rounding of 400 wrap to 0, keeping results in [0, 400).
    if (bearing >= 399.99999999)
      bearing = 0.0;
    return bearing;
  }

  internal static unsafe void Radiar(
    CGeometria* geometria,
    double* result,
    double* origin,
    double D,
    double Ang)
  {
    // Inverse of Acimut: offsets the origin by |D| along bearing Ang in gradians. A negative D is
    // treated as positive, and the z slot of result is not written.
    double offsetX = Math.Abs(D) * Math.Sin(Ang * (Math.Acos(0.0) * 2.0) / 200.0);
    *result = *origin + offsetX;
    double offsetY = Math.Abs(D) * Math.Cos(Ang * (Math.Acos(0.0) * 2.0) / 200.0);
    *(result + 1) = *(origin + 1) + offsetY;
  }

  internal static unsafe double Distancia(CGeometria* geometria, double* from, double* to)
  {
    // Only x and y are used, so points that differ only in z have distance 0.
    double squared = (*to - *from) * (*to - *from) + (*(to + 1) - *(from + 1)) * (*(to + 1) - *(from + 1));
    return Math.Sqrt(squared);
  }

  internal static unsafe double Distancia3D(CGeometria* geometria, double* from, double* to)
  {
    double squared = (*to - *from) * (*to - *from) + (*(to + 1) - *(from + 1)) * (*(to + 1) - *(from + 1)) + (*(to + 2) - *(from + 2)) * (*(to + 2) - *(from + 2));
    return Math.Sqrt(squared);
  }

  internal static unsafe double DistanciaRecta(
    CGeometria* geometria,
    double* lineStart,
    double* lineEnd,
    double x,
    double y)
  {
    // Signed perpendicular distance from (x, y) to the infinite line through the two points.
    // Points on opposite sides get opposite signs.
    double dx;
    double dy = *(lineEnd + 1) - *(lineStart + 1);
    dx = *lineStart - *lineEnd;
    double constant = -(*lineStart * dy + *(lineStart + 1) * dx);
    double normSquared = dy * dy + dx * dx;
    double numerator = dy * x + dx * y + constant;
    double norm = Math.Sqrt(dy * dy + dx * dx);
    // A zero-length line returns 0. Example: line (0,0) to (1,0) and point (0,2) give dy 0, dx -1
    // and a numerator of -2, so the result is -2.
    return !(normSquared == 0.0) ? numerator / norm : 0.0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool EnCirculo(
    CGeometria* geometria,
    double* center,
    double radius,
    double* point,
    double precision)
  {
    double distance = Module1.Distancia(geometria, center, point);
    int onCircle;
    // Both comparisons are strict, so a point exactly precision away from the circle counts as
    // outside.
    if (distance + precision > Math.Abs(radius) && distance - precision < Math.Abs(radius))
      onCircle = 1;
    else
      onCircle = 0;
    return onCircle != 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool EnSegmento(
    CGeometria* geometria,
    double* start,
    double* end,
    double* point,
    double precision)
  {
    // The point must first pass the line test. The distance-sum test below then rejects points on
    // the line beyond either endpoint, because for those the two distances add up to more than the
    // length.
    if ((int) Module1.EnRecta(geometria, start, end, point, precision) == 0)
      return false;
    double toStart = Module1.Distancia(geometria, point, start);
    double toEnd = Module1.Distancia(geometria, point, end);
    double length = Module1.Distancia(geometria, start, end);
    return toStart + toEnd + precision > length && toStart + toEnd - precision < length;
  }

  internal static unsafe sbyte EnRecta(
    CGeometria* geometria,
    double* start,
    double* end,
    double* point,
    double precision)
  {
    double coefA = *(end + 1) - *(start + 1);
    double coefB = -(*end - *start);
    double coefC = *start * (*(end + 1) - *(start + 1)) - *(start + 1) * (*end - *start);
    // The tested value is the cross product of the segment and the offset from start, not divided
    // by segment length. For a segment of length 10, a point 0.05 off the line gives 0.5.
    return Math.Abs(coefA * *point + coefB * *(point + 1) - coefC) < precision ? (sbyte) 1 : (sbyte) 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool InterseccionRectas(
    CGeometria* geometria,
    double* start1,
    double* end1,
    double* start2,
    double* end2,
    double* intersection)
  {
    *intersection = 0.0;
    *(intersection + 1) = 0.0;
    *(intersection + 2) = 0.0;
    double coefA1 = *(end1 + 1) - *(start1 + 1);
    double coefA2 = *(end2 + 1) - *(start2 + 1);
    double coefB1 = -(*end1 - *start1);
    double coefB2 = -(*end2 - *start2);
    double coefC1 = *start1 * (*(end1 + 1) - *(start1 + 1)) - *(start1 + 1) * (*end1 - *start1);
    double coefC2 = *start2 * (*(end2 + 1) - *(start2 + 1)) - *(start2 + 1) * (*end2 - *start2);
    double determinant = coefA1 * coefB2 - coefB1 * coefA2;
    // A determinant within 0.001 of zero means the lines are treated as parallel or coincident.
    if (determinant + 0.001 > 0.0 && determinant - 0.001 < 0.0)
      return false;
    *intersection = (coefC1 * coefB2 - coefB1 * coefC2) / determinant;
    *(intersection + 1) = (coefA1 * coefC2 - coefC1 * coefA2) / determinant;
    *(intersection + 2) = 0.0;
    return true;
  }

}
