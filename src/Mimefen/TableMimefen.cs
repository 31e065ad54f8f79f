/*
 * A WinForms user control that shows a native trail library in a grid with five bands. Each trail
 * row has a "Track points" row and a "Waypoints" row, and each of those holds its points. The
 * UltraDataSource stores no values of its own: ultraDataSource1_CellDataRequested reads every cell
 * on demand from the native structures at fixed byte offsets, and ultraDataSource1_CellDataUpdated
 * writes edits back, sets the shared modified flag and rebuilds the profile. Row activation and
 * selection are copied into rutaActiva, tpActivo, wpActivo and into the selection flag of each
 * native node, and commands reach the parent window through SendMessageW with WM_USUARIO. The
 * handlers dereference Papa and dft directly, so the owner sets them before the grid raises
 * events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win.UltraWinGrid.DocumentExport;
using Infragistics.Documents.Report;
using Infragistics.Shared;
using Appearance = Infragistics.Win.Appearance;

namespace Mimefen
{
    public unsafe partial class TableMimefen : UserControl
    {
        /// <summary>
        /// Message id and command codes sent to the parent window. The command code travels as
        /// wParam, and most handlers pair WM_USUARIO with one of these codes.
        /// </summary>
        private const uint WM_USUARIO = 1025;
        private const uint VWI_BORRAR = 2;
        private const uint VWI_NUEVA = 3;
        private const uint VWI_MOSTRAR = 30;
        private const uint VWI_IMAGEN = 43;
        private const uint VWI_ACTUALIZATR = 44;
        private const uint VWI_SELECCIONARUTA = 45;
        private const uint VWI_ACTUALIZAMAP = 46;
        private const uint VWI_CHOOSECOLUMNS = 50;

        /// <summary>
        /// Chooses which child band LimpiaExportacion keeps for a selected trail: 1 keeps track
        /// points, 2 keeps waypoints, and any other value keeps neither.
        /// </summary>
        public int tipoExportacion;
        /// <summary>
        /// True when the last mouse press on the grid was the right button. ultraGrid1_MouseDown
        /// sets it and ultraGrid1_DoubleClickCell reads it.
        /// </summary>
        public bool botonSiguiente;
        /// <summary>
        /// Trail of the active row, set by ultraGrid1_AfterRowActivate. The tps and wps lookups in
        /// ultraGrid1_AfterSelectChange depend on it.
        /// </summary>
        public _RUTA *rutaActiva;
        /// <summary>
        /// Source of a photo drag, set in ultraGrid1_SelectionDrag and cleared in
        /// ultraGrid1_DragDrop. dragWayPoint stays null when the drag starts from a trail row.
        /// </summary>
        public _RUTA *dragRuta;
        /// <summary>
        /// Active waypoint or track point; null unless the active row is in the wps or tps band.
        /// </summary>
        public _WAYPOINT *wpActivo;
        public _WAYPOINT *dragWayPoint;
        public _TRACKPOINT *tpActivo;
        public CWnd *Papa;
        public CLibreriaMimefen *lib;
        public CDefectoMimefen *dft;
        /// <summary>
        /// Points to a flag owned by the caller. It is set to true after each edit written to
        /// native memory; when the pointer is null, no flag is set.
        /// </summary>
        public bool *modificado;
        public ATL.CStringT *stringEstado;
        /// <summary>
        /// Starts true. The row-resize and selection-change handlers ignore events until it is
        /// cleared.
        /// </summary>
        public bool inicializando;
        /// <summary>
        /// When false, the next non-empty selection change skips the VWI_ACTUALIZATR message and
        /// then sets this back to true, so clearing it suppresses exactly one map update.
        /// </summary>
        public bool ActualizarGMapMimefen;
        public UltraDataSource ultraDataSource1;
        public UltraGrid ultraGrid1;
        public UltraGridExcelExporter ultraGridExcelExporter1;
        public UltraGridDocumentExporter ultraGridDocumentExporter1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Starts with every native pointer null. These pointers must be assigned before the grid
        /// is bound and used.
        /// </summary>
        public TableMimefen()
        {
            this.tipoExportacion = 0;
            this.modificado = null;
            this.Papa = null;
            this.lib = null;
            this.dft = null;
            this.rutaActiva = null;
            this.wpActivo = null;
            this.tpActivo = null;
            this.botonSiguiente = true;
            this.inicializando = true;
            this.ActualizarGMapMimefen = true;
            this.dragRuta = null;
            this.dragWayPoint = null;
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the container, which holds the data source and both exporters, and then the
        /// cached thumbnails; null cache entries are skipped. The grid itself is a child control
        /// and is disposed by the base class.
        /// </summary>
        private void TableMimefen_Destructor()
        {
            if (components != null) components.Dispose();
            foreach (Bitmap miniatura in this.miniaturas.Values)
                if (miniatura != null) miniatura.Dispose();
        }

        /// <summary>
        /// Walks up ParentRow to the top-level Rutas row, whose Index is the trail's position in
        /// the library. For example, a wps row goes to its Waypoints row and then to trail row 3,
        /// which gives DameRuta(lib, 3). Any band depth works.
        /// </summary>
        public _RUTA *DameRutaSegunFila(UltraDataRow drow)
        {
            if (drow.ParentRow != null)
            {
                do
                {
                    drow = drow.ParentRow;
                } while (drow.ParentRow != null);
            }

            return Module1.DameRuta(this.lib, drow.Index);
        }

        /// <summary>
        /// Returns true to drop a row (cancel it or hide it). The row handlers pass tipo 0 and the
        /// Excel header handler passes 1.
        /// </summary>
        public bool LimpiaExportacion(UltraGridRow GridRow, int tipo)
        {
            UltraDataRow drow;
            _RUTA *rutaOrigen;
            drow = (UltraDataRow)GridRow.ListObject;

            // a group row (the grid grouped by a column) holds no data row and is exported as it is; a data
            // row's trail is found through the data rows, where no group row stands between
            if (drow == null)
                return false;
            rutaOrigen = this.DameRutaSegunFila(drow);

            // A row of an unselected trail is dropped for tipo 0, but its header (tipo 1) is kept.
            if (rutaOrigen->RUTA_Seleccionada == 0)
            {
                return tipo == 0;
            }

            // The trail row of a selected trail stays in the export, and the parent is told which
            // trail is being exported, with the trail pointer passed as lParam.
            if (GridRow.Band.Key == "Rutas")
            {
                Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_SELECCIONARUTA, (int)rutaOrigen);
                return false;
            }

            // A child row is kept only in the two bands chosen by tipoExportacion. For example, 1
            // keeps the TrackPoints group row and its tps rows, and hides Waypoints and wps.
            int tipoExp = this.tipoExportacion;
            if (tipoExp == 1)
            {
                if (GridRow.Band.Key != "TrackPoints" && GridRow.Band.Key != "tps")
                    return false;
                return true;
            }
            if (tipoExp == 2)
            {
                if (GridRow.Band.Key != "Waypoints" && GridRow.Band.Key != "wps")
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the data schema: a Rutas root with TrackPoints and Waypoints child bands, each
        /// with one caption column and one child band of points. It then builds grid bands with the
        /// same keys and parent indices ("tps" under band 1, "wps" under band 3) and wires every
        /// event. Column keys must match the switch keys in the cell handlers exactly, including
        /// "UTM Z " with a trailing space in tps against "UTM Z" in wps. Photos must stay at index
        /// 11 in Rutas and 5 in wps for ultraGrid1_DoubleClickCell.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            // Data source bands and columns
            UltraDataBand trackPointsBand = new UltraDataBand("TrackPoints");
            UltraDataBand tpsBand = new UltraDataBand("tps");
            UltraDataColumn tpNumberData = new UltraDataColumn("Number");
            UltraDataColumn tpLatitudeData = new UltraDataColumn("Latitude");
            UltraDataColumn tpLongitudeData = new UltraDataColumn("Longitude");
            UltraDataColumn tpElevationData = new UltraDataColumn("Elevation GPS");
            UltraDataColumn tpUtmYData = new UltraDataColumn("UTM Y");
            UltraDataColumn tpUtmXData = new UltraDataColumn("UTM X");
            UltraDataColumn tpUtmZData = new UltraDataColumn("UTM Z ");
            UltraDataColumn tpDateData = new UltraDataColumn("Date");
            UltraDataColumn tpTimeData = new UltraDataColumn("Time");
            UltraDataColumn tracksData = new UltraDataColumn("Tracks");

            UltraDataBand waypointsBand = new UltraDataBand("Waypoints");
            UltraDataBand wpsBand = new UltraDataBand("wps");
            UltraDataColumn wpNumberData = new UltraDataColumn("Number");
            UltraDataColumn wpPictographData = new UltraDataColumn("Pictograph");
            UltraDataColumn wpNameData = new UltraDataColumn("Name");
            UltraDataColumn wpDescriptionData = new UltraDataColumn("Description");
            UltraDataColumn wpPhotosCountData = new UltraDataColumn("Photos count");
            UltraDataColumn wpPhotosData = new UltraDataColumn("Photos");
            UltraDataColumn wpLatitudeData = new UltraDataColumn("Latitude");
            UltraDataColumn wpLongitudeData = new UltraDataColumn("Longitude");
            UltraDataColumn wpElevationData = new UltraDataColumn("Elevation GPS");
            UltraDataColumn wpUtmYData = new UltraDataColumn("UTM Y");
            UltraDataColumn wpUtmXData = new UltraDataColumn("UTM X");
            UltraDataColumn wpUtmZData = new UltraDataColumn("UTM Z");
            UltraDataColumn wpUrlData = new UltraDataColumn("URL");
            UltraDataColumn wpDateData = new UltraDataColumn("Date");
            UltraDataColumn wpTimeData = new UltraDataColumn("Time");
            UltraDataColumn waysData = new UltraDataColumn("Ways");

            UltraDataColumn numberData = new UltraDataColumn("Number");
            UltraDataColumn userData = new UltraDataColumn("User");
            UltraDataColumn nameData = new UltraDataColumn("Name");
            UltraDataColumn descriptionData = new UltraDataColumn("Description");
            UltraDataColumn difficultyData = new UltraDataColumn("Technical difficulty");
            UltraDataColumn activityTypeData = new UltraDataColumn("Activity type");
            UltraDataColumn locationData = new UltraDataColumn("Location");
            UltraDataColumn dateRecordedData = new UltraDataColumn("Date recorded");
            UltraDataColumn dateUploadedData = new UltraDataColumn("Date uploaded");
            UltraDataColumn urlData = new UltraDataColumn("URL");
            UltraDataColumn photosCountData = new UltraDataColumn("Photos count");
            UltraDataColumn photosData = new UltraDataColumn("Photos");
            UltraDataColumn loopData = new UltraDataColumn("Loop");
            UltraDataColumn distanceData = new UltraDataColumn("Distance");
            UltraDataColumn elevationMaxData = new UltraDataColumn("Elevation max.");
            UltraDataColumn elevationMinData = new UltraDataColumn("Elevation min.");
            UltraDataColumn elevationUpData = new UltraDataColumn("Elevation gain uphill");
            UltraDataColumn elevationDownData = new UltraDataColumn("Elevation gain downhill");
            UltraDataColumn timeData = new UltraDataColumn("Time");
            UltraDataColumn trackpointsNumberData = new UltraDataColumn("Trackpoints number");
            UltraDataColumn waypointsNumberData = new UltraDataColumn("Waypoints number");
            UltraDataColumn utmZoneData = new UltraDataColumn("UTM Zone");

            // Grid bands
            UltraGridBand rutasBand = new UltraGridBand("Rutas", -1);
            UltraGridBand trackPointsGridBand = new UltraGridBand("TrackPoints", 0);
            UltraGridBand tpsGridBand = new UltraGridBand("tps", 1);
            UltraGridBand waypointsGridBand = new UltraGridBand("Waypoints", 0);
            UltraGridBand wpsGridBand = new UltraGridBand("wps", 3);

            this.ultraDataSource1 = new UltraDataSource(this.components);
            this.ultraGrid1 = new UltraGrid();
            this.ultraGridExcelExporter1 = new UltraGridExcelExporter(this.components);
            this.ultraGridDocumentExporter1 = new UltraGridDocumentExporter(this.components);
            ((ISupportInitialize)(this.ultraDataSource1)).BeginInit();
            ((ISupportInitialize)(this.ultraGrid1)).BeginInit();
            this.SuspendLayout();

            // Configure the data source
            this.ultraDataSource1.AllowAdd = false;

            // Set up the tps band hierarchy
            tpNumberData.DataType = typeof(decimal);
            tpLatitudeData.DataType = typeof(double);
            tpLatitudeData.ReadOnly = DefaultableBoolean.True;
            tpLongitudeData.DataType = typeof(double);
            tpLongitudeData.ReadOnly = DefaultableBoolean.True;
            tpElevationData.DataType = typeof(double);
            tpElevationData.ReadOnly = DefaultableBoolean.False;
            tpUtmYData.DataType = typeof(double);
            tpUtmYData.ReadOnly = DefaultableBoolean.True;
            tpUtmXData.DataType = typeof(double);
            tpUtmXData.ReadOnly = DefaultableBoolean.True;
            tpUtmZData.DataType = typeof(double);
            tpUtmZData.ReadOnly = DefaultableBoolean.True;
            tpDateData.DataType = typeof(DateTime);
            tpDateData.ReadOnly = DefaultableBoolean.True;
            tpTimeData.DataType = typeof(DateTime);
            tpTimeData.ReadOnly = DefaultableBoolean.True;
            tpsBand.Columns.AddRange(new[] { tpNumberData, tpLatitudeData, tpLongitudeData, tpElevationData, tpUtmYData, tpUtmXData, tpUtmZData, tpDateData, tpTimeData });
            trackPointsBand.ChildBands.AddRange(new[] { tpsBand });
            tracksData.ReadOnly = DefaultableBoolean.True;
            trackPointsBand.Columns.AddRange(new[] { tracksData });

            // Set up the wps band hierarchy
            wpNumberData.DataType = typeof(decimal);
            wpPhotosCountData.DataType = typeof(decimal);
            wpPhotosCountData.ReadOnly = DefaultableBoolean.True;
            wpPhotosData.DataType = typeof(Bitmap);
            wpLatitudeData.DataType = typeof(double);
            wpLatitudeData.ReadOnly = DefaultableBoolean.True;
            wpLongitudeData.DataType = typeof(double);
            wpLongitudeData.ReadOnly = DefaultableBoolean.True;
            wpElevationData.DataType = typeof(double);
            wpElevationData.ReadOnly = DefaultableBoolean.False;
            wpUtmYData.DataType = typeof(double);
            wpUtmYData.ReadOnly = DefaultableBoolean.True;
            wpUtmXData.DataType = typeof(double);
            wpUtmXData.ReadOnly = DefaultableBoolean.True;
            wpUtmZData.DataType = typeof(double);
            wpUtmZData.ReadOnly = DefaultableBoolean.True;
            wpDateData.DataType = typeof(DateTime);
            wpTimeData.DataType = typeof(DateTime);
            wpsBand.Columns.AddRange(new[] { wpNumberData, wpPictographData, wpNameData, wpDescriptionData, wpPhotosCountData, wpPhotosData, wpLatitudeData, wpLongitudeData, wpElevationData, wpUtmYData, wpUtmXData, wpUtmZData, wpUrlData, wpDateData, wpTimeData });
            waypointsBand.ChildBands.AddRange(new[] { wpsBand });
            waysData.ReadOnly = DefaultableBoolean.True;
            waypointsBand.Columns.AddRange(new[] { waysData });
            waypointsBand.ReadOnly = DefaultableBoolean.True;

            // Set up the main rutas band hierarchy
            this.ultraDataSource1.Band.ChildBands.AddRange(new[] { trackPointsBand, waypointsBand });
            numberData.DataType = typeof(decimal);
            dateRecordedData.DataType = typeof(DateTime);
            dateUploadedData.DataType = typeof(DateTime);
            photosCountData.DataType = typeof(decimal);
            photosCountData.ReadOnly = DefaultableBoolean.True;
            photosData.DataType = typeof(Bitmap);
            loopData.DataType = typeof(bool);
            loopData.ReadOnly = DefaultableBoolean.True;
            distanceData.DataType = typeof(double);
            distanceData.ReadOnly = DefaultableBoolean.True;
            elevationMaxData.DataType = typeof(double);
            elevationMaxData.ReadOnly = DefaultableBoolean.True;
            elevationMinData.DataType = typeof(double);
            elevationMinData.ReadOnly = DefaultableBoolean.True;
            elevationUpData.DataType = typeof(double);
            elevationUpData.ReadOnly = DefaultableBoolean.True;
            elevationDownData.DataType = typeof(double);
            elevationDownData.ReadOnly = DefaultableBoolean.True;
            timeData.ReadOnly = DefaultableBoolean.True;
            trackpointsNumberData.DataType = typeof(decimal);
            trackpointsNumberData.ReadOnly = DefaultableBoolean.True;
            waypointsNumberData.DataType = typeof(decimal);
            waypointsNumberData.ReadOnly = DefaultableBoolean.True;
            utmZoneData.DataType = typeof(short);
            utmZoneData.ReadOnly = DefaultableBoolean.True;
            this.ultraDataSource1.Band.Columns.AddRange(new[] {
                numberData, userData, nameData, descriptionData, difficultyData, activityTypeData, locationData,
                dateRecordedData, dateUploadedData, urlData, photosCountData, photosData, loopData, distanceData,
                elevationMaxData, elevationMinData, elevationUpData, elevationDownData, timeData,
                trackpointsNumberData, waypointsNumberData, utmZoneData
            });
            this.ultraDataSource1.Band.Key = "Rutas";
            this.ultraDataSource1.CellDataUpdated += new CellDataUpdatedEventHandler(this.ultraDataSource1_CellDataUpdated);
            this.ultraDataSource1.CellDataRequested += new CellDataRequestedEventHandler(this.ultraDataSource1_CellDataRequested);

            // Configure the grid
            this.ultraGrid1.AllowDrop = true;
            this.ultraGrid1.DataMember = "Rutas";
            this.ultraGrid1.DataSource = this.ultraDataSource1;
            this.ultraGrid1.DisplayLayout.Appearance.BackColor = Color.White;
            this.ultraGrid1.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;

            // Configure band 0 (Rutas) layout
            rutasBand.AutoPreviewEnabled = true;

            UltraGridColumn ultraGridColumnNumber = new UltraGridColumn("Number");
            ultraGridColumnNumber.Header.VisiblePosition = 0;
            ultraGridColumnNumber.Width = 45;
            UltraGridColumn ultraGridColumnUser = new UltraGridColumn("User");
            ultraGridColumnUser.Header.VisiblePosition = 1;
            ultraGridColumnUser.MaxLength = 255;
            ultraGridColumnUser.Width = 40;
            UltraGridColumn ultraGridColumnName = new UltraGridColumn("Name");
            ultraGridColumnName.Header.VisiblePosition = 2;
            ultraGridColumnName.MaxLength = 255;
            ultraGridColumnName.Width = 95;
            UltraGridColumn ultraGridColumnDescription = new UltraGridColumn("Description");
            ultraGridColumnDescription.Header.VisiblePosition = 3;
            ultraGridColumnDescription.MaxLength = 499;
            ultraGridColumnDescription.Width = 83;
            UltraGridColumn ultraGridColumnDifficulty = new UltraGridColumn("Technical difficulty");
            ultraGridColumnDifficulty.Header.VisiblePosition = 4;
            ultraGridColumnDifficulty.Style = Infragistics.Win.UltraWinGrid.ColumnStyle.DropDownList;
            ultraGridColumnDifficulty.Width = 48;
            UltraGridColumn ultraGridColumnActivityType = new UltraGridColumn("Activity type");
            ultraGridColumnActivityType.Header.VisiblePosition = 5;
            ultraGridColumnActivityType.Style = Infragistics.Win.UltraWinGrid.ColumnStyle.DropDownList;
            ultraGridColumnActivityType.Width = 71;
            UltraGridColumn ultraGridColumnLocation = new UltraGridColumn("Location");
            ultraGridColumnLocation.Header.VisiblePosition = 6;
            ultraGridColumnLocation.MaxLength = 255;
            ultraGridColumnLocation.Width = 25;
            UltraGridColumn ultraGridColumnDateRecorded = new UltraGridColumn("Date recorded");
            ultraGridColumnDateRecorded.Format = "d";
            ultraGridColumnDateRecorded.Header.VisiblePosition = 7;
            ultraGridColumnDateRecorded.Width = 62;
            UltraGridColumn ultraGridColumnDateUploaded = new UltraGridColumn("Date uploaded");
            ultraGridColumnDateUploaded.Format = "d";
            ultraGridColumnDateUploaded.Header.VisiblePosition = 8;
            ultraGridColumnDateUploaded.Width = 27;
            UltraGridColumn ultraGridColumnURL = new UltraGridColumn("URL");
            Appearance appearanceRutasURL = new Appearance();
            appearanceRutasURL.FontData.UnderlineAsString = "True";
            appearanceRutasURL.ForeColor = Color.Blue;
            ultraGridColumnURL.CellAppearance = appearanceRutasURL;
            ultraGridColumnURL.Header.VisiblePosition = 9;
            ultraGridColumnURL.MaxLength = 255;
            ultraGridColumnURL.Width = 53;
            UltraGridColumn ultraGridColumnPhotosCount = new UltraGridColumn("Photos count");
            ultraGridColumnPhotosCount.Format = "D";
            ultraGridColumnPhotosCount.Header.VisiblePosition = 10;
            ultraGridColumnPhotosCount.Width = 44;
            UltraGridColumn ultraGridColumnPhotos = new UltraGridColumn("Photos");
            Appearance appearanceRutasPhotos = new Appearance();
            appearanceRutasPhotos.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearanceRutasPhotos.ImageVAlign = Infragistics.Win.VAlign.Middle;
            ultraGridColumnPhotos.CellAppearance = appearanceRutasPhotos;
            ultraGridColumnPhotos.Header.VisiblePosition = 11;
            ultraGridColumnPhotos.Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Image;
            ultraGridColumnPhotos.Width = 52;
            UltraGridColumn ultraGridColumnLoop = new UltraGridColumn("Loop");
            ultraGridColumnLoop.Header.VisiblePosition = 12;
            ultraGridColumnLoop.Width = 17;
            UltraGridColumn ultraGridColumnDistance = new UltraGridColumn("Distance");
            ultraGridColumnDistance.Format = "F3";
            ultraGridColumnDistance.Header.VisiblePosition = 13;
            ultraGridColumnDistance.Width = 28;
            UltraGridColumn ultraGridColumnElevationMax = new UltraGridColumn("Elevation max.");
            ultraGridColumnElevationMax.Format = "F3";
            ultraGridColumnElevationMax.Header.VisiblePosition = 14;
            ultraGridColumnElevationMax.Width = 43;
            UltraGridColumn ultraGridColumnElevationMin = new UltraGridColumn("Elevation min.");
            ultraGridColumnElevationMin.Format = "F3";
            ultraGridColumnElevationMin.Header.VisiblePosition = 15;
            ultraGridColumnElevationMin.Width = 48;
            UltraGridColumn ultraGridColumnElevationUp = new UltraGridColumn("Elevation gain uphill");
            ultraGridColumnElevationUp.Format = "F3";
            ultraGridColumnElevationUp.Header.VisiblePosition = 16;
            ultraGridColumnElevationUp.Width = 38;
            UltraGridColumn ultraGridColumnElevationDown = new UltraGridColumn("Elevation gain downhill");
            ultraGridColumnElevationDown.Format = "F3";
            ultraGridColumnElevationDown.Header.VisiblePosition = 17;
            ultraGridColumnElevationDown.Width = 39;
            UltraGridColumn ultraGridColumnTime = new UltraGridColumn("Time");
            ultraGridColumnTime.Header.VisiblePosition = 18;
            ultraGridColumnTime.Width = 57;
            UltraGridColumn ultraGridColumnTrackpoints = new UltraGridColumn("Trackpoints number");
            ultraGridColumnTrackpoints.Format = "D";
            ultraGridColumnTrackpoints.Header.VisiblePosition = 19;
            ultraGridColumnTrackpoints.Width = 20;
            UltraGridColumn ultraGridColumnWaypoints = new UltraGridColumn("Waypoints number");
            ultraGridColumnWaypoints.Format = "D";
            ultraGridColumnWaypoints.Header.VisiblePosition = 20;
            ultraGridColumnWaypoints.Width = 32;
            UltraGridColumn ultraGridColumnUTMZone = new UltraGridColumn("UTM Zone");
            ultraGridColumnUTMZone.Header.VisiblePosition = 21;
            ultraGridColumnUTMZone.Width = 34;
            UltraGridColumn ultraGridColumnTP = new UltraGridColumn("TrackPoints");
            ultraGridColumnTP.Header.VisiblePosition = 22;
            UltraGridColumn ultraGridColumnWP = new UltraGridColumn("Waypoints");
            ultraGridColumnWP.Header.VisiblePosition = 23;

            // Add columns to rutasBand
            rutasBand.Columns.AddRange(new[] {
                ultraGridColumnNumber, ultraGridColumnUser, ultraGridColumnName, ultraGridColumnDescription,
                ultraGridColumnDifficulty, ultraGridColumnActivityType, ultraGridColumnLocation, ultraGridColumnDateRecorded,
                ultraGridColumnDateUploaded, ultraGridColumnURL, ultraGridColumnPhotosCount, ultraGridColumnPhotos,
                ultraGridColumnLoop, ultraGridColumnDistance, ultraGridColumnElevationMax, ultraGridColumnElevationMin,
                ultraGridColumnElevationUp, ultraGridColumnElevationDown, ultraGridColumnTime, ultraGridColumnTrackpoints,
                ultraGridColumnWaypoints, ultraGridColumnUTMZone, ultraGridColumnTP, ultraGridColumnWP
            });

            // Configure rutasBand appearance and behavior
            rutasBand.Override.CellClickAction = CellClickAction.CellSelect;
            rutasBand.Override.DragDropIndicatorSettings.Color = Color.Blue;
            rutasBand.Override.DragDropIndicatorSettings.ShouldColorizeImage = false;

            Appearance appearanceRutasHeader = new Appearance();
            appearanceRutasHeader.BackColor = Color.FromArgb(0, 192, 192);
            appearanceRutasHeader.BackColor2 = Color.Teal;
            appearanceRutasHeader.BackGradientStyle = GradientStyle.Vertical;
            appearanceRutasHeader.ThemedElementAlpha = Alpha.UseAlphaLevel;
            rutasBand.Override.HeaderAppearance = appearanceRutasHeader;

            Appearance appearanceRutasRowSelector = new Appearance();
            appearanceRutasRowSelector.BackColor = Color.FromArgb(0, 192, 192);
            appearanceRutasRowSelector.BackColor2 = Color.Teal;
            appearanceRutasRowSelector.BackGradientStyle = GradientStyle.Vertical;
            appearanceRutasRowSelector.ForeColor = Color.White;
            rutasBand.Override.RowSelectorAppearance = appearanceRutasRowSelector;

            Appearance appearanceRutasRowSelectorHeader = new Appearance();
            appearanceRutasRowSelectorHeader.BackColor = Color.FromArgb(0, 192, 192);
            appearanceRutasRowSelectorHeader.BackColor2 = Color.Teal;
            appearanceRutasRowSelectorHeader.BackGradientStyle = GradientStyle.Vertical;
            rutasBand.Override.RowSelectorHeaderAppearance = appearanceRutasRowSelectorHeader;

            rutasBand.Override.RowSelectorNumberStyle = RowSelectorNumberStyle.RowIndex;
            rutasBand.Override.SelectTypeCell = SelectType.ExtendedAutoDrag;
            rutasBand.Override.SelectTypeRow = SelectType.Extended;

            // Configure band 1 (TrackPoints) layout
            trackPointsGridBand.ColHeadersVisible = false;

            UltraGridColumn ultraGridColumnRutas = new UltraGridColumn("Tracks");
            ultraGridColumnRutas.Header.VisiblePosition = 0;
            ultraGridColumnRutas.Width = 1020;
            UltraGridColumn ultraGridColumnTPs = new UltraGridColumn("tps");
            ultraGridColumnTPs.Header.VisiblePosition = 1;

            trackPointsGridBand.Columns.AddRange(new[] { ultraGridColumnRutas, ultraGridColumnTPs });

            Appearance appearanceTrackPointsCell = new Appearance();
            appearanceTrackPointsCell.BackColor = Color.FromArgb(255, 192, 128);
            appearanceTrackPointsCell.BackColor2 = Color.FromArgb(255, 128, 0);
            appearanceTrackPointsCell.BackGradientStyle = GradientStyle.Vertical;
            appearanceTrackPointsCell.FontData.BoldAsString = "True";
            appearanceTrackPointsCell.TextHAlignAsString = "Center";
            appearanceTrackPointsCell.TextVAlignAsString = "Middle";
            trackPointsGridBand.Override.CellAppearance = appearanceTrackPointsCell;
            trackPointsGridBand.Override.RowSelectors = DefaultableBoolean.False;

            // Configure band 2 (tps) layout
            UltraGridColumn tpColNumber = new UltraGridColumn("Number");
            tpColNumber.Header.VisiblePosition = 0;
            tpColNumber.Width = 82;
            UltraGridColumn tpColLatitude = new UltraGridColumn("Latitude");
            tpColLatitude.Format = "F10";
            tpColLatitude.Header.VisiblePosition = 1;
            tpColLatitude.Width = 112;
            UltraGridColumn tpColLongitude = new UltraGridColumn("Longitude");
            tpColLongitude.Format = "F10";
            tpColLongitude.Header.VisiblePosition = 2;
            tpColLongitude.Width = 121;
            UltraGridColumn tpColElevation = new UltraGridColumn("Elevation GPS");
            tpColElevation.Format = "F3";
            tpColElevation.Header.VisiblePosition = 3;
            tpColElevation.Width = 101;
            UltraGridColumn tpColUtmY = new UltraGridColumn("UTM Y");
            tpColUtmY.Format = "F3";
            tpColUtmY.Header.VisiblePosition = 4;
            tpColUtmY.Width = 121;
            UltraGridColumn tpColUtmX = new UltraGridColumn("UTM X");
            tpColUtmX.Format = "F3";
            tpColUtmX.Header.VisiblePosition = 5;
            tpColUtmX.Width = 105;
            UltraGridColumn tpColUtmZ = new UltraGridColumn("UTM Z ");
            tpColUtmZ.Format = "F3";
            tpColUtmZ.Header.VisiblePosition = 6;
            tpColUtmZ.Width = 96;
            UltraGridColumn tpColDate = new UltraGridColumn("Date");
            tpColDate.Format = "d";
            tpColDate.Header.VisiblePosition = 7;
            tpColDate.Width = 93;
            UltraGridColumn tpColTime = new UltraGridColumn("Time");
            tpColTime.Format = "HH:mm:ss";
            tpColTime.Header.VisiblePosition = 8;
            tpColTime.Width = 120;

            tpsGridBand.Columns.AddRange(new[] { tpColNumber, tpColLatitude, tpColLongitude, tpColElevation, tpColUtmY, tpColUtmX, tpColUtmZ, tpColDate, tpColTime });

            Appearance appearanceTpsHeader = new Appearance();
            appearanceTpsHeader.BackColor = Color.FromArgb(255, 192, 128);
            appearanceTpsHeader.BackColor2 = Color.FromArgb(255, 128, 0);
            appearanceTpsHeader.BackGradientStyle = GradientStyle.Vertical;
            appearanceTpsHeader.FontData.BoldAsString = "True";
            appearanceTpsHeader.ForeColor = Color.Black;
            tpsGridBand.Override.HeaderAppearance = appearanceTpsHeader;

            Appearance appearanceTpsRowSelector = new Appearance();
            appearanceTpsRowSelector.BackColor = Color.FromArgb(255, 192, 128);
            appearanceTpsRowSelector.BackColor2 = Color.FromArgb(255, 128, 0);
            appearanceTpsRowSelector.BackGradientStyle = GradientStyle.Vertical;
            tpsGridBand.Override.RowSelectorAppearance = appearanceTpsRowSelector;

            Appearance appearanceTpsRowSelectorHeader = new Appearance();
            appearanceTpsRowSelectorHeader.BackColor = Color.FromArgb(255, 192, 128);
            appearanceTpsRowSelectorHeader.BackColor2 = Color.FromArgb(255, 128, 0);
            appearanceTpsRowSelectorHeader.BackGradientStyle = GradientStyle.Vertical;
            tpsGridBand.Override.RowSelectorHeaderAppearance = appearanceTpsRowSelectorHeader;

            tpsGridBand.Override.RowSelectorNumberStyle = RowSelectorNumberStyle.RowIndex;
            tpsGridBand.Override.RowSelectorWidth = 50;

            // Configure band 3 (Waypoints) layout
            waypointsGridBand.ColHeadersVisible = false;

            UltraGridColumn ultraGridColumnWaypointsWays = new UltraGridColumn("Ways");
            ultraGridColumnWaypointsWays.Format = "D";
            ultraGridColumnWaypointsWays.Header.VisiblePosition = 0;
            ultraGridColumnWaypointsWays.Width = 1020;
            UltraGridColumn ultraGridColumnWaypointsWps = new UltraGridColumn("wps");
            ultraGridColumnWaypointsWps.Header.VisiblePosition = 1;

            waypointsGridBand.Columns.AddRange(new[] { ultraGridColumnWaypointsWays, ultraGridColumnWaypointsWps });

            Appearance appearanceWaypointsCell = new Appearance();
            appearanceWaypointsCell.BackColor = Color.FromArgb(0, 192, 0);
            appearanceWaypointsCell.BackColor2 = Color.Green;
            appearanceWaypointsCell.BackGradientStyle = GradientStyle.Vertical;
            appearanceWaypointsCell.FontData.BoldAsString = "True";
            appearanceWaypointsCell.ForeColor = Color.White;
            appearanceWaypointsCell.TextHAlignAsString = "Center";
            appearanceWaypointsCell.TextVAlignAsString = "Middle";
            waypointsGridBand.Override.CellAppearance = appearanceWaypointsCell;
            waypointsGridBand.Override.RowSelectors = DefaultableBoolean.False;

            // Configure band 4 (wps) layout
            UltraGridColumn wpColNumber = new UltraGridColumn("Number");
            wpColNumber.Format = "";
            wpColNumber.Header.VisiblePosition = 0;
            wpColNumber.Width = 63;
            UltraGridColumn wpColPictograph = new UltraGridColumn("Pictograph");
            wpColPictograph.Header.VisiblePosition = 1;
            wpColPictograph.Style = Infragistics.Win.UltraWinGrid.ColumnStyle.DropDownList;
            wpColPictograph.Width = 43;
            UltraGridColumn wpColName = new UltraGridColumn("Name");
            wpColName.Header.VisiblePosition = 2;
            wpColName.MaxLength = 255;
            wpColName.Width = 81;
            UltraGridColumn wpColDescription = new UltraGridColumn("Description");
            wpColDescription.Header.VisiblePosition = 3;
            wpColDescription.MaxLength = 255;
            wpColDescription.Width = 48;
            UltraGridColumn wpColPhotosCount = new UltraGridColumn("Photos count");
            wpColPhotosCount.Header.VisiblePosition = 4;
            wpColPhotosCount.Width = 45;
            UltraGridColumn wpColPhotos = new UltraGridColumn("Photos");
            Appearance appearanceWpsPhotos = new Appearance();
            appearanceWpsPhotos.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearanceWpsPhotos.ImageVAlign = Infragistics.Win.VAlign.Middle;
            wpColPhotos.CellAppearance = appearanceWpsPhotos;
            wpColPhotos.Header.VisiblePosition = 5;
            wpColPhotos.Style = Infragistics.Win.UltraWinGrid.ColumnStyle.Image;
            wpColPhotos.Width = 81;
            UltraGridColumn wpColLatitude = new UltraGridColumn("Latitude");
            wpColLatitude.Format = "F10";
            wpColLatitude.Header.VisiblePosition = 6;
            wpColLatitude.Width = 74;
            UltraGridColumn wpColLongitude = new UltraGridColumn("Longitude");
            wpColLongitude.Format = "F10";
            wpColLongitude.Header.VisiblePosition = 7;
            wpColLongitude.Width = 83;
            UltraGridColumn wpColElevation = new UltraGridColumn("Elevation GPS");
            wpColElevation.Format = "F3";
            wpColElevation.Header.VisiblePosition = 8;
            wpColElevation.Width = 69;
            UltraGridColumn wpColUtmY = new UltraGridColumn("UTM Y");
            wpColUtmY.Format = "F3";
            wpColUtmY.Header.VisiblePosition = 9;
            wpColUtmY.Width = 76;
            UltraGridColumn wpColUtmX = new UltraGridColumn("UTM X");
            wpColUtmX.Format = "F3";
            wpColUtmX.Header.VisiblePosition = 10;
            wpColUtmX.Width = 80;
            UltraGridColumn wpColUtmZ = new UltraGridColumn("UTM Z");
            wpColUtmZ.Format = "F3";
            wpColUtmZ.Header.VisiblePosition = 11;
            wpColUtmZ.Width = 75;
            UltraGridColumn wpColUrl = new UltraGridColumn("URL");
            Appearance appearanceWpsURL = new Appearance();
            appearanceWpsURL.FontData.UnderlineAsString = "True";
            appearanceWpsURL.ForeColor = Color.Blue;
            wpColUrl.CellAppearance = appearanceWpsURL;
            wpColUrl.Header.VisiblePosition = 12;
            wpColUrl.MaxLength = 255;
            wpColUrl.Width = 41;
            UltraGridColumn wpColDate = new UltraGridColumn("Date");
            wpColDate.Format = "d";
            wpColDate.Header.VisiblePosition = 13;
            wpColDate.Width = 70;
            UltraGridColumn wpColTime = new UltraGridColumn("Time");
            wpColTime.Format = "HH:mm:ss";
            wpColTime.Header.VisiblePosition = 14;
            wpColTime.Style = Infragistics.Win.UltraWinGrid.ColumnStyle.TimeWithSpin;
            wpColTime.Width = 34;

            wpsGridBand.Columns.AddRange(new[] { wpColNumber, wpColPictograph, wpColName, wpColDescription, wpColPhotosCount, wpColPhotos, wpColLatitude, wpColLongitude, wpColElevation, wpColUtmY, wpColUtmX, wpColUtmZ, wpColUrl, wpColDate, wpColTime });

            Appearance appearanceWpsHeader = new Appearance();
            appearanceWpsHeader.BackColor = Color.FromArgb(0, 192, 0);
            appearanceWpsHeader.BackColor2 = Color.Green;
            appearanceWpsHeader.BackGradientStyle = GradientStyle.Vertical;
            wpsGridBand.Override.HeaderAppearance = appearanceWpsHeader;

            Appearance appearanceWpsRowSelector = new Appearance();
            appearanceWpsRowSelector.BackColor = Color.FromArgb(0, 192, 0);
            appearanceWpsRowSelector.BackColor2 = Color.Green;
            appearanceWpsRowSelector.BackGradientStyle = GradientStyle.Vertical;
            appearanceWpsRowSelector.ForeColor = Color.White;
            wpsGridBand.Override.RowSelectorAppearance = appearanceWpsRowSelector;

            Appearance appearanceWpsRowSelectorHeader = new Appearance();
            appearanceWpsRowSelectorHeader.BackColor = Color.FromArgb(0, 192, 0);
            appearanceWpsRowSelectorHeader.BackColor2 = Color.Green;
            appearanceWpsRowSelectorHeader.BackGradientStyle = GradientStyle.Vertical;
            wpsGridBand.Override.RowSelectorHeaderAppearance = appearanceWpsRowSelectorHeader;

            wpsGridBand.Override.RowSelectorNumberStyle = RowSelectorNumberStyle.RowIndex;

            // Add bands to BandsSerializer
            this.ultraGrid1.DisplayLayout.BandsSerializer.Add(rutasBand);
            this.ultraGrid1.DisplayLayout.BandsSerializer.Add(trackPointsGridBand);
            this.ultraGrid1.DisplayLayout.BandsSerializer.Add(tpsGridBand);
            this.ultraGrid1.DisplayLayout.BandsSerializer.Add(waypointsGridBand);
            this.ultraGrid1.DisplayLayout.BandsSerializer.Add(wpsGridBand);

            // Configure display layout
            this.ultraGrid1.DisplayLayout.LoadStyle = LoadStyle.LoadOnDemand;
            this.ultraGrid1.DisplayLayout.Override.AllowRowFiltering = DefaultableBoolean.True;
            Appearance appearanceCardArea = new Appearance();
            appearanceCardArea.BackColor = Color.Transparent;
            this.ultraGrid1.DisplayLayout.Override.CardAreaAppearance = appearanceCardArea;
            this.ultraGrid1.DisplayLayout.Override.CellClickAction = CellClickAction.CellSelect;
            Appearance appearanceHeader = new Appearance();
            appearanceHeader.BackColor = Color.FromArgb(89, 135, 214);
            appearanceHeader.BackColor2 = Color.FromArgb(7, 59, 150);
            appearanceHeader.BackGradientStyle = GradientStyle.Vertical;
            appearanceHeader.FontData.BoldAsString = "True";
            appearanceHeader.FontData.Name = "Arial";
            appearanceHeader.FontData.SizeInPoints = 10f;
            appearanceHeader.ForeColor = Color.White;
            appearanceHeader.ThemedElementAlpha = Alpha.UseAlphaLevel;
            this.ultraGrid1.DisplayLayout.Override.HeaderAppearance = appearanceHeader;
            this.ultraGrid1.DisplayLayout.Override.RowSelectorHeaderStyle = RowSelectorHeaderStyle.ColumnChooserButton;
            Appearance appearanceSelectedRow = new Appearance();
            appearanceSelectedRow.BackColor = Color.FromArgb(128, 128, 255);
            appearanceSelectedRow.BackColor2 = Color.Blue;
            appearanceSelectedRow.BackGradientStyle = GradientStyle.Vertical;
            this.ultraGrid1.DisplayLayout.Override.SelectedRowAppearance = appearanceSelectedRow;
            this.ultraGrid1.DisplayLayout.ViewStyleBand = ViewStyleBand.OutlookGroupBy;

            // Configure grid position and size
            this.ultraGrid1.Dock = DockStyle.Fill;
            this.ultraGrid1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ultraGrid1.Location = new Point(0, 0);
            this.ultraGrid1.Name = "ultraGrid1";
            this.ultraGrid1.Size = new Size(1060, 286);
            this.ultraGrid1.TabIndex = 2;
            this.ultraGrid1.UpdateMode = Infragistics.Win.UltraWinGrid.UpdateMode.OnCellChangeOrLostFocus;

            // Wire up grid events
            this.ultraGrid1.AfterRowActivate += new EventHandler(this.ultraGrid1_AfterRowActivate);
            this.ultraGrid1.AfterRowResize += new RowEventHandler(this.ultraGrid1_AfterRowResize);
            this.ultraGrid1.AfterSelectChange += new AfterSelectChangeEventHandler(this.ultraGrid1_AfterSelectChange);
            this.ultraGrid1.BeforeCellUpdate += new BeforeCellUpdateEventHandler(this.ultraGrid1_BeforeCellUpdate);
            this.ultraGrid1.ClickCell += new ClickCellEventHandler(this.ultraGrid1_ClickCell);
            this.ultraGrid1.DoubleClickCell += new DoubleClickCellEventHandler(this.ultraGrid1_DoubleClickCell);
            this.ultraGrid1.DoubleClickRow += new DoubleClickRowEventHandler(this.ultraGrid1_DoubleClickRow);
            this.ultraGrid1.DragDrop += new DragEventHandler(this.ultraGrid1_DragDrop);
            this.ultraGrid1.DragOver += new DragEventHandler(this.ultraGrid1_DragOver);
            this.ultraGrid1.InitializeLayout += new InitializeLayoutEventHandler(this.ultraGrid1_InitializeLayout);
            this.ultraGrid1.KeyDown += new KeyEventHandler(this.ultraGrid1_KeyDown);
            this.ultraGrid1.KeyPress += new KeyPressEventHandler(this.ultraGrid1_KeyPress);
            this.ultraGrid1.MouseDown += new MouseEventHandler(this.ultraGrid1_MouseDown);
            this.ultraGrid1.SelectionDrag += new CancelEventHandler(this.ultraGrid1_SelectionDrag);

            // Configure UltraGridExcelExporter
            this.ultraGridExcelExporter1.ExportFormulas = false;
            this.ultraGridExcelExporter1.HeaderCellExporting += new Infragistics.Win.UltraWinGrid.ExcelExport.HeaderCellExportingEventHandler(this.ultraGridExcelExporter1_HeaderCellExporting);
            this.ultraGridExcelExporter1.InitializeRow += new Infragistics.Win.UltraWinGrid.ExcelExport.InitializeRowEventHandler(this.ultraGridExcelExporter1_InitializeRow);
            this.ultraGridExcelExporter1.RowExporting += new Infragistics.Win.UltraWinGrid.ExcelExport.RowExportingEventHandler(this.ultraGridExcelExporter1_RowExporting);

            // Configure UltraGridDocumentExporter
            this.ultraGridDocumentExporter1.TargetPaperSize = new Infragistics.Documents.Report.PageSize(595f, 842f);
            this.ultraGridDocumentExporter1.HeaderCellExporting += new System.EventHandler<Infragistics.Win.UltraWinGrid.DocumentExport.HeaderCellExportingEventArgs>(this.ultraGridDocumentExporter1_HeaderCellExporting);
            this.ultraGridDocumentExporter1.InitializeRow += new System.EventHandler<Infragistics.Win.UltraWinGrid.DocumentExport.DocumentExportInitializeRowEventArgs>(this.ultraGridDocumentExporter1_InitializeRow);
            this.ultraGridDocumentExporter1.RowExporting += new System.EventHandler<Infragistics.Win.UltraWinGrid.DocumentExport.RowExportingEventArgs>(this.ultraGridDocumentExporter1_RowExporting);

            // Configure the UserControl itself
            SizeF controlSize = new SizeF(6f, 13f);
            this.AutoScaleDimensions = controlSize;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.ultraGrid1);
            this.Name = "TableMimefen";
            this.Size = new Size(1060, 286);
            ((ISupportInitialize)(this.ultraDataSource1)).EndInit();
            ((ISupportInitialize)(this.ultraGrid1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Insert alone, or Ctrl with the numpad plus, requests a new item when no cell is being
        /// edited. The remaining keys act only on data rows.
        /// </summary>
        public void ultraGrid1_KeyDown(object sender, KeyEventArgs e)
        {
            if (((e.KeyCode == Keys.Insert && !e.Alt) && !e.Control && !e.Shift) || ((e.KeyCode == Keys.Add) && (e.Control)))
            {
                if (this.ultraGrid1.ActiveCell == null || !this.ultraGrid1.ActiveCell.IsInEditMode)
                {
                    Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_NUEVA, 0);
                    e.Handled = true;
                    return;
                }
            }

            if (this.ultraGrid1.ActiveRow != null && this.ultraGrid1.ActiveRow.IsDataRow)
            {
                if (this.ultraGrid1.ActiveCell == null || !this.ultraGrid1.ActiveCell.IsInEditMode)
                {
                    // Numpad minus alone, outside edit mode, requests deletion with VWI_BORRAR.
                    if (((e.KeyCode == Keys.Subtract) && !e.Alt) && !e.Control && !e.Shift)
                    {
                        Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_BORRAR, 0);
                        e.Handled = true;
                        return;
                    }
                }

                // -1 means nothing to send. Delete alone outside edit mode sets it to 1, which is
                // sent as wParam.
                int borrarTipo = -1;
                if (((e.KeyCode == Keys.Delete && !e.Alt) && !e.Control) && !e.Shift)
                {
                    borrarTipo = 1;
                    if (this.ultraGrid1.ActiveCell != null)
                        if (this.ultraGrid1.ActiveCell.IsInEditMode)
                        {
                            borrarTipo = -1;
                        }
                }

                // Return on an editable cell opens the editor; a Delete in the same event is then
                // not sent.
                if ((this.ultraGrid1.ActiveCell != null && !this.ultraGrid1.ActiveCell.Column.IsReadOnly) && (!this.ultraGrid1.ActiveCell.IsInEditMode && e.KeyCode == Keys.Return))
                {
                    borrarTipo = -1;
                    this.ultraGrid1.PerformAction(UltraGridAction.EnterEditMode);
                }
                else if ((this.ultraGrid1.ActiveCell != null && !this.ultraGrid1.ActiveCell.Column.IsReadOnly) && (this.ultraGrid1.ActiveCell.IsInEditMode && e.KeyCode == Keys.Return))
                {
                    // Return while editing commits the row and moves to the next one.
                    borrarTipo = -1;
                    this.ultraGrid1.PerformAction(UltraGridAction.CommitRow);
                    this.ultraGrid1.PerformAction(UltraGridAction.NextRow);
                }

                // The key is marked handled only when a message will be sent.
                if (borrarTipo != -1)
                {
                    e.Handled = true;
                }

                if (borrarTipo != -1)
                {
                    Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, (uint)borrarTipo, 0);
                }
            }
        }

        /// <summary>
        /// Clears the status text first. Editing is entered only when the last press was not the
        /// right button. A double-click on a Photos cell (index 11 in Rutas, 5 in wps) also sends
        /// VWI_IMAGEN before the editor opens.
        /// </summary>
        public void ultraGrid1_DoubleClickCell(object sender, DoubleClickCellEventArgs e)
        {
            Module1.Empty((ATL.CSimpleStringT*)this.stringEstado);

            if (!botonSiguiente)
                if (e.Cell.Row != null && e.Cell.Row.IsDataRow && (!e.Cell.IsInEditMode && !e.Cell.Column.IsReadOnly))
                {
                    if ((e.Cell.Row.Band.Key == "Rutas" && e.Cell.Column.Index == 11) || (e.Cell.Row.Band.Key == "wps" && e.Cell.Column.Index == 5))
                    {
                        Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_IMAGEN, 0);
                    }

                    this.ultraGrid1.PerformAction(UltraGridAction.EnterEditMode);
                }
        }

        /// <summary>
        /// Records the button for the double-click that may follow.
        /// </summary>
        public void ultraGrid1_MouseDown(object sender, MouseEventArgs e)
        {
            this.botonSiguiente = (e.Button == MouseButtons.Right);
        }

        /// <summary>
        /// A selection drag starts only from a Photos cell of a trail or waypoint row that has at
        /// least one photo. Any other selection drag is cancelled.
        /// </summary>
        public void ultraGrid1_SelectionDrag(object sender, CancelEventArgs e)
        {
            this.dragRuta = null;
            this.dragWayPoint = null;
            if (this.ultraGrid1.ActiveCell != null)
                if (this.ultraGrid1.ActiveCell.Band.Key == "Rutas" || this.ultraGrid1.ActiveCell.Band.Key == "wps")
                    if (this.ultraGrid1.ActiveCell.Column.Key == "Photos")
                    {
                        _WAYPOINT* pDragWP;
                        _RUTA* pDragRuta;
                        UltraDataRow drow;

                        drow = (UltraDataRow)this.ultraGrid1.ActiveCell.Row.ListObject;
                        this.dragWayPoint = null;
                        // The source trail is always recorded; for a wps cell, the waypoint is
                        // found by its row index within that trail.
                        this.dragRuta = this.DameRutaSegunFila(drow);

                        if (this.ultraGrid1.ActiveCell.Band.Key == "wps")
                        {
                            pDragWP = Module1.DameWayPoint(this.lib, this.dragRuta, drow.Index);
                            this.dragWayPoint = pDragWP;

                            // A waypoint with no photos cancels the drag and clears both source
                            // pointers.
                            if (pDragWP->WP_FotosCount == 0)
                            {
                                this.dragRuta = null;
                                this.dragWayPoint = null;
                                e.Cancel = true;
                                return;
                            }
                        }
                        else
                        {
                            pDragRuta = this.dragRuta;
                            if (pDragRuta->RUTA_FotosCount == 0)
                            {
                                this.dragRuta = null;
                                this.dragWayPoint = null;
                                e.Cancel = true;
                                return;
                            }
                        }

                        // The payload is the selected cells, but ultraGrid1_DragDrop reads the
                        // source only from dragRuta and dragWayPoint.
                        this.ultraGrid1.DoDragDrop(this.ultraGrid1.Selected.Cells, DragDropEffects.Move);
                        return;
                    }

            e.Cancel = true;
        }

        /// <summary>
        /// Always allows Move. Within 20 pixels of the top or bottom edge it scrolls one line; for
        /// example, with a height of 286 the grid scrolls down below y = 266.
        /// </summary>
        public void ultraGrid1_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
            Point pscr = new Point(e.X, e.Y);
            Point plocal = this.ultraGrid1.PointToClient(pscr);
            if (plocal.Y < 20)
            {
                this.ultraGrid1.ActiveRowScrollRegion.Scroll(RowScrollAction.LineUp);
            }
            else
            {
                int ih = this.ultraGrid1.Height - 20;
                if (plocal.Y > ih)
                {
                    this.ultraGrid1.ActiveRowScrollRegion.Scroll(RowScrollAction.LineDown);
                }
            }
        }

        /// <summary>
        /// Saves a resized row height as the default: AncNom for trails and AncDes for waypoints.
        /// ultraGrid1_InitializeLayout reads these back.
        /// </summary>
        public void ultraGrid1_AfterRowResize(object sender, RowEventArgs e)
        {
            if (!this.inicializando)
            {
                if (e.Row.Band.Key == "Rutas")
                {
                    this.dft->AncNom = e.Row.Height;
                }

                if (e.Row.Band.Key == "wps")
                {
                    this.dft->AncDes = e.Row.Height;
                }
            }
        }

        /// <summary>
        /// Recomputes selection flags in two passes. The first pass walks every trail, track point
        /// and waypoint in the library and sets the flag to 1 only on the active node. The second
        /// pass sets it on each selected row. The else branch belongs to the inner condition, so
        /// nothing is sent while initializing.
        /// </summary>
        public void ultraGrid1_AfterSelectChange(object sender, AfterSelectChangeEventArgs e)
        {
            if (!this.inicializando)
                if (this.lib != null && this.lib->Primera != null && this.ultraGrid1.ActiveRow != null && this.ultraGrid1.ActiveRow.IsDataRow)
                {
                    _RUTA* pRuta;
                    _TRACKPOINT* pTP;
                    _WAYPOINT* pWP;
                    int sel;
                    int i;
                    UltraDataRow drow2;
                    _TRACKPOINT* pTP2;
                    UltraDataRow drow1;
                    _WAYPOINT* pWP2;

                    // First pass: the linked lists are walked through Siguiente until null.
                    pRuta = this.lib->Primera;
                    if (pRuta != null)
                    {
                        do
                        {
                            pTP = pRuta->TrackPoints;
                            if (pTP != null)
                            {
                                do
                                {
                                    _TRACKPOINT* myTp;

                                    myTp = this.tpActivo;
                                    if (myTp != null && pTP == myTp)
                                    {
                                        sel = 1;
                                    }
                                    else
                                    {
                                        sel = 0;
                                    }

                                    pTP->TP_Seleccionado = sel;

                                    pTP = pTP->Siguiente;
                                } while (pTP != null);
                            }

                            pWP = pRuta->WayPoints;
                            if (pWP != null)
                            {
                                do
                                {
                                    _WAYPOINT* myWp;

                                    myWp = this.wpActivo;
                                    if (myWp != null && pWP == myWp)
                                    {
                                        sel = 1;
                                    }
                                    else
                                    {
                                        sel = 0;
                                    }

                                    pWP->WP_Seleccionado = sel;

                                    pWP = pWP->Siguiente;
                                } while (pWP != null);
                            }

                            _RUTA* myRt;

                            myRt = this.rutaActiva;
                            if (myRt != null && pRuta == myRt)
                            {
                                sel = 1;
                            }
                            else
                            {
                                sel = 0;
                            }

                            pRuta->RUTA_Seleccionada = sel;

                            pRuta = pRuta->Siguiente;
                        } while (pRuta != null);
                    }

                    // sel is reused here as the number of selected rows. The band of the first
                    // selected row decides how every selected row is mapped.
                    sel = this.ultraGrid1.Selected.Rows.Count;
                    if (sel == 0)
                    {
                        if (this.ActualizarGMapMimefen)
                        {
                            Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_ACTUALIZATR, 0);
                        }
                    }
                    else
                    {
                        if (this.ultraGrid1.Selected.Rows[0].Band.Key == "Rutas")
                        {
                            i = 0;
                            if (0 < sel)
                            {
                                do
                                {
                                    UltraDataRow drow3;

                                    drow3 = (UltraDataRow)this.ultraGrid1.Selected.Rows[i].ListObject;
                                    Module1.DameRuta(this.lib, drow3.Index)->RUTA_Seleccionada = 1;

                                    i = i + 1;
                                } while (i < sel);
                            }
                        }

                        if (this.ultraGrid1.Selected.Rows[0].Band.Key == "tps")
                        {
                            i = 0;
                            if (0 < sel)
                            {
                                do
                                {
                                    drow2 = (UltraDataRow)this.ultraGrid1.Selected.Rows[i].ListObject;
                                    // Point rows are resolved against rutaActiva, the trail of the
                                    // active row; a lookup that returns null is skipped.
                                    pTP2 = Module1.DameTrackPoint(this.lib, this.rutaActiva, drow2.Index);
                                    if (pTP2 != null)
                                    {
                                        pTP2->TP_Seleccionado = 1;
                                    }

                                    i = i + 1;
                                } while (i < sel);
                            }
                        }

                        if (this.ultraGrid1.Selected.Rows[0].Band.Key == "wps")
                        {
                            i = 0;
                            if (0 < sel)
                            {
                                do
                                {
                                    drow1 = (UltraDataRow)this.ultraGrid1.Selected.Rows[i].ListObject;
                                    pWP2 = Module1.DameWayPoint(this.lib, this.rutaActiva, drow1.Index);
                                    if (pWP2 != null)
                                    {
                                        pWP2->WP_Seleccionado = 1;
                                    }

                                    i = i + 1;
                                } while (i < sel);
                            }
                        }

                        // Only this branch resets ActualizarGMapMimefen, so an empty selection
                        // leaves a false value in place.
                        if (this.ActualizarGMapMimefen)
                        {
                            Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_ACTUALIZATR, 0);
                        }

                        this.ActualizarGMapMimefen = true;
                    }
                }
                else
                {
                    // Sent when there is no library, the library is empty, or no data row is
                    // active.
                    Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_ACTUALIZAMAP, 0);
                }
        }

        /// <summary>
        /// Any data row, including the group rows, sets the active trail. Point rows also set
        /// tpActivo or wpActivo. VWI_MOSTRAR is sent in every case; with no active row, the
        /// previous active pointers are kept.
        /// </summary>
        public void ultraGrid1_AfterRowActivate(object sender, EventArgs e)
        {
            if (this.ultraGrid1.ActiveRow != null)
                if (this.ultraGrid1.ActiveRow.IsDataRow)
                {
                    UltraDataRow drow;

                    drow = (UltraDataRow)this.ultraGrid1.ActiveRow.ListObject;
                    this.rutaActiva = this.DameRutaSegunFila(drow);
                    this.tpActivo = null;
                    this.wpActivo = null;
                    if (drow.Band.Key == "tps")
                    {
                        this.tpActivo = Module1.DameTrackPoint(this.lib, this.rutaActiva, drow.Index);
                    }

                    if (drow.Band.Key == "wps")
                    {
                        this.wpActivo = Module1.DameWayPoint(this.lib, this.rutaActiva, drow.Index);
                    }

                    Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_MOSTRAR, 0);
                    return;
                }

            Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_MOSTRAR, 0);
        }

        /// <summary>
        /// Lets every edit proceed. The write to native memory happens in
        /// ultraDataSource1_CellDataUpdated.
        /// </summary>
        public void ultraGrid1_BeforeCellUpdate(object sender, BeforeCellUpdateEventArgs e)
        {
        }

        /// <summary>
        /// While the Elevation GPS cell is being edited, a typed '.' is swallowed and a ',' is sent
        /// in its place through SendKeys.
        /// </summary>
        public void ultraGrid1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (this.ultraGrid1.ActiveCell != null)
                if (this.ultraGrid1.ActiveCell.IsInEditMode)
                    if (this.ultraGrid1.ActiveCell.Column.Key == "Elevation GPS")
                        if (e.KeyChar == '.')
                        {
                            SendKeys.Send(",");
                            e.Handled = true;
                        }
        }

        /// <summary>
        /// The row selector header shows the column chooser button; double-clicking it asks the
        /// parent with VWI_CHOOSECOLUMNS.
        /// </summary>
        public void ultraGrid1_DoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            if (e.RowArea == RowArea.RowSelectorHeader)
            {
                Module1.SendMessageW(this.Papa->m_hWnd, WM_USUARIO, VWI_CHOOSECOLUMNS, 0);
            }
        }

        /// <summary>
        /// Rows of unselected trails and unwanted child bands are left out of the Excel file.
        /// </summary>
        public void ultraGridExcelExporter1_RowExporting(object sender, Infragistics.Win.UltraWinGrid.ExcelExport.RowExportingEventArgs e)
        {
            e.Cancel = this.LimpiaExportacion(e.GridRow, 0);
        }

        public void ultraGridExcelExporter1_InitializeRow(object sender, ExcelExportInitializeRowEventArgs e)
        {
            // Hides the same rows at row initialization, so they do not take space in the Excel
            // output.
            e.Row.Hidden = this.LimpiaExportacion(e.Row, 0);
        }

        public void ultraGridExcelExporter1_HeaderCellExporting(object sender, Infragistics.Win.UltraWinGrid.ExcelExport.HeaderCellExportingEventArgs e)
        {
            // tipo 1 keeps the headers of unselected trails, so only rows are removed.
            e.Cancel = this.LimpiaExportacion(e.GridRow, 1);
        }

        /// <summary>
        /// Same row filter as the Excel export, for the document export.
        /// </summary>
        public void ultraGridDocumentExporter1_RowExporting(object sender, Infragistics.Win.UltraWinGrid.DocumentExport.RowExportingEventArgs e)
        {
            e.Cancel = this.LimpiaExportacion(e.GridRow, 0);
        }

        public void ultraGridDocumentExporter1_InitializeRow(object sender, DocumentExportInitializeRowEventArgs e)
        {
            e.Row.Hidden = this.LimpiaExportacion(e.Row, 0);
        }

        public void ultraGridDocumentExporter1_HeaderCellExporting(object sender, Infragistics.Win.UltraWinGrid.DocumentExport.HeaderCellExportingEventArgs e)
        {
        }

        /// <summary>
        /// The cached bitmaps and container components are released only on an explicit dispose.
        /// base.Dispose(true) runs even if that cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    TableMimefen_Destructor();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else base.Dispose(false);
        }
            /// <summary>
            /// Thumbnail cache keyed by file path. A file that failed to load is stored as null, so
            /// it is not read again.
            /// </summary>
            private System.Collections.Generic.Dictionary<string, Bitmap> miniaturas = new System.Collections.Generic.Dictionary<string, Bitmap>();

        /// <summary>
        /// Gives a thumbnail 64 pixels wide with the height scaled to match. For example, a
        /// 4000×3000 image becomes 64×48. The Max guards keep the width divisor and the height at
        /// least 1, so a 1000×10 image gives 64×1. An empty path or a missing file returns null
        /// without caching.
        /// </summary>
        private Bitmap Miniatura(string fichero)
        {
            Bitmap miniatura;
            if (fichero.Length == 0 || !System.IO.File.Exists(fichero))
                return null;
            if (!this.miniaturas.TryGetValue(fichero, out miniatura))
            {
                try
                {
                    using (Image imagen = Image.FromFile(fichero))
                        miniatura = new Bitmap(imagen, 64, Math.Max(1, 64 * imagen.Height / Math.Max(1, imagen.Width)));
                }
                catch (OutOfMemoryException)
                {
                    // the file is not an image: no thumbnail
                }
                this.miniaturas[fichero] = miniatura;
            }
            return miniatura;
        }

        /// <summary>
        /// Joins a date string and a time string, parsed with the invariant culture. If both are
        /// empty, or parsing fails, it returns null. With only a time, a fixed date is prefixed, so
        /// time-only values still become a DateTime.
        /// </summary>
        private static object Fecha(string fecha, string hora)
        {
            DateTime valor;
            if (fecha.Length == 0 && hora.Length == 0)
                return null;
            if (DateTime.TryParse(fecha.Length == 0 ? "2000-01-01 " + hora : fecha + " " + hora, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out valor))
                return valor;
            return null;
        }

        /// <summary>
        /// Answers each cell request from native memory. Trail fields are read at byte offsets from
        /// the trail block, and text goes through LeerTexto(base, offset). Aggregate columns go to
        /// DatoCalculado. The group rows get a fixed caption. Point rows look up their node by row
        /// index on every request.
        /// </summary>
        public void ultraDataSource1_CellDataRequested(object sender, CellDataRequestedEventArgs e)
        {
            _RUTA* ruta = this.DameRutaSegunFila(e.Row);
            byte* r = (byte*)ruta;
            if (e.Row.Band.Key == "Rutas")
            {
                switch (e.Column.Key)
                {
                    // The native int is widened to decimal to match the column's DataType.
                    case "Number": e.Data = (decimal)*(int*)r; break;
                    case "User": e.Data = Module1.LeerTexto(r, 1516); break;
                    case "Name": e.Data = Module1.LeerTexto(r, 4); break;
                    case "Description": e.Data = Module1.LeerTexto(r, 516); break;
                    // The raw int is also the key in the ValueList built in
                    // ultraGrid1_InitializeLayout.
                    case "Technical difficulty": e.Data = *(int*)(r + 3172); break;
                    case "Activity type": e.Data = *(int*)(r + 3176); break;
                    case "Location": e.Data = Module1.LeerTexto(r, 2028); break;
                    case "Date recorded": e.Data = Fecha(Module1.LeerTexto(r, 3052), ""); break;
                    case "Date uploaded": e.Data = Fecha(Module1.LeerTexto(r, 3112), ""); break;
                    case "URL": e.Data = Module1.LeerTexto(r, 2540); break;
                    case "Photos count": e.Data = (decimal)Module1.ContarFotosRuta(this.lib, ruta); break;
                    // The int at offset 13420 chooses one of the 512-byte path slots starting at
                    // 3180. For example, 2 reads the slot at 4204.
                    case "Photos": e.Data = Miniatura(Module1.LeerTexto(r, 3180 + *(int*)(r + 13420) * 512)); break;
                    // Count of a list: index of its last node plus one.
                    case "Trackpoints number": e.Data = (decimal)(Module1.IndiceTrackPoint(this.lib, ruta, Module1.Ultimo(this.lib, ruta->TrackPoints)) + 1); break;
                    case "Waypoints number": e.Data = (decimal)(Module1.IndiceWayPoint(this.lib, ruta, Module1.Ultimo(this.lib, ruta->WayPoints)) + 1); break;
                    case "UTM Zone": e.Data = *(short*)(r + 13424); break;
                    default: e.Data = DatoCalculado(ruta, e.Column.Key); break;
                }
            }
            else if (e.Row.Band.Key == "TrackPoints")
                e.Data = "Track points";
            else if (e.Row.Band.Key == "Waypoints")
                e.Data = "Waypoints";
            else if (e.Row.Band.Key == "tps")
            {
                // Longitude is stored at +32 and latitude at +40. UTM X, Y and Z sit at +8, +16
                // and +24.
                byte* tp = (byte*)Module1.DameTrackPoint(this.lib, ruta, e.Row.Index);
                switch (e.Column.Key)
                {
                    case "Number": e.Data = (decimal)*(int*)(tp + 180); break;
                    case "Latitude": e.Data = *(double*)(tp + 40); break;
                    case "Longitude": e.Data = *(double*)(tp + 32); break;
                    case "Elevation GPS": e.Data = *(double*)(tp + 48); break;
                    case "UTM Y": e.Data = *(double*)(tp + 16); break;
                    case "UTM X": e.Data = *(double*)(tp + 8); break;
                    case "UTM Z ": e.Data = *(double*)(tp + 24); break;
                    case "Date": e.Data = Fecha(Module1.LeerTexto(tp, 56), ""); break;
                    // Time joins the date and time strings, so the cell is a DateTime shown with
                    // the HH:mm:ss format.
                    case "Time": e.Data = Fecha(Module1.LeerTexto(tp, 56), Module1.LeerTexto(tp, 116)); break;
                }
            }
            else if (e.Row.Band.Key == "wps")
            {
                byte* wp = (byte*)Module1.DameWayPoint(this.lib, ruta, e.Row.Index);
                switch (e.Column.Key)
                {
                    case "Number": e.Data = (decimal)*(int*)wp; break;
                    case "Pictograph": e.Data = *(int*)(wp + 1028); break;
                    case "Name": e.Data = Module1.LeerTexto(wp, 4); break;
                    case "Description": e.Data = Module1.LeerTexto(wp, 516); break;
                    case "Photos count": e.Data = (decimal)Module1.ContarFotos(this.lib, ruta, (_WAYPOINT*)wp); break;
                    // Same slot scheme as for trails: the int at 6152 selects a 512-byte path slot
                    // starting at 1032.
                    case "Photos": e.Data = Miniatura(Module1.LeerTexto(wp, 1032 + *(int*)(wp + 6152) * 512)); break;
                    case "Latitude": e.Data = *(double*)(wp + 6192); break;
                    case "Longitude": e.Data = *(double*)(wp + 6184); break;
                    case "Elevation GPS": e.Data = *(double*)(wp + 6200); break;
                    case "UTM Y": e.Data = *(double*)(wp + 6168); break;
                    case "UTM X": e.Data = *(double*)(wp + 6160); break;
                    case "UTM Z": e.Data = *(double*)(wp + 6176); break;
                    case "URL": e.Data = Module1.LeerTexto(wp, 6208); break;
                    case "Date": e.Data = Fecha(Module1.LeerTexto(wp, 6720), ""); break;
                    case "Time": e.Data = Fecha(Module1.LeerTexto(wp, 6720), Module1.LeerTexto(wp, 6780)); break;
                }
            }
        }

        // Loop, distance, elevation max/min/gains and time, from the track points
        private object DatoCalculado(_RUTA* ruta, string columna)
        {
            // Three-element buffers that LimitesRuta fills; index 2 holds the elevation bounds
            // used below.
            double* minimo = stackalloc double[3];
            double* maximo = stackalloc double[3];
            _TRACKPOINT* primero = ruta->TrackPoints;
            _TRACKPOINT* ultimo = Module1.Ultimo(this.lib, primero);
            double distancia = 0.0, subida = 0.0, bajada = 0.0;
            // Walks consecutive point pairs. Distance adds Distancia from +8 of one point to +8 of
            // the next. The elevation difference at +48 goes to uphill or downhill; for example,
            // elevations 100, 130, 120 give 30 up and 10 down. The walk runs for every column
            // requested here.
            for (_TRACKPOINT* tp = primero; tp != null && tp->Siguiente != null; tp = tp->Siguiente)
            {
                distancia += Module1.Distancia(null, (double*)((byte*)tp + 8), (double*)((byte*)tp->Siguiente + 8));
                double desnivel = *(double*)((byte*)tp->Siguiente + 48) - *(double*)((byte*)tp + 48);
                if (desnivel > 0.0)
                    subida += desnivel;
                else
                    bajada -= desnivel;
            }
            switch (columna)
            {
                // A loop needs a first point distinct from the last, with the two closer than
                // 100.0 in the units Distancia returns.
                case "Loop": return primero != null && primero != ultimo && Module1.Distancia(null, (double*)((byte*)primero + 8), (double*)((byte*)ultimo + 8)) < 100.0;
                case "Distance": return distancia;
                // null when the trail has no points or LimitesRuta reports failure.
                case "Elevation max.": return primero == null || !Module1.LimitesRuta(this.lib, ruta, minimo, maximo) ? (object)null : maximo[2];
                case "Elevation min.": return primero == null || !Module1.LimitesRuta(this.lib, ruta, minimo, maximo) ? (object)null : minimo[2];
                case "Elevation gain uphill": return subida;
                case "Elevation gain downhill": return bajada;
                case "Time":
                    if (primero == null)
                        return "";
                    object inicio = Fecha(Module1.LeerTexto(primero, 56), Module1.LeerTexto(primero, 116));
                    object fin = Fecha(Module1.LeerTexto(ultimo, 56), Module1.LeerTexto(ultimo, 116));
                    // Elapsed time from the first point to the last, as TimeSpan text. It is empty
                    // when either timestamp is missing or cannot be parsed.
                    return inicio == null || fin == null ? "" : ((DateTime)fin - (DateTime)inicio).ToString();
            }
            return null;
        }

        /// <summary>
        /// Writes an edited cell back to its native block: the trail block by default, or the track
        /// point or waypoint found by row index. The switch key combines band and column. Pairs
        /// that are not listed return early, so they neither mark the document modified nor rebuild
        /// the profile.
        /// </summary>
        public void ultraDataSource1_CellDataUpdated(object sender, CellDataUpdatedEventArgs e)
        {
            _RUTA* ruta = this.DameRutaSegunFila(e.Row);
            byte* bloque = (byte*)ruta;
            object valor = e.NewValue;
            // Dates are stored as yyyy-MM-dd text, and null or DBNull becomes an empty string.
            string texto = valor == null || valor is DBNull ? "" : valor is DateTime ? ((DateTime)valor).ToString("yyyy-MM-dd") : Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture);
            // Clearing a numeric or boolean cell (DBNull) changes nothing in native memory;
            // clearing text and date cells stores an empty string.
            if (valor is DBNull && e.Column.DataType != typeof(DateTime) && e.Column.DataType != typeof(string))
                return;
            if (e.Row.Band.Key == "tps")
                bloque = (byte*)Module1.DameTrackPoint(this.lib, ruta, e.Row.Index);
            if (e.Row.Band.Key == "wps")
                bloque = (byte*)Module1.DameWayPoint(this.lib, ruta, e.Row.Index);
            switch (e.Row.Band.Key + "/" + e.Column.Key)
            {
                // Rutas and wps keep Number at offset 0; tps keeps it at +180, matching the reads.
                case "Rutas/Number": case "wps/Number": *(int*)bloque = Convert.ToInt32(valor); break;
                case "tps/Number": *(int*)(bloque + 180) = Convert.ToInt32(valor); break;
                // The last argument is the capacity. Each grid MaxLength in InitializeComponent is
                // one less than it, for example 255 for 256 and 499 for 500.
                case "Rutas/User": Module1.EscribirTexto(bloque, 1516, texto, 256); break;
                case "Rutas/Name": case "wps/Name": Module1.EscribirTexto(bloque, 4, texto, 256); break;
                case "Rutas/Description": Module1.EscribirTexto(bloque, 516, texto, 500); break;
                case "wps/Description": Module1.EscribirTexto(bloque, 516, texto, 256); break;
                case "Rutas/Technical difficulty": *(int*)(bloque + 3172) = Convert.ToInt32(valor); break;
                case "Rutas/Activity type": *(int*)(bloque + 3176) = Convert.ToInt32(valor); break;
                case "wps/Pictograph": *(int*)(bloque + 1028) = Convert.ToInt32(valor); break;
                case "Rutas/Location": Module1.EscribirTexto(bloque, 2028, texto, 256); break;
                case "Rutas/Date recorded": Module1.EscribirTexto(bloque, 3052, texto, 30); break;
                case "Rutas/Date uploaded": Module1.EscribirTexto(bloque, 3112, texto, 30); break;
                case "Rutas/URL": Module1.EscribirTexto(bloque, 2540, texto, 256); break;
                case "wps/URL": Module1.EscribirTexto(bloque, 6208, texto, 256); break;
                case "tps/Elevation GPS": *(double*)(bloque + 48) = Convert.ToDouble(valor); break;
                case "wps/Elevation GPS": *(double*)(bloque + 6200) = Convert.ToDouble(valor); break;
                case "wps/Date": Module1.EscribirTexto(bloque, 6720, texto, 30); break;
                // Only the time of day is stored here. The date stays in wps/Date, and the Time
                // read joins the two.
                case "wps/Time": Module1.EscribirTexto(bloque, 6780, valor is DateTime ? ((DateTime)valor).ToString("HH:mm:ss") : texto, 30); break;
                default: return;
            }
            // Any accepted write marks the document changed and rebuilds the profile through the
            // parent dialog.
            if (this.modificado != null)
                *this.modificado = true;
            Module1.RehacerPerfil((CMimefenDlg*)this.Papa, true);
        }

        /// <summary>
        /// Applies the row heights saved by ultraGrid1_AfterRowResize. It then builds three value
        /// lists that map stored integer i to the i-th text, so a stored difficulty of 2 shows
        /// "Difficult". The activity and pictograph texts come from Module1 arrays.
        /// </summary>
        public void ultraGrid1_InitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            e.Layout.Bands["Rutas"].Override.DefaultRowHeight = this.dft->AncNom;
            e.Layout.Bands["wps"].Override.DefaultRowHeight = this.dft->AncDes;
            ValueList dificultad = e.Layout.ValueLists.Add("Technical difficulty");
            string[] textos = { "Easy", "Moderate", "Difficult", "Very difficult", "Experts only" };
            for (int i = 0; i < textos.Length; i++)
                dificultad.ValueListItems.Add(i, textos[i]);
            ValueList actividad = e.Layout.ValueLists.Add("Activity type");
            textos = Module1.Actividades;
            for (int i = 0; i < textos.Length; i++)
                actividad.ValueListItems.Add(i, textos[i]);
            ValueList pictograma = e.Layout.ValueLists.Add("Pictograph");
            textos = Module1.Pictogramas;
            for (int i = 0; i < textos.Length; i++)
                pictograma.ValueListItems.Add(i, textos[i]);
            e.Layout.Bands["Rutas"].Columns["Technical difficulty"].ValueList = dificultad;
            e.Layout.Bands["Rutas"].Columns["Activity type"].ValueList = actividad;
            e.Layout.Bands["wps"].Columns["Pictograph"].ValueList = pictograma;
        }

        public void ultraGrid1_ClickCell(object sender, ClickCellEventArgs e)
        {
            Uri url;
            // Opens a URL cell from either band only on a plain click outside edit mode, and only
            // when the value is an absolute http or https address.
            if (e.Cell.Column.Key == "URL" && !e.Cell.IsInEditMode && e.Cell.Value is string && ((string)e.Cell.Value).Length != 0
                && Uri.TryCreate((string)e.Cell.Value, UriKind.Absolute, out url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            {
                // The normalized absolute URI is handed to the shell to open.
                Process.Start(url.AbsoluteUri);
            }
        }

        // Dropping dragged photos on a trail or waypoint row moves them there
        public void ultraGrid1_DragDrop(object sender, DragEventArgs e)
        {
            // Hit-tests the drop point in client coordinates. GetContext with true also searches
            // the parent elements for the row.
            UIElement elemento = this.ultraGrid1.DisplayLayout.UIElement.ElementFromPoint(this.ultraGrid1.PointToClient(new Point(e.X, e.Y)));
            UltraGridRow fila = elemento == null ? null : (UltraGridRow)elemento.GetContext(typeof(UltraGridRow), true);
            // Only a drag started in ultraGrid1_SelectionDrag sets dragRuta, so drops from outside
            // the grid do nothing.
            if (this.dragRuta != null && fila != null && (fila.Band.Key == "Rutas" || fila.Band.Key == "wps"))
            {
                UltraDataRow drow = (UltraDataRow)fila.ListObject;
                _RUTA* ruta = this.DameRutaSegunFila(drow);
                // The target waypoint is passed for a wps row, or null when the photos go to a
                // trail.
                Module1.MoverFotos(this, ruta, fila.Band.Key == "wps" ? Module1.DameWayPoint(this.lib, ruta, drow.Index) : null);
            }
            // The source is cleared whether or not the drop moved anything.
            this.dragRuta = null;
            this.dragWayPoint = null;
        }
    }
}
