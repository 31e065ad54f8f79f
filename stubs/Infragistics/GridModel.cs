// Stand-in for Infragistics written for Mimefen: the UltraGrid object model (layout, bands, columns, rows, cells, selection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Infragistics.Shared;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
	public enum AutoFitStyle { None, ResizeAllColumns, ExtendLastColumn }
	public enum CellClickAction { Default, Edit, RowSelect, CellSelect }
	public enum RowSelectorNumberStyle { Default, None, RowIndex }
	public enum SelectType { Default, None, Single, Extended, SingleAutoDrag, ExtendedAutoDrag }
	public enum LoadStyle { PreloadRows, LoadOnDemand }
	public enum RowSelectorHeaderStyle { Default, None, ColumnChooserButton }
	public enum ViewStyleBand { Vertical, Horizontal, OutlookGroupBy }
	public enum UpdateMode { OnRowChange, OnCellChange, OnUpdate, OnRowChangeOrLostFocus, OnCellChangeOrLostFocus }
	public enum ColumnStyle { Default, Edit, DropDownList, TimeWithSpin, Image }
	public enum RowScrollAction { LineUp, LineDown, PageUp, PageDown, Top, Bottom }
	public enum RowArea { Cell, RowSelector, RowSelectorHeader }
	public enum RefreshRow { FireInitializeRow, RefreshDisplay, ReloadData }
	public enum UltraGridAction { EnterEditMode, CommitRow, NextRow }

	public delegate void ClickCellEventHandler(object sender, ClickCellEventArgs e);
	public delegate void DoubleClickCellEventHandler(object sender, DoubleClickCellEventArgs e);
	public delegate void DoubleClickRowEventHandler(object sender, DoubleClickRowEventArgs e);
	public delegate void AfterSelectChangeEventHandler(object sender, AfterSelectChangeEventArgs e);
	public delegate void BeforeCellUpdateEventHandler(object sender, BeforeCellUpdateEventArgs e);
	public delegate void RowEventHandler(object sender, RowEventArgs e);
	public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);

	public class ClickCellEventArgs : EventArgs { public ClickCellEventArgs(UltraGridCell cell) { Cell = cell; } public UltraGridCell Cell { get; } }
	public class DoubleClickCellEventArgs : EventArgs { public DoubleClickCellEventArgs(UltraGridCell cell) { Cell = cell; } public UltraGridCell Cell { get; } }
	public class RowEventArgs : EventArgs { public RowEventArgs(UltraGridRow row) { Row = row; } public UltraGridRow Row { get; } }
	public class DoubleClickRowEventArgs : RowEventArgs { public DoubleClickRowEventArgs(UltraGridRow row, RowArea area) : base(row) { RowArea = area; } public RowArea RowArea { get; } }
	public class AfterSelectChangeEventArgs : EventArgs { public AfterSelectChangeEventArgs(Type type) { Type = type; } public Type Type { get; } }
	public class InitializeLayoutEventArgs : EventArgs { public InitializeLayoutEventArgs(UltraGridLayout layout) { Layout = layout; } public UltraGridLayout Layout { get; } }
	public class BeforeCellUpdateEventArgs : CancelEventArgs
	{
		public BeforeCellUpdateEventArgs(UltraGridCell cell, object newValue) { Cell = cell; NewValue = newValue; }
		public UltraGridCell Cell { get; }
		public object NewValue { get; }
	}

	public class DragDropIndicatorSettings { public Color Color { get; set; } public bool ShouldColorizeImage { get; set; } }

	// Settings a band may give and the layout gives for all bands; the band's own win.
	public class UltraGridOverride
	{
		internal Appearance header, rowSel, rowSelHeader, cell, cardArea, selRow;
		public Appearance HeaderAppearance { get => header ?? (header = new Appearance()); set => header = value; }
		public Appearance RowSelectorAppearance { get => rowSel ?? (rowSel = new Appearance()); set => rowSel = value; }
		public Appearance RowSelectorHeaderAppearance { get => rowSelHeader ?? (rowSelHeader = new Appearance()); set => rowSelHeader = value; }
		public Appearance CellAppearance { get => cell ?? (cell = new Appearance()); set => cell = value; }
		public Appearance CardAreaAppearance { get => cardArea ?? (cardArea = new Appearance()); set => cardArea = value; }
		public Appearance SelectedRowAppearance { get => selRow ?? (selRow = new Appearance()); set => selRow = value; }
		public DragDropIndicatorSettings DragDropIndicatorSettings { get; } = new DragDropIndicatorSettings();
		public CellClickAction CellClickAction { get; set; }
		public RowSelectorNumberStyle RowSelectorNumberStyle { get; set; }
		public SelectType SelectTypeCell { get; set; }
		public SelectType SelectTypeRow { get; set; }
		public DefaultableBoolean RowSelectors { get; set; }
		public int RowSelectorWidth { get; set; }
		/// <summary>
		/// Nothing reads this in this stub, so no filter row or filter icons appear, unlike
		/// Infragistics.
		/// </summary>
		public DefaultableBoolean AllowRowFiltering { get; set; }
		public DefaultableBoolean AllowUpdate { get; set; }
		/// <summary>
		/// Only the width and look of the row selector header are used here; ColumnChooserButton
		/// draws no button, unlike Infragistics.
		/// </summary>
		public RowSelectorHeaderStyle RowSelectorHeaderStyle { get; set; }
		public int DefaultRowHeight { get; set; }
	}

	public class UltraGridLayout
	{
		internal UltraGridLayout(UltraGrid grid) { Grid = grid; Bands = new BandsCollection(this); BandsSerializer = new BandsSerializer(this); }
		public UltraGrid Grid { get; }
		public Appearance Appearance { get; set; } = new Appearance();
		/// <summary>
		/// The grid's layout acts only on ResizeAllColumns, so ExtendLastColumn works like None in
		/// this stub, whereas Infragistics widens the last column to fill the grid.
		/// </summary>
		public AutoFitStyle AutoFitStyle { get; set; }
		/// <summary>
		/// Stored only: rows here are made as each row collection is first read, whereas
		/// Infragistics with PreloadRows creates every row when the grid is bound.
		/// </summary>
		public LoadStyle LoadStyle { get; set; }
		/// <summary>
		/// Stored only: this stub always paints the hierarchical view, so OutlookGroupBy shows no
		/// group-by box, unlike Infragistics.
		/// </summary>
		public ViewStyleBand ViewStyleBand { get; set; }
		public UltraGridOverride Override { get; } = new UltraGridOverride();
		public ValueListsCollection ValueLists { get; } = new ValueListsCollection();
		// The grid bands, one per data band, in depth-first order.
		public BandsCollection Bands { get; }
		// Band settings given before binding, matched to the data bands by key.
		public BandsSerializer BandsSerializer { get; }
		public UIElement UIElement => new UIElement(Grid.RowAt, null);
	}

	public class BandsSerializer : KeyedList<UltraGridBand>
	{
		readonly UltraGridLayout layout;
		internal BandsSerializer(UltraGridLayout layout) { this.layout = layout; }
		internal override void Changed(UltraGridBand b) => layout.Bands.Invalidate();
	}

	// Built from the data source's bands when first asked for; each takes the serialized band of its key.
	public class BandsCollection : KeyedList<UltraGridBand>
	{
		readonly UltraGridLayout layout;
		List<UltraGridBand> built;
		internal BandsCollection(UltraGridLayout layout) { this.layout = layout; }
		internal void Invalidate() { built = null; layout.Grid.OnBandsReset(); }
		internal override List<UltraGridBand> Items => built ?? (built = Build());

		List<UltraGridBand> Build()
		{
			var res = new List<UltraGridBand>();
			if (layout.Grid.DataSource is UltraDataSource ds) Add(res, ds.Band, null);
			return res;
		}

		void Add(List<UltraGridBand> res, UltraDataBand db, UltraGridBand parent)
		{
			var ser = layout.BandsSerializer;
			var gb = ser.Items.Find(b => !res.Contains(b) && b.Key == db.Key && b.parentIndex == (parent?.Index ?? -1))
				?? ser.Items.Find(b => !res.Contains(b) && string.Equals(b.Key, db.Key, StringComparison.OrdinalIgnoreCase))
				?? new UltraGridBand(db.Key, parent?.Index ?? -1);
			gb.Bind(layout, db, parent, res.Count);
			res.Add(gb);
			foreach (var child in db.ChildBands)
			{
				Add(res, child, gb);
				gb.childBands.Add(res.Find(b => b.DataBand == child));
			}
		}
	}

	public class ColumnHeader
	{
		public int VisiblePosition { get; set; }
		public string Caption { get; set; }
	}

	public class UltraGridBand : KeyedSubObjectBase
	{
		internal int parentIndex, rowHeight;
		internal readonly List<UltraGridBand> childBands = new List<UltraGridBand>();
		// worked out by the grid's layout: shown columns, their x and width, where rows start
		internal List<UltraGridColumn> vcols = new List<UltraGridColumn>();
		internal int[] cx, cw;
		internal int rowLeft, selW;
		bool hidden, colHeaders = true;

		public UltraGridBand(string key, int parentIndex) { Key = key; this.parentIndex = parentIndex; Columns = new ColumnsCollection(this); }
		public UltraGridLayout Layout { get; private set; }
		public UltraDataBand DataBand { get; private set; }
		public UltraGridBand ParentBand { get; private set; }
		public int Index { get; private set; } = -1;
		public ColumnsCollection Columns { get; }
		public UltraGridOverride Override { get; } = new UltraGridOverride();
		/// <summary>
		/// Stored only: this stub draws no preview area below the rows, unlike Infragistics.
		/// </summary>
		public bool AutoPreviewEnabled { get; set; }
		public bool ColHeadersVisible { get => colHeaders; set { colHeaders = value; Layout?.Grid.Relayout(); } }
		public bool Hidden { get => hidden; set { hidden = value; Layout?.Grid.Relayout(); } }
		public int HierarchicalLevel => ParentBand == null ? 0 : ParentBand.HierarchicalLevel + 1;

		internal void Bind(UltraGridLayout layout, UltraDataBand db, UltraGridBand parent, int index)
		{
			Layout = layout; DataBand = db; ParentBand = parent; Index = index; parentIndex = parent?.Index ?? -1;
			childBands.Clear();
			foreach (var c in Columns) c.dataColumn = null;
			foreach (var dc in db.Columns) (Columns.Find(dc.Key) ?? Columns.Add(new UltraGridColumn(dc.Key) { Position = Columns.Count })).dataColumn = dc;
			foreach (var c in Columns) c.chapter = c.dataColumn == null && db.ChildBands.Exists(c.Key);
		}

		// Shown columns, in the order of their header's visible position.
		internal List<UltraGridColumn> VisibleColumns()
		{
			var l = new List<UltraGridColumn>(Columns.Items);
			l.RemoveAll(c => c.Hidden || c.chapter);
			l.Sort((a, b) => a.Header.VisiblePosition != b.Header.VisiblePosition ? a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition) : a.Index.CompareTo(b.Index));
			return l;
		}

		T Ov<T>(Func<UltraGridOverride, T> f) where T : IComparable
		{
			T own = f(Override);
			return own.CompareTo(default(T)) != 0 || Layout == null ? own : f(Layout.Override);
		}
		internal bool Numbered => Ov(o => o.RowSelectorNumberStyle) > RowSelectorNumberStyle.None;
		internal SelectType RowSelectType => Ov(o => o.SelectTypeRow);
		internal CellClickAction ClickAction => Ov(o => o.CellClickAction);
		internal int RowSelectorWidth => Ov(o => o.RowSelectors) == DefaultableBoolean.False ? 0 : Ov(o => o.RowSelectorWidth) > 0 ? Ov(o => o.RowSelectorWidth) : Numbered ? 36 : 18;
		internal int RowHeight(Font f) => rowHeight > 0 ? rowHeight : Ov(o => o.DefaultRowHeight) > 0 ? Ov(o => o.DefaultRowHeight) : f.Height + 6;
	}

	public class UltraGridColumn : KeyedSubObjectBase
	{
		internal UltraDataColumn dataColumn;
		internal bool chapter, badFormat;
		bool hidden;
		int width = 100;
		public UltraGridColumn(string key) { Key = key; }
		public UltraGridBand Band { get; internal set; }
		public int Index => Band == null ? -1 : Band.Columns.IndexOf(this);
		public ColumnHeader Header { get; } = new ColumnHeader();
		internal int Position { set => Header.VisiblePosition = value; }
		public int Width { get => width; set { width = Math.Max(1, value); Band?.Layout?.Grid.Relayout(); } }
		public bool Hidden { get => hidden; set { hidden = value; Band?.Layout?.Grid.Relayout(); } }
		public int MaxLength { get; set; }
		public string Format { get; set; }
		/// <summary>
		/// Only Image is acted on here, and it only stops editing; DropDownList and TimeWithSpin
		/// still get the plain text box, unlike Infragistics, which shows its drop-down or spin
		/// editor.
		/// </summary>
		public ColumnStyle Style { get; set; }
		public Appearance CellAppearance { get; set; }
		public ValueList ValueList { get; set; }
		public Type DataType => dataColumn?.DataType ?? typeof(object);
		// True for a column that stands for a child band rather than holding values.
		public bool IsChaptered => chapter;
		public bool IsReadOnly => chapter || dataColumn?.ReadOnly == DefaultableBoolean.True || dataColumn?.Band.ReadOnly == DefaultableBoolean.True
			|| Band?.Override.AllowUpdate == DefaultableBoolean.False || Band?.Layout?.Override.AllowUpdate == DefaultableBoolean.False;

		// The text a cell of this column shows for a value: the value list's text, else the value in Format.
		internal string Text(object v)
		{
			if (v == null || v is DBNull || v is Image) return "";
			var item = ValueList?.FindByDataValue(v);
			if (item != null) return item.ToString();
			if (!string.IsNullOrEmpty(Format) && !badFormat && v is IFormattable f)
			{
				if (v is decimal d && d == Math.Truncate(d) && Math.Abs(d) < long.MaxValue && char.ToUpper(Format[0]) == 'D') f = (long)d;
				try { return f.ToString(Format, null); } catch (FormatException) { badFormat = true; }
			}
			return Convert.ToString(v);
		}
	}

	public class ColumnsCollection : KeyedList<UltraGridColumn>
	{
		readonly UltraGridBand band;
		internal ColumnsCollection(UltraGridBand band) { this.band = band; }
		internal override void Changed(UltraGridColumn c) { if (c != null) c.Band = band; }
	}

	// The grid rows of one band under one parent row, kept in step with the data rows.
	public class RowsCollection : IEnumerable<UltraGridRow>
	{
		readonly List<UltraGridRow> list = new List<UltraGridRow>();
		readonly UltraDataRowsCollection data;
		int version = -1;
		internal RowsCollection(UltraGridBand band, UltraGridRow parent, UltraDataRowsCollection data) { Band = band; ParentRow = parent; this.data = data; }
		public UltraGridBand Band { get; }
		public UltraGridRow ParentRow { get; }
		internal List<UltraGridRow> Items
		{
			get
			{
				if (version == data.Version) return list;
				version = data.Version;
				foreach (var r in list) if (r.Data.Index < 0) Band.Layout.Grid.Forget(r); // its data row was removed
				list.RemoveAll(r => r.Data.Index < 0);
				for (int i = 0; i < data.Count; i++) if (i >= list.Count || list[i].Data != data[i]) list.Insert(i, new UltraGridRow(this, data[i]));
				return list;
			}
		}
		public int Count => Items.Count;
		public UltraGridRow this[int index] => Items[index];
		public UltraGridRow GetRowWithListIndex(int listIndex) => listIndex >= 0 && listIndex < Count ? Items[listIndex] : null;
		/// <summary>
		/// FireInitializeRow is treated like RefreshDisplay here, since this stub has no
		/// InitializeRow event, whereas Infragistics raises that event for FireInitializeRow.
		/// </summary>
		public void Refresh(RefreshRow action)
		{
			if (action == RefreshRow.ReloadData) _ = Items; // brings the rows in step with the data rows now
			Band.Layout.Grid.Relayout();
		}
		public IEnumerator<UltraGridRow> GetEnumerator() => Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
	}

	public class UltraGridChildBand : KeyedSubObjectBase
	{
		internal UltraGridChildBand(UltraGridRow parent, UltraGridBand band) { Key = band.Key; Band = band; Rows = new RowsCollection(band, parent, parent.Data.GetChildRows(band.DataBand)); }
		public UltraGridBand Band { get; }
		public RowsCollection Rows { get; }
	}

	public class ChildBandsCollection : KeyedList<UltraGridChildBand> { }

	public class UltraGridRow
	{
		ChildBandsCollection childBands;
		Dictionary<UltraGridColumn, UltraGridCell> cells;
		bool expanded, hidden;
		internal UltraGridRow(RowsCollection owner, UltraDataRow data) { ParentCollection = owner; Data = data; }
		internal readonly UltraDataRow Data;
		internal UltraGrid Grid => Band.Layout.Grid;
		public RowsCollection ParentCollection { get; }
		public UltraGridBand Band => ParentCollection.Band;
		public UltraGridRow ParentRow => ParentCollection.ParentRow;
		// The UltraDataRow this row shows.
		public object ListObject => Data;
		public int Index => Data.Index;
		/// <summary>
		/// Fixed true: this stub has no group-by or filter rows, which Infragistics reports with
		/// false.
		/// </summary>
		public bool IsDataRow => true;
		public ChildBandsCollection ChildBands
		{
			get
			{
				if (childBands != null) return childBands;
				childBands = new ChildBandsCollection();
				foreach (var b in Band.childBands) childBands.Add(new UltraGridChildBand(this, b));
				return childBands;
			}
		}
		public bool HasChild() => Band.childBands.Count > 0 && ChildBands.Items.Exists(cb => !cb.Band.Hidden && cb.Rows.Count > 0);
		public CellsCollection Cells => new CellsCollection(this);
		internal UltraGridCell Cell(UltraGridColumn c)
		{
			if (cells == null) cells = new Dictionary<UltraGridColumn, UltraGridCell>();
			if (!cells.TryGetValue(c, out var cell)) cells[c] = cell = new UltraGridCell(this, c);
			return cell;
		}
		public bool Expanded { get => expanded; set { if (expanded != value) { expanded = value; Grid.OnExpansion(this); } } }
		public bool Hidden { get => hidden; set { if (hidden != value) { hidden = value; Grid.Relayout(); } } }
		internal void ShowAgain() => hidden = false;
		// The rows of a band share one height, as when the user resizes one of them.
		public int Height { get => Band.RowHeight(Grid.Font); set { Band.rowHeight = Math.Max(4, value); Grid.Relayout(); } }
		public bool Activated { get => Grid.ActiveRow == this; set => Grid.ActiveRow = value ? this : Activated ? null : Grid.ActiveRow; }
		public bool Selected { get => Grid.Selected.Rows.Contains(this); set { if (value) Grid.Selected.Rows.Add(this); else Grid.Selected.Rows.Remove(this); } }
		public override string ToString() => Band.Key + "[" + Index + "]";
	}

	public class CellsCollection
	{
		readonly UltraGridRow row;
		internal CellsCollection(UltraGridRow row) { this.row = row; }
		public int Count => row.Band.Columns.Count;
		public UltraGridCell this[int index] => row.Cell(row.Band.Columns[index]);
		public UltraGridCell this[string key] => row.Cell(row.Band.Columns[key]);
	}

	public class UltraGridCell
	{
		object unbound;
		internal UltraGridCell(UltraGridRow row, UltraGridColumn column) { Row = row; Column = column; }
		public UltraGridRow Row { get; }
		public UltraGridColumn Column { get; }
		public UltraGridBand Band => Row.Band;
		internal Appearance appearance;
		public Appearance Appearance { get => appearance ?? (appearance = new Appearance()); set => appearance = value; }
		// Read through the data source each time (which asks its CellDataRequested handler).
		public object Value
		{
			get => Column.dataColumn != null ? Row.Data[Column.dataColumn] : unbound;
			set { if (Column.dataColumn != null) Row.Data[Column.dataColumn] = value; else unbound = value; Row.Grid.Invalidate(); }
		}
		public string Text => Column.Text(Value);
		public bool IsInEditMode => Row.Grid.EditCell == this;
		public bool Selected { get => Row.Grid.Selected.Cells.Contains(this); set { if (value) Row.Grid.Selected.Cells.Add(this); else Row.Grid.Selected.Cells.Remove(this); } }
		public override string ToString() => Text;
	}

	// A selection list; changes made through it raise the grid's AfterSelectChange.
	public class SelectedCollection<T> : IEnumerable<T> where T : class
	{
		internal readonly List<T> Items = new List<T>();
		readonly UltraGrid grid;
		internal SelectedCollection(UltraGrid grid) { this.grid = grid; }
		public int Count => Items.Count;
		public T this[int index] => Items[index];
		public bool Contains(T item) => Items.Contains(item);
		public void Add(T item) { if (grid.SetSelected(item, true)) grid.RaiseSelectChange(typeof(T)); }
		public void Remove(T item) { if (grid.SetSelected(item, false)) grid.RaiseSelectChange(typeof(T)); }
		public void Clear() { if (Items.Count == 0) return; Items.Clear(); grid.RaiseSelectChange(typeof(T)); }
		public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
	}

	public class Selected
	{
		internal Selected(UltraGrid grid) { Rows = new SelectedCollection<UltraGridRow>(grid); Cells = new SelectedCollection<UltraGridCell>(grid); }
		public SelectedCollection<UltraGridRow> Rows { get; }
		public SelectedCollection<UltraGridCell> Cells { get; }
	}

	public class RowScrollRegion
	{
		readonly UltraGrid grid;
		internal RowScrollRegion(UltraGrid grid) { this.grid = grid; }
		public void Scroll(RowScrollAction action) => grid.ScrollBy(action);
		public void ScrollRowIntoView(UltraGridRow row) => grid.ShowRow(row);
	}
}
