// Stand-in for Infragistics written for Mimefen: UltraDataSource, a virtual-mode data source with nested bands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Infragistics.Shared;

namespace Infragistics.Win.UltraWinDataSource
{
	public delegate void CellDataRequestedEventHandler(object sender, CellDataRequestedEventArgs e);
	public delegate void CellDataUpdatedEventHandler(object sender, CellDataUpdatedEventArgs e);

	public class CellDataRequestedEventArgs : EventArgs
	{
		public CellDataRequestedEventArgs(UltraDataRow row, UltraDataColumn column) { Row = row; Column = column; }
		public UltraDataRow Row { get; }
		public UltraDataColumn Column { get; }
		// The cell's value, set by the handler.
		public object Data { get; set; }
	}

	public class CellDataUpdatedEventArgs : EventArgs
	{
		public CellDataUpdatedEventArgs(UltraDataRow row, UltraDataColumn column, object newValue) { Row = row; Column = column; NewValue = newValue; }
		public UltraDataRow Row { get; }
		public UltraDataColumn Column { get; }
		public object NewValue { get; }
	}

	// Holds the shape of the data (bands, columns) and how many rows each band has under each parent row.
	// The values live outside: CellDataRequested is raised each time one is read, CellDataUpdated when one is written.
	public class UltraDataSource : Component, ISupportInitialize
	{
		public UltraDataSource() { Band = new UltraDataBand("Band 0"); Rows = new UltraDataRowsCollection(this, Band, null); }
		public UltraDataSource(IContainer container) : this() { container?.Add(this); }
		public UltraDataBand Band { get; }
		public UltraDataRowsCollection Rows { get; }
		public bool AllowAdd { get; set; } = true;
		public event CellDataRequestedEventHandler CellDataRequested;
		public event CellDataUpdatedEventHandler CellDataUpdated;
		// Raised when rows come or go or a value is written, so bound grids repaint.
		internal event EventHandler Changed;
		internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
		public void BeginInit() { }
		public void EndInit() => OnChanged();

		/// <summary>
		/// No value is kept: the handler is asked on every read, and the event args have no
		/// CacheData setting. In Infragistics that setting lets a supplied value be stored so later
		/// reads skip the event.
		/// </summary>
		internal object Get(UltraDataRow row, UltraDataColumn col)
		{
			if (CellDataRequested == null) return null;
			var e = new CellDataRequestedEventArgs(row, col);
			CellDataRequested(this, e);
			return e.Data;
		}

		internal void Set(UltraDataRow row, UltraDataColumn col, object value)
		{
			CellDataUpdated?.Invoke(this, new CellDataUpdatedEventArgs(row, col, value));
			OnChanged();
		}
	}

	public class UltraDataBand : KeyedSubObjectBase
	{
		public UltraDataBand(string key) { Key = key; Columns = new UltraDataColumnsCollection(this); ChildBands = new UltraDataBandsCollection(this); }
		public UltraDataColumnsCollection Columns { get; }
		public UltraDataBandsCollection ChildBands { get; }
		public UltraDataBand ParentBand { get; internal set; }
		public DefaultableBoolean ReadOnly { get; set; }
	}

	public class UltraDataColumn : KeyedSubObjectBase
	{
		public UltraDataColumn(string key) { Key = key; }
		public Type DataType { get; set; } = typeof(string);
		public DefaultableBoolean ReadOnly { get; set; }
		public UltraDataBand Band { get; internal set; }
		public int Index => Band == null ? -1 : Band.Columns.IndexOf(this);
	}

	public class UltraDataColumnsCollection : KeyedList<UltraDataColumn>
	{
		readonly UltraDataBand band;
		internal UltraDataColumnsCollection(UltraDataBand band) { this.band = band; }
		internal override void Changed(UltraDataColumn c) { if (c != null) c.Band = band; }
		public UltraDataColumn Add(string key) => Add(new UltraDataColumn(key));
	}

	public class UltraDataBandsCollection : KeyedList<UltraDataBand>
	{
		readonly UltraDataBand parent;
		internal UltraDataBandsCollection(UltraDataBand parent) { this.parent = parent; }
		internal override void Changed(UltraDataBand b) { if (b != null) b.ParentBand = parent; }
		public UltraDataBand Add(string key) => Add(new UltraDataBand(key));
	}

	// The rows of one band under one parent row (or the root rows).
	public class UltraDataRowsCollection : IEnumerable<UltraDataRow>
	{
		readonly List<UltraDataRow> list = new List<UltraDataRow>();
		internal readonly UltraDataSource Source;
		// Bumped on every change, so views know when to look again.
		internal int Version;
		internal UltraDataRowsCollection(UltraDataSource source, UltraDataBand band, UltraDataRow parent) { Source = source; Band = band; ParentRow = parent; }
		public UltraDataBand Band { get; }
		public UltraDataRow ParentRow { get; }
		public int Count => list.Count;
		public UltraDataRow this[int index] => list[index];

		// Makes the collection hold exactly count rows, keeping the first ones.
		public void SetCount(int count)
		{
			if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
			if (count == list.Count) return;
			for (int i = count; i < list.Count; i++) list[i].Index = -1;
			if (count < list.Count) list.RemoveRange(count, list.Count - count);
			while (list.Count < count) list.Add(new UltraDataRow(this, list.Count));
			Changed();
		}
		public UltraDataRow Add() { SetCount(Count + 1); return list[Count - 1]; }
		void Changed() { Version++; Source.OnChanged(); }
		public IEnumerator<UltraDataRow> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
	}

	public class UltraDataRow
	{
		readonly UltraDataRowsCollection owner;
		Dictionary<UltraDataBand, UltraDataRowsCollection> children;
		internal UltraDataRow(UltraDataRowsCollection owner, int index) { this.owner = owner; Index = index; }
		// Position among its siblings; -1 once removed.
		public int Index { get; internal set; }
		public UltraDataBand Band => owner.Band;
		public UltraDataRow ParentRow => owner.ParentRow;

		public UltraDataRowsCollection GetChildRows(string key) => GetChildRows(Band.ChildBands[key]);
		public UltraDataRowsCollection GetChildRows(UltraDataBand band)
		{
			if (children == null) children = new Dictionary<UltraDataBand, UltraDataRowsCollection>();
			if (!children.TryGetValue(band, out var rows)) children[band] = rows = new UltraDataRowsCollection(owner.Source, band, this);
			return rows;
		}

		public object this[UltraDataColumn column] { get => owner.Source.Get(this, column); set => owner.Source.Set(this, column, value); }
	}
}
