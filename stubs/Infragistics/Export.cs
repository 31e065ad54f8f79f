// Stand-in for Infragistics written for Mimefen: grid exporters to an xlsx workbook and to a PDF document.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Infragistics.Documents.Report;

namespace Infragistics.Win.UltraWinGrid
{
	// One exported line: a band's header or a row's values, indented by band level.
	internal sealed class ExportLine
	{
		public int Level;
		public bool Header;
		public List<UltraGridColumn> Columns;
		public object[] Values;
	}

	// Walks the grid's rows band by band, asking the exporter's handlers what to leave out.
	internal static class GridExport
	{
		// initRow returns true when the handler hid the row (and so its descendants); the grid row itself stays shown.
		public static List<ExportLine> Walk(UltraGrid grid, Func<UltraGridRow, bool> initRow, Func<UltraGridRow, bool> cancelRow, Func<UltraGridRow, UltraGridColumn, bool> cancelHeader, bool asText)
		{
			var res = new List<ExportLine>();
			try { if (grid.Rows != null) Walk(grid.Rows, 0, res, initRow, cancelRow, cancelHeader, asText); }
			finally { grid.Relayout(); }
			return res;
		}

		static void Walk(RowsCollection rc, int level, List<ExportLine> res, Func<UltraGridRow, bool> initRow, Func<UltraGridRow, bool> cancelRow, Func<UltraGridRow, UltraGridColumn, bool> cancelHeader, bool asText)
		{
			var cols = rc.Band.VisibleColumns();
			bool header = rc.Band.ColHeadersVisible;
			foreach (var row in rc)
			{
				if (row.Hidden) continue;
				bool hidden = initRow(row);
				row.ShowAgain();
				if (hidden) continue;
				if (header) res.Add(new ExportLine { Level = level, Header = true, Columns = cols, Values = cols.Select(c => cancelHeader(row, c) ? null : (object)(c.Header.Caption ?? c.Key)).ToArray() });
				header = false;
				if (!cancelRow(row))
					res.Add(new ExportLine { Level = level, Columns = cols, Values = cols.Select(c => Value(row.Cell(c).Value, c, asText)).ToArray() });
				foreach (var cb in row.ChildBands) if (!cb.Band.Hidden) Walk(cb.Rows, level + 1, res, initRow, cancelRow, cancelHeader, asText);
			}
		}

		static object Value(object v, UltraGridColumn c, bool asText) =>
			v is Image || v is DBNull ? null : asText || c.ValueList != null || v is DateTime ? c.Text(v) : v;

		internal static string Xml(string s) =>
			new string(s.Where(c => c >= ' ' || c == '\t' || c == '\n' || c == '\r').ToArray()).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

		internal static bool IsNumber(object o) => o is double || o is float || o is decimal || o is int || o is short || o is long || o is byte;
		internal static string Num(object o) => Convert.ToString(o, CultureInfo.InvariantCulture);
	}
}

namespace Infragistics.Win.UltraWinGrid.ExcelExport
{
	public delegate void InitializeRowEventHandler(object sender, ExcelExportInitializeRowEventArgs e);
	public delegate void RowExportingEventHandler(object sender, RowExportingEventArgs e);
	public delegate void HeaderCellExportingEventHandler(object sender, HeaderCellExportingEventArgs e);

	// Row is the exported row: setting its Hidden leaves it and its descendants out of the file.
	public class ExcelExportInitializeRowEventArgs : EventArgs { public ExcelExportInitializeRowEventArgs(UltraGridRow row) { Row = row; } public UltraGridRow Row { get; } }
	public class RowExportingEventArgs : CancelEventArgs { public RowExportingEventArgs(UltraGridRow row) { GridRow = row; } public UltraGridRow GridRow { get; } }
	public class HeaderCellExportingEventArgs : CancelEventArgs
	{
		public HeaderCellExportingEventArgs(UltraGridRow row, UltraGridColumn column) { GridRow = row; GridColumn = column; }
		public UltraGridRow GridRow { get; }
		public UltraGridColumn GridColumn { get; }
	}

	// Writes the grid's rows to an Office Open XML workbook (xlsx), whatever the file name's extension.
	public class UltraGridExcelExporter : Component
	{
		public UltraGridExcelExporter() { }
		public UltraGridExcelExporter(IContainer container) { container?.Add(this); }
		/// <summary>
		/// This has no effect here, since every cell is written as a plain value. In Infragistics
		/// it decides whether grid formulas are carried into the workbook as formulas.
		/// </summary>
		public bool ExportFormulas { get; set; } = true;
		public event InitializeRowEventHandler InitializeRow;
		public event RowExportingEventHandler RowExporting;
		public event HeaderCellExportingEventHandler HeaderCellExporting;

		public void Export(UltraGrid grid, string fileName)
		{
			var lines = GridExport.Walk(grid,
				row => { InitializeRow?.Invoke(this, new ExcelExportInitializeRowEventArgs(row)); return row.Hidden; },
				row => { var e = new RowExportingEventArgs(row); RowExporting?.Invoke(this, e); return e.Cancel; },
				(row, col) => { var e = new HeaderCellExportingEventArgs(row, col); HeaderCellExporting?.Invoke(this, e); return e.Cancel; }, false);
			WriteXlsx(lines, fileName);
		}

		static string ColName(int i) { string s = ""; for (i++; i > 0; i = (i - 1) / 26) s = (char)('A' + (i - 1) % 26) + s; return s; }

		static void WriteXlsx(List<ExportLine> lines, string fileName)
		{
			const string head = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n", ns = "http://schemas.openxmlformats.org/";
			const string main = ns + "spreadsheetml/2006/main", rel = ns + "officeDocument/2006/relationships", rels = ns + "package/2006/relationships";
			const string ct = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
			var sheet = new StringBuilder("<worksheet xmlns=\"" + main + "\"><sheetData>");
			for (int r = 0; r < lines.Count; r++)
			{
				var l = lines[r];
				sheet.Append("<row r=\"").Append(r + 1).Append(l.Level > 0 ? "\" outlineLevel=\"" + Math.Min(7, l.Level) + "\">" : "\">");
				for (int i = 0; i < l.Values.Length; i++)
				{
					object v = l.Values[i];
					if (v == null) continue;
					sheet.Append("<c r=\"").Append(ColName(l.Level + i)).Append(r + 1).Append(l.Header ? "\" s=\"1\"" : "\"");
					if (v is bool b) sheet.Append(" t=\"b\"><v>").Append(b ? 1 : 0).Append("</v></c>");
					else if (GridExport.IsNumber(v)) sheet.Append("><v>").Append(GridExport.Num(v)).Append("</v></c>");
					else sheet.Append(" t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(GridExport.Xml(Convert.ToString(v))).Append("</t></is></c>");
				}
				sheet.Append("</row>");
			}
			var parts = new Dictionary<string, string>
			{
				["[Content_Types].xml"] = "<Types xmlns=\"" + ns + "package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
					+ "<Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"" + ct + "sheet.main+xml\"/>"
					+ "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"" + ct + "worksheet+xml\"/><Override PartName=\"/xl/styles.xml\" ContentType=\"" + ct + "styles+xml\"/></Types>",
				["_rels/.rels"] = "<Relationships xmlns=\"" + rels + "\"><Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
				["xl/workbook.xml"] = "<workbook xmlns=\"" + main + "\" xmlns:r=\"" + rel + "\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
				["xl/_rels/workbook.xml.rels"] = "<Relationships xmlns=\"" + rels + "\"><Relationship Id=\"rId1\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
					+ "<Relationship Id=\"rId2\" Type=\"" + rel + "/styles\" Target=\"styles.xml\"/></Relationships>",
				["xl/styles.xml"] = "<styleSheet xmlns=\"" + main + "\"><fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
					+ "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills><borders count=\"1\"><border/></borders>"
					+ "<cellStyleXfs count=\"1\"><xf/></cellStyleXfs><cellXfs count=\"2\"><xf xfId=\"0\"/><xf fontId=\"1\" xfId=\"0\" applyFont=\"1\"/></cellXfs></styleSheet>",
				["xl/worksheets/sheet1.xml"] = sheet.Append("</sheetData></worksheet>").ToString(),
			};
			using (var zip = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
				foreach (var p in parts)
					using (var w = new StreamWriter(zip.CreateEntry(p.Key).Open(), new UTF8Encoding(false))) w.Write(head + p.Value);
		}
	}
}

namespace Infragistics.Win.UltraWinGrid.DocumentExport
{
	// Row is the exported row: setting its Hidden leaves it and its descendants out of the document.
	public class DocumentExportInitializeRowEventArgs : EventArgs { public DocumentExportInitializeRowEventArgs(UltraGridRow row) { Row = row; } public UltraGridRow Row { get; } }
	public class RowExportingEventArgs : CancelEventArgs { public RowExportingEventArgs(UltraGridRow row) { GridRow = row; } public UltraGridRow GridRow { get; } }
	public class HeaderCellExportingEventArgs : CancelEventArgs
	{
		public HeaderCellExportingEventArgs(UltraGridRow row, UltraGridColumn column) { GridRow = row; GridColumn = column; }
		public UltraGridRow GridRow { get; }
		public UltraGridColumn GridColumn { get; }
	}

	// Writes the grid's rows as a PDF of text lines on pages of TargetPaperSize (in points).
	public class UltraGridDocumentExporter : Component
	{
		const float Margin = 36f, FontSize = 7f, LineH = 10f, Indent = 10f;
		public UltraGridDocumentExporter() { }
		public UltraGridDocumentExporter(IContainer container) { container?.Add(this); }
		public PageSize TargetPaperSize { get; set; } = PageSize.A4;
		public event EventHandler<DocumentExportInitializeRowEventArgs> InitializeRow;
		public event EventHandler<RowExportingEventArgs> RowExporting;
		public event EventHandler<HeaderCellExportingEventArgs> HeaderCellExporting;

		public void Export(UltraGrid grid, string fileName)
		{
			var lines = GridExport.Walk(grid,
				row => { InitializeRow?.Invoke(this, new DocumentExportInitializeRowEventArgs(row)); return row.Hidden; },
				row => { var e = new RowExportingEventArgs(row); RowExporting?.Invoke(this, e); return e.Cancel; },
				(row, col) => { var e = new HeaderCellExportingEventArgs(row, col); HeaderCellExporting?.Invoke(this, e); return e.Cancel; }, true);
			WritePdf(lines, fileName, TargetPaperSize?.Width ?? 595f, TargetPaperSize?.Height ?? 842f);
		}

		// Cuts text to a width in points (Helvetica widths, roughly), ending it with an ellipsis when cut.
		static string Fit(string s, float width, bool bold)
		{
			float w = 0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				w += FontSize * (bold ? 1.1f : 1f) * ("iIjl.,;:'|!ft[]() ".IndexOf(c) >= 0 ? 0.3f : "mwMW@%".IndexOf(c) >= 0 ? 0.86f : char.IsUpper(c) ? 0.7f : 0.58f);
				if (w > width) return i > 1 ? s.Substring(0, i - 1) + "\u2026" : "";
			}
			return s;
		}

		// A PDF string literal body in WinAnsi encoding.
		static string Pdf(string s)
		{
			var sb = new StringBuilder();
			foreach (char ch in s)
			{
				int c = ch == '\u2026' ? 133 : ch == '\u20ac' ? 128 : ch;
				if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(ch);
				else if (c >= 32 && c < 127) sb.Append(ch);
				else if (c >= 128 && c <= 255) sb.Append('\\').Append(Convert.ToString(c, 8));
				else if (c >= 32) sb.Append('?');
			}
			return sb.ToString();
		}

		static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

		static void WritePdf(List<ExportLine> lines, string fileName, float pw, float ph)
		{
			var pages = new List<StringBuilder>();
			float y = 0;
			foreach (var l in lines)
			{
				if (pages.Count == 0 || y - LineH < Margin) { pages.Add(new StringBuilder()); y = ph - Margin; }
				var page = pages[pages.Count - 1];
				y -= LineH;
				float x = Margin + l.Level * Indent, avail = pw - Margin - x, sum = l.Columns.Sum(c => c.Width);
				if (l.Header) page.Append("0.85 g ").Append(F(x)).Append(' ').Append(F(y - 2.5f)).Append(' ').Append(F(avail)).Append(' ').Append(F(LineH)).Append(" re f 0 g\n");
				for (int i = 0; i < l.Values.Length; x += avail * l.Columns[i++].Width / sum)
				{
					string text = l.Values[i] == null ? "" : Fit(l.Values[i].ToString(), avail * l.Columns[i].Width / sum - 3, l.Header);
					if (text.Length > 0) page.Append("BT /F").Append(l.Header ? 2 : 1).Append(' ').Append(F(FontSize)).Append(" Tf ").Append(F(x + 1)).Append(' ').Append(F(y)).Append(" Td (").Append(Pdf(text)).Append(") Tj ET\n");
				}
			}
			if (pages.Count == 0) pages.Add(new StringBuilder());
			var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>" };
			foreach (var p in pages)
			{
				objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + F(pw) + " " + F(ph) + "] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents " + (objs.Count + 2) + " 0 R >>");
				objs.Add("<< /Length " + p.Length + " >>\nstream\n" + p + "endstream");
			}
			var sb = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (int i = 0; i < objs.Count; i++) { offsets.Add(sb.Length); sb.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
			int xref = sb.Length;
			sb.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
			foreach (int o in offsets) sb.Append(o.ToString("D10")).Append(" 00000 n \n");
			sb.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			File.WriteAllText(fileName, sb.ToString(), Encoding.ASCII);
		}
	}
}
