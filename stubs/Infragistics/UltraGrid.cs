// Stand-in for Infragistics written for Mimefen: the UltraGrid control (painting, scrolling, selection, editing, events).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
	// A hierarchical grid over an UltraDataSource: each band's rows show under their parent row with the band's own
	// header, rows expand and collapse, and values are read from the data source each time they are painted.
	public class UltraGrid : Control, ISupportInitialize
	{
		const int Ind = 16; // indentation per band level; the expansion indicator sits in it

		// One shown line: a row, or the header of a band above its first row under a parent.
		sealed class Line { public UltraGridRow Row; public UltraGridBand Band; public bool Header; public int H; }
		enum Hit { None, SelHeader, ColHeader, Expander, Selector, SelectorEdge, Cell }

		object dataSource;
		bool initializing, layoutRaised, dirty = true, exiting, pressed, dragStarted;
		RowsCollection rows;
		UltraGridRow activeRow, anchor, downRow, resizeRow;
		UltraGridCell activeCell, editCell, downCell;
		/// <summary>
		/// Only a vertical scroll bar exists here, so columns wider than the view are cut off,
		/// whereas Infragistics scrolls them with a horizontal scroll bar.
		/// </summary>
		readonly VScrollBar vs = new VScrollBar { Dock = DockStyle.Right, TabStop = false, Visible = false };
		List<Line> lines = new List<Line>();
		int top, y0, maxTop, resizeY, resizeH;
		Point downPt;
		TextBox tb;
		ComboBox cb;
		Control editor;

		public UltraGrid()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			DisplayLayout = new UltraGridLayout(this);
			Selected = new Selected(this);
			ActiveRowScrollRegion = new RowScrollRegion(this);
			vs.ValueChanged += (s, e) => { if (top != vs.Value) { ExitEditMode(true); top = vs.Value; Invalidate(); } };
			Controls.Add(vs);
			BackColor = SystemColors.Window;
		}

		public UltraGridLayout DisplayLayout { get; }
		public Selected Selected { get; }
		public RowScrollRegion ActiveRowScrollRegion { get; }
		/// <summary>
		/// Each edit writes its value to the data source as it ends, whereas Infragistics with
		/// OnRowChange holds the values until the active row changes.
		/// </summary>
		public UpdateMode UpdateMode { get; set; }
		/// <summary>
		/// Stored but never read: binding always uses the whole UltraDataSource, whereas
		/// Infragistics binds to the member this names.
		/// </summary>
		public string DataMember { get; set; }

		public object DataSource
		{
			get => dataSource;
			set
			{
				if (dataSource is UltraDataSource old) old.Changed -= OnDataChanged;
				dataSource = value;
				if (value is UltraDataSource ds) ds.Changed += OnDataChanged;
				layoutRaised = false;
				DisplayLayout.Bands.Invalidate();
			}
		}

		// The root rows. The first call after binding raises InitializeLayout.
		public RowsCollection Rows
		{
			get
			{
				EnsureInit();
				if (rows == null && DisplayLayout.Bands.Count > 0) rows = new RowsCollection(DisplayLayout.Bands[0], null, ((UltraDataSource)dataSource).Rows);
				return rows;
			}
		}

		public event EventHandler AfterRowActivate;
		public event RowEventHandler AfterRowResize;
		public event AfterSelectChangeEventHandler AfterSelectChange;
		public event BeforeCellUpdateEventHandler BeforeCellUpdate;
		public event ClickCellEventHandler ClickCell;
		public event DoubleClickCellEventHandler DoubleClickCell;
		public event DoubleClickRowEventHandler DoubleClickRow;
		public event InitializeLayoutEventHandler InitializeLayout;
		// Raised when the user drags from a selected cell; cancel it to drag-select rows instead.
		public event CancelEventHandler SelectionDrag;

		public void BeginInit() => initializing = true;
		public void EndInit() { initializing = false; DisplayLayout.Bands.Invalidate(); }

		void EnsureInit()
		{
			if (layoutRaised || initializing || !(dataSource is UltraDataSource)) return;
			layoutRaised = true;
			InitializeLayout?.Invoke(this, new InitializeLayoutEventArgs(DisplayLayout));
		}

		protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); EnsureInit(); }
		void OnDataChanged(object sender, EventArgs e) => Relayout();
		internal void Relayout() { dirty = true; Invalidate(); }
		public override void Refresh() { Relayout(); base.Refresh(); }
		protected override void OnResize(EventArgs e) { base.OnResize(e); Relayout(); }

		internal void OnBandsReset()
		{
			HideEditor();
			rows = null; activeRow = anchor = null; activeCell = null;
			Selected.Rows.Items.Clear(); Selected.Cells.Items.Clear();
			Relayout();
		}

		internal void OnExpansion(UltraGridRow row)
		{
			if (!row.Expanded && activeRow != null && activeRow != row && Under(activeRow, row)) ActiveRow = row;
			Relayout();
		}

		static bool Under(UltraGridRow r, UltraGridRow ancestor) { for (; r != null; r = r.ParentRow) if (r == ancestor) return true; return false; }

		// Drops a row whose data row was removed (and its descendants) from activation and selection.
		internal void Forget(UltraGridRow row)
		{
			if (editCell != null && Under(editCell.Row, row)) HideEditor();
			if (activeRow != null && Under(activeRow, row)) { activeRow = null; activeCell = null; }
			if (anchor != null && Under(anchor, row)) anchor = null;
			Selected.Rows.Items.RemoveAll(r => Under(r, row));
			Selected.Cells.Items.RemoveAll(c => Under(c.Row, row));
			Relayout();
		}

		// Selects or unselects a row or cell without raising events; false if nothing changed.
		internal bool SetSelected(object item, bool on)
		{
			if (item is UltraGridRow r)
			{
				var l = Selected.Rows.Items;
				if (on == l.Contains(r)) return false;
				if (on && l.Count > 0 && l[0].Band != r.Band) l.Clear(); // selected rows are all of one band
				if (on) { l.Add(r); anchor = r; } else l.Remove(r);
			}
			else if (item is UltraGridCell c)
			{
				var l = Selected.Cells.Items;
				if (on == l.Contains(c)) return false;
				if (on) l.Add(c); else l.Remove(c);
			}
			else return false;
			return true;
		}

		internal void RaiseSelectChange(Type t) { Invalidate(); AfterSelectChange?.Invoke(this, new AfterSelectChangeEventArgs(t)); }

		public UltraGridRow ActiveRow
		{
			get => activeRow;
			set
			{
				if (value == activeRow) return;
				ExitEditMode(true);
				if (activeCell?.Row != value) activeCell = null;
				activeRow = value;
				if (value != null) ShowRow(value);
				Invalidate();
				AfterRowActivate?.Invoke(this, EventArgs.Empty);
			}
		}

		public UltraGridCell ActiveCell
		{
			get => activeCell;
			set
			{
				if (value == activeCell) return;
				ExitEditMode(true);
				activeCell = value;
				if (value != null) ActiveRow = value.Row;
				Invalidate();
			}
		}

		// ---------- layout ----------

		Look HeaderLook(UltraGridBand b) => Look.Of(Font, SystemColors.Control, SystemColors.ControlText, b.Override.header, DisplayLayout.Override.header);
		int HeaderH(UltraGridBand b) => HeaderLook(b).Font.Height + 6;
		int ViewBottom => ClientSize.Height;
		int ViewRight => ClientSize.Width - (vs.Visible ? vs.Width : 0);

		// Lists the shown lines and works out column positions and scroll ranges, after any change.
		void EnsureLayout()
		{
			if (!dirty) return;
			dirty = false;
			lines = new List<Line>();
			var bands = DisplayLayout.Bands;
			if (Rows == null) { vs.Visible = false; return; }
			AddLines(rows, false);
			y0 = bands[0].ColHeadersVisible ? HeaderH(bands[0]) : 0;
			int total = 0;
			lines.ForEach(l => total += l.H);
			vs.Visible = total > ClientSize.Height - y0;
			int avail = ViewRight;
			bool fit = DisplayLayout.AutoFitStyle == AutoFitStyle.ResizeAllColumns;
			foreach (var b in bands)
			{
				b.vcols = b.VisibleColumns();
				b.selW = b.RowSelectorWidth;
				b.rowLeft = (b.HierarchicalLevel + 1) * Ind;
				int n = b.vcols.Count, x = b.rowLeft + b.selW, sum = 0;
				b.cx = new int[n]; b.cw = new int[n];
				b.vcols.ForEach(c => sum += c.Width);
				double k = fit && sum > 0 ? Math.Max(n * 8, avail - x - 1) / (double)sum : 1; // auto-fit scales columns to the width
				for (int i = 0; i < n; x += b.cw[i++])
				{
					b.cx[i] = x;
					b.cw[i] = fit && i == n - 1 ? Math.Max(8, avail - 1 - x) : Math.Max(8, (int)Math.Round(b.vcols[i].Width * k));
				}
			}
			int view = ViewBottom - y0, acc = 0;
			for (maxTop = lines.Count; maxTop > 0 && acc + lines[maxTop - 1].H <= view;) acc += lines[--maxTop].H;
			top = Math.Max(0, Math.Min(top, maxTop));
			if (vs.Visible) { vs.LargeChange = Math.Max(1, lines.Count - maxTop); vs.Maximum = lines.Count - 1; vs.Value = top; }
		}

		void AddLines(RowsCollection rc, bool header)
		{
			foreach (var row in rc)
			{
				if (row.Hidden) continue;
				if (header && rc.Band.ColHeadersVisible) lines.Add(new Line { Row = row, Band = rc.Band, Header = true, H = HeaderH(rc.Band) });
				header = false;
				lines.Add(new Line { Row = row, Band = rc.Band, H = row.Height });
				if (row.Expanded) foreach (var cb in row.ChildBands) if (!cb.Band.Hidden) AddLines(cb.Rows, true);
			}
		}

		int LineOf(UltraGridRow row) => row == null ? -1 : lines.FindIndex(l => l.Row == row && !l.Header);

		// Expands the row's parents and scrolls it into view.
		internal void ShowRow(UltraGridRow row)
		{
			for (var p = row.ParentRow; p != null; p = p.ParentRow) p.Expanded = true;
			EnsureLayout();
			int i = LineOf(row), acc = 0;
			if (i < 0) return;
			if (i < top) top = i;
			for (int j = i; j >= top; j--) if ((acc += lines[j].H) > ViewBottom - y0) { top = Math.Min(j + 1, i); break; }
			SetTop(top);
		}

		void SetTop(int t)
		{
			top = Math.Max(0, Math.Min(maxTop, t));
			if (vs.Visible) vs.Value = top;
			Invalidate();
		}

		internal void ScrollBy(RowScrollAction a)
		{
			EnsureLayout();
			int page = Math.Max(1, lines.Count - maxTop);
			SetTop(a == RowScrollAction.LineUp ? top - 1 : a == RowScrollAction.LineDown ? top + 1 : a == RowScrollAction.PageUp ? top - page
				: a == RowScrollAction.PageDown ? top + page : a == RowScrollAction.Top ? 0 : maxTop);
		}

		protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); EnsureLayout(); SetTop(top - Math.Sign(e.Delta) * 3); }

		Rectangle CellRect(UltraGridCell c)
		{
			EnsureLayout();
			int i = LineOf(c.Row), k = c.Row.Band.vcols.IndexOf(c.Column), y = y0;
			if (i < top || k < 0) return Rectangle.Empty;
			for (int j = top; j < i; j++) y += lines[j].H;
			return y >= ViewBottom ? Rectangle.Empty : new Rectangle(c.Row.Band.cx[k], y, c.Row.Band.cw[k], lines[i].H);
		}

		// ---------- painting ----------

		protected override void OnPaint(PaintEventArgs e)
		{
			EnsureLayout();
			var g = e.Graphics;
			Look.Of(Font, BackColor, ForeColor, DisplayLayout.Appearance).Fill(g, ClientRectangle);
			if (rows == null) return;
			int y = y0, bottom = ViewBottom;
			g.SetClip(new Rectangle(0, y0, ViewRight, Math.Max(0, bottom - y0)));
			for (int i = top; i < lines.Count && y < bottom; y += lines[i++].H)
				if (lines[i].Header) PaintHeader(g, lines[i].Band, y);
				else PaintRow(g, lines[i], y);
			g.SetClip(new Rectangle(0, 0, ViewRight, y0));
			if (y0 > 0) PaintHeader(g, DisplayLayout.Bands[0], 0);
			g.ResetClip();
		}

		void PaintHeader(Graphics g, UltraGridBand b, int y)
		{
			var look = HeaderLook(b);
			int h = HeaderH(b);
			var r = new Rectangle(b.rowLeft, y, b.selW, h);
			if (b.selW > 0)
			{
				Look.Of(Font, SystemColors.Control, SystemColors.ControlText, b.Override.rowSelHeader, DisplayLayout.Override.rowSelHeader, b.Override.header, DisplayLayout.Override.header).Fill(g, r);
				g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
			for (int i = 0; i < b.vcols.Count; i++)
			{
				r = new Rectangle(b.cx[i], y, b.cw[i], h);
				look.Fill(g, r);
				look.Text(g, b.vcols[i].Header.Caption ?? b.vcols[i].Key, r);
				g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}

		void PaintRow(Graphics g, Line line, int y)
		{
			var row = line.Row;
			var b = line.Band;
			var ov = DisplayLayout.Override;
			int h = line.H, x0 = b.rowLeft;
			if (row.HasChild()) // expansion indicator: a boxed + or -
			{
				var r = new Rectangle(x0 - Ind + 3, y + h / 2 - 5, 9, 9);
				g.FillRectangle(SystemBrushes.Window, r);
				g.DrawRectangle(SystemPens.ControlDarkDark, r);
				g.DrawLine(SystemPens.ControlText, r.X + 2, r.Y + 4, r.X + 6, r.Y + 4);
				if (!row.Expanded) g.DrawLine(SystemPens.ControlText, r.X + 4, r.Y + 2, r.X + 4, r.Y + 6);
			}
			if (b.selW > 0)
			{
				var r = new Rectangle(x0, y, b.selW, h);
				var l = Look.Of(Font, SystemColors.Control, SystemColors.ControlText, b.Override.rowSel, ov.rowSel);
				l.Fill(g, r);
				g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
				int arrow = row == activeRow ? 8 : 0;
				if (arrow > 0)
					using (var br = new SolidBrush(l.Fore))
						g.FillPolygon(br, new[] { new Point(r.X + 3, y + h / 2 - 4), new Point(r.X + 7, y + h / 2), new Point(r.X + 3, y + h / 2 + 4) });
				if (b.Numbered) l.Text(g, (row.Index + 1).ToString(), new Rectangle(r.X + arrow, y, r.Width - arrow, h), HAlign.Right);
			}
			bool sel = Selected.Rows.Items.Contains(row);
			var selA = sel ? b.Override.selRow ?? ov.selRow : null;
			for (int i = 0; i < b.vcols.Count; i++)
			{
				var r = new Rectangle(b.cx[i], y, b.cw[i], h);
				if (r.Right < 0 || r.Left > ViewRight) continue;
				var cell = row.Cell(b.vcols[i]);
				var l = Look.Of(Font, BackColor, ForeColor, selA, cell.appearance, cell.Column.CellAppearance, b.Override.cell, ov.cell, DisplayLayout.Appearance);
				if (sel && selA == null) { l.Back = SystemColors.Highlight; l.Fore = SystemColors.HighlightText; }
				l.Fill(g, r);
				if (cell != editCell) PaintValue(g, l, cell.Column, cell.Value, r);
				g.DrawLine(Pens.Silver, r.Right - 1, r.Y, r.Right - 1, r.Bottom - 1);
				g.DrawLine(Pens.Silver, r.X, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
				if (cell == activeCell) using (var p = new Pen(Color.Black, 2)) g.DrawRectangle(p, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
			}
		}

		// Paints a value: bool as a check box, an image scaled to the cell, else the column's text (with a value list picture).
		void PaintValue(Graphics g, Look l, UltraGridColumn col, object v, Rectangle r)
		{
			if (v is bool on)
			{
				int s = Math.Min(13, r.Height - 2);
				ControlPaint.DrawCheckBox(g, new Rectangle(r.X + (r.Width - s) / 2, r.Y + (r.Height - s) / 2, s, s), (on ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
				return;
			}
			var img = v as Image ?? col.ValueList?.FindByDataValue(v)?.Appearance.Image as Image ?? (v == null ? l.Image : null);
			if (img != null)
			{
				bool only = v is Image;
				int bw = only ? r.Width - 2 : Math.Min(r.Height - 2, r.Width / 2), bh = r.Height - 2;
				float k = Math.Min(1f, Math.Min(bw / (float)img.Width, bh / (float)img.Height));
				int w = Math.Max(1, (int)(img.Width * k)), hh = Math.Max(1, (int)(img.Height * k));
				int x = !only || l.IHA == HAlign.Left ? r.X + 1 : l.IHA == HAlign.Right ? r.Right - 1 - w : r.X + (r.Width - w) / 2;
				g.DrawImage(img, new Rectangle(x, r.Y + (r.Height - hh) / 2, w, hh));
				if (only) return;
				r = new Rectangle(r.X + w + 2, r.Y, r.Width - w - 2, r.Height);
			}
			l.Text(g, col.Text(v), r);
		}

		// ---------- mouse ----------

		Hit HitTest(Point p, out Line line, out UltraGridColumn col, out int ly)
		{
			EnsureLayout();
			line = null; col = null; ly = 0;
			if (rows == null || p.X >= ViewRight || p.Y >= ViewBottom) return Hit.None;
			if (p.Y < y0) line = new Line { Band = DisplayLayout.Bands[0], Header = true, H = y0, Row = rows.Count > 0 ? rows[0] : null };
			for (int i = top, y = y0; i < lines.Count && line == null; y += lines[i++].H)
				if (p.Y < y + lines[i].H) { line = lines[i]; ly = y; }
			if (line == null) return Hit.None;
			var b = line.Band;
			int x = p.X;
			if (x >= b.rowLeft && x < b.rowLeft + b.selW)
				return line.Header ? Hit.SelHeader : p.Y >= ly + line.H - 4 ? Hit.SelectorEdge : Hit.Selector;
			if (x < b.rowLeft) return !line.Header && x >= b.rowLeft - Ind && line.Row.HasChild() ? Hit.Expander : Hit.None;
			for (int i = 0; i < b.vcols.Count; i++)
				if (x >= b.cx[i] && x < b.cx[i] + b.cw[i]) { col = b.vcols[i]; return line.Header ? Hit.ColHeader : Hit.Cell; }
			return Hit.None;
		}

		// The row at a point of the grid (a cell or row selector), or null.
		internal object RowAt(Point p) => HitTest(p, out var line, out _, out _) is var hit && (hit == Hit.Cell || hit == Hit.Selector || hit == Hit.SelectorEdge) ? line.Row : null;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			downCell = null;
			if (!ContainsFocus) Focus();
			var hit = HitTest(e.Location, out var line, out var col, out _);
			ExitEditMode(true);
			bool left = e.Button == MouseButtons.Left;
			if (hit == Hit.Expander && left) line.Row.Expanded = !line.Row.Expanded;
			if (hit == Hit.SelectorEdge && left) { resizeRow = line.Row; resizeY = e.Y; resizeH = line.H; Capture = true; return; }
			if (hit != Hit.Selector && hit != Hit.Cell) return;
			var row = line.Row;
			var cell = hit == Hit.Cell ? row.Cell(col) : null;
			if (cell != null) ActiveCell = cell; else { ActiveCell = null; ActiveRow = row; }
			if (left || !Selected.Rows.Items.Contains(row)) ClickSelect(row, cell, ModifierKeys);
			pressed = left; dragStarted = false;
			downPt = e.Location; downRow = row; downCell = cell;
		}

		bool Multi(UltraGridBand b) => b.RowSelectType != SelectType.Single && b.RowSelectType != SelectType.SingleAutoDrag;

		// A click selects the row; Ctrl adds or removes it, Shift selects the rows from the last clicked one.
		void ClickSelect(UltraGridRow row, UltraGridCell cell, Keys mods)
		{
			if (row.Band.RowSelectType == SelectType.None) return;
			var R = Selected.Rows.Items;
			if (R.Count > 0 && R[0].Band != row.Band) R.Clear();
			if (Multi(row.Band) && (mods & Keys.Shift) != 0 && anchor?.Band == row.Band) { R.Clear(); R.AddRange(Range(anchor, row)); }
			else if (Multi(row.Band) && (mods & Keys.Control) != 0) { if (!R.Remove(row)) R.Add(row); anchor = row; }
			else { R.Clear(); R.Add(row); anchor = row; }
			Selected.Cells.Items.Clear();
			if (cell != null && R.Contains(row)) Selected.Cells.Items.Add(cell);
			RaiseSelectChange(typeof(UltraGridRow));
		}

		// The shown rows of a's band from a to b, in screen order.
		List<UltraGridRow> Range(UltraGridRow a, UltraGridRow b)
		{
			int i = LineOf(a), j = LineOf(b);
			var res = new List<UltraGridRow>();
			for (int k = Math.Min(i, j); k <= Math.Max(i, j) && i >= 0; k++) if (!lines[k].Header && lines[k].Band == a.Band) res.Add(lines[k].Row);
			if (res.Count == 0) res.Add(b);
			return res;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (resizeRow != null) { resizeRow.Height = Math.Max(8, resizeH + e.Y - resizeY); Update(); return; }
			if (!pressed || e.Button != MouseButtons.Left)
			{
				Cursor = HitTest(e.Location, out _, out _, out _) == Hit.SelectorEdge ? Cursors.HSplit : Cursors.Default;
				return;
			}
			var ds = SystemInformation.DragSize;
			if (!dragStarted && Math.Abs(e.X - downPt.X) <= ds.Width / 2 && Math.Abs(e.Y - downPt.Y) <= ds.Height / 2) return;
			if (!dragStarted)
			{
				dragStarted = true;
				if (downCell != null && Selected.Cells.Items.Contains(downCell))
				{
					var ce = new CancelEventArgs();
					SelectionDrag?.Invoke(this, ce);
					if (!ce.Cancel) { pressed = false; return; }
				}
			}
			// dragging selects the rows of the pressed row's band up to the one under the mouse, scrolling at the edges
			if (e.Y < y0) ScrollBy(RowScrollAction.LineUp);
			else if (e.Y > ViewBottom) ScrollBy(RowScrollAction.LineDown);
			var hit = HitTest(new Point(Math.Min(e.X, ViewRight - 1), Math.Max(y0, Math.Min(e.Y, ViewBottom - 1))), out var line, out _, out _);
			if ((hit == Hit.Cell || hit == Hit.Selector || hit == Hit.SelectorEdge) && line.Band == downRow.Band && anchor?.Band == line.Band && Multi(line.Band))
			{
				var range = Range(anchor, line.Row);
				var R = Selected.Rows.Items;
				if (range.Count != R.Count || !range.TrueForAll(R.Contains)) { R.Clear(); R.AddRange(range); RaiseSelectChange(typeof(UltraGridRow)); }
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (resizeRow != null) { var r = resizeRow; resizeRow = null; Capture = false; AfterRowResize?.Invoke(this, new RowEventArgs(r)); return; }
			pressed = false;
			if (downCell == null || dragStarted || HitTest(e.Location, out var line, out var col, out _) != Hit.Cell || line.Row.Cell(col) != downCell) return;
			var cell = downCell;
			ClickCell?.Invoke(this, new ClickCellEventArgs(cell));
			if (cell.Band.ClickAction == CellClickAction.Edit && activeCell == cell) EnterEditMode();
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			var hit = HitTest(e.Location, out var line, out var col, out _);
			if (hit == Hit.Cell) DoubleClickCell?.Invoke(this, new DoubleClickCellEventArgs(line.Row.Cell(col)));
			if (hit == Hit.SelHeader || hit == Hit.Selector || hit == Hit.Cell)
				DoubleClickRow?.Invoke(this, new DoubleClickRowEventArgs(line.Row, hit == Hit.SelHeader ? RowArea.RowSelectorHeader : hit == Hit.Cell ? RowArea.Cell : RowArea.RowSelector));
		}

		// ---------- keyboard ----------

		protected override bool IsInputKey(Keys k)
		{
			var c = k & Keys.KeyCode;
			return c == Keys.Up || c == Keys.Down || c == Keys.Left || c == Keys.Right || c == Keys.Enter || c == Keys.Escape || base.IsInputKey(k);
		}

		// Up/Down move the active row (Shift extends the selection), Left/Right the active cell, F2 edits, Esc cancels an edit.
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled) return;
			// Only these keys act here; PageUp, PageDown, Home and End do nothing in this stub,
			// whereas Infragistics moves the active row with them.
			switch (e.KeyCode)
			{
				case Keys.Up: case Keys.Down: if (editor == cb && cb != null) return; MoveRow(e.KeyCode == Keys.Up ? -1 : 1, e.Shift, e.Control); break;
				case Keys.Left: case Keys.Right:
					if (editor != null) return;
					if (activeCell != null) MoveCell(e.KeyCode == Keys.Left ? -1 : 1);
					else if (activeRow != null) activeRow.Expanded = e.KeyCode == Keys.Right;
					break;
				case Keys.F2: if (editor == null) EnterEditMode(); else ExitEditMode(true); break;
				case Keys.Escape: if (editor == null) return; ExitEditMode(false); break;
				default: return;
			}
			e.Handled = true;
		}

		bool MoveRow(int delta, bool shift, bool ctrl)
		{
			EnsureLayout();
			ExitEditMode(true);
			int i = LineOf(activeRow), found = -1, step = Math.Sign(delta);
			if (i < 0) i = delta > 0 ? -1 : lines.Count;
			for (int k = i + step, left = Math.Abs(delta); k >= 0 && k < lines.Count && left > 0; k += step)
				if (!lines[k].Header) { found = k; left--; }
			if (found < 0) return false;
			var row = lines[found].Row;
			var col = activeCell == null ? null : row.Band.Columns.Find(activeCell.Column.Key);
			if (col != null && row.Band.vcols.Contains(col)) ActiveCell = row.Cell(col); else { ActiveCell = null; ActiveRow = row; }
			if (row.Band.RowSelectType == SelectType.None) return true;
			var R = Selected.Rows.Items;
			if (shift && Multi(row.Band) && anchor?.Band == row.Band) { R.Clear(); R.AddRange(Range(anchor, row)); }
			else if (!ctrl || !Multi(row.Band))
			{
				R.Clear(); R.Add(row); anchor = row;
				Selected.Cells.Items.Clear();
				if (activeCell != null) Selected.Cells.Items.Add(activeCell);
			}
			RaiseSelectChange(typeof(UltraGridRow));
			return true;
		}

		bool MoveCell(int d)
		{
			if (activeRow == null) return false;
			EnsureLayout();
			var v = activeRow.Band.vcols;
			int k = activeCell == null ? (d > 0 ? 0 : v.Count - 1) : v.IndexOf(activeCell.Column) + d;
			if (k < 0 || k >= v.Count) return false;
			ActiveCell = activeRow.Cell(v[k]);
			return true;
		}

		public bool PerformAction(UltraGridAction a)
		{
			switch (a)
			{
				case UltraGridAction.EnterEditMode: return EnterEditMode();
				case UltraGridAction.CommitRow: return ExitEditMode(true);
				case UltraGridAction.NextRow: return MoveRow(1, false, false);
			}
			return false;
		}

		// ---------- editing ----------

		internal UltraGridCell EditCell => editCell;

		// Puts a TextBox (or, for a column with value list items, a drop-down list) over the active cell.
		bool EnterEditMode()
		{
			var c = activeCell;
			if (c == null || editor != null || c.Column.IsReadOnly) return false;
			object v = c.Value;
			if (v is Image || typeof(Image).IsAssignableFrom(c.Column.DataType) || c.Column.Style == ColumnStyle.Image) return false;
			if (v is bool || c.Column.DataType == typeof(bool)) { Commit(c, !(v is bool on && on)); return false; }
			ShowRow(c.Row);
			var r = CellRect(c);
			if (r.IsEmpty) return false;
			var vl = c.Column.ValueList;
			if (vl != null && vl.ValueListItems.Count > 0)
			{
				if (cb == null)
				{
					cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
					cb.SelectionChangeCommitted += (s, e) => ExitEditMode(true);
					Hook(cb);
				}
				cb.Items.Clear();
				cb.Items.AddRange(vl.ValueListItems.ToArray());
				cb.SelectedItem = vl.FindByDataValue(v);
				editor = cb;
			}
			else
			{
				if (tb == null) { tb = new TextBox { BorderStyle = BorderStyle.FixedSingle, Visible = false }; Hook(tb); }
				tb.MaxLength = c.Column.MaxLength > 0 ? c.Column.MaxLength : 32767;
				tb.Text = v is DateTime d && !string.IsNullOrEmpty(c.Column.Format) ? d.ToString(c.Column.Format) : Convert.ToString(v);
				tb.Tag = tb.Text;
				editor = tb;
			}
			editCell = c;
			editor.Font = Font;
			editor.Bounds = r;
			if (editor.Parent != this) Controls.Add(editor);
			editor.Visible = true;
			editor.BringToFront();
			editor.Focus();
			if (editor == tb) tb.SelectAll();
			Invalidate();
			return true;
		}

		// The editor's keys go through the grid's KeyDown and KeyPress events, as the grid's own would.
		void Hook(Control ed)
		{
			ed.KeyDown += (s, e) => { OnKeyDown(e); if (e.Handled || e.KeyCode == Keys.Enter) e.SuppressKeyPress = true; };
			ed.KeyPress += (s, e) => OnKeyPress(e);
			ed.Leave += (s, e) => { if (UpdateMode != UpdateMode.OnUpdate) ExitEditMode(true); };
		}

		// Leaves edit mode; on commit the new value goes through BeforeCellUpdate to the data source.
		bool ExitEditMode(bool commit)
		{
			if (editor == null || exiting) return true;
			exiting = true;
			try
			{
				var c = editCell;
				if (commit && editor == cb && cb.SelectedItem is ValueListItem it && !Equals(it.DataValue, c.Value)) Commit(c, it.DataValue);
				if (commit && editor == tb && tb.Text != (string)tb.Tag && TryParse(tb.Text, c.Column, out object nv)) Commit(c, nv);
				HideEditor();
			}
			finally { exiting = false; }
			return true;
		}

		void HideEditor()
		{
			if (editor == null) return;
			var ed = editor;
			bool had = ed.ContainsFocus;
			editor = null; editCell = null;
			ed.Visible = false;
			if (had) Focus();
			Invalidate();
		}

		void Commit(UltraGridCell c, object value)
		{
			var e = new BeforeCellUpdateEventArgs(c, value);
			BeforeCellUpdate?.Invoke(this, e);
			// No AfterCellUpdate event follows the write here, unlike Infragistics, which raises
			// it once the cell value has changed.
			if (!e.Cancel) c.Value = value;
		}

		// Reads typed text as the column's data type in the current culture; false (edit dropped) if it is not one.
		static bool TryParse(string text, UltraGridColumn col, out object value)
		{
			Type t = Nullable.GetUnderlyingType(col.DataType) ?? col.DataType;
			value = text;
			if (t == typeof(string) || t == typeof(object)) return true;
			if ((text = text.Trim()).Length == 0) { value = DBNull.Value; return true; }
			try
			{
				if (t == typeof(DateTime) && !string.IsNullOrEmpty(col.Format) && DateTime.TryParseExact(text, col.Format, null, DateTimeStyles.None, out var d)) value = d;
				else value = TypeDescriptor.GetConverter(t).ConvertFromString(null, CultureInfo.CurrentCulture, text);
				return true;
			}
			catch (Exception) { return false; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && dataSource is UltraDataSource ds) ds.Changed -= OnDataChanged;
			base.Dispose(disposing);
		}
	}
}
