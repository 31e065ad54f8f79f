// Stand-in for Infragistics written for Mimefen: shared types (Infragistics.Shared, .Documents.Report, .Win).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Infragistics.Shared;

namespace Infragistics.Shared
{
	public abstract class KeyedSubObjectBase
	{
		public string Key { get; set; }
		public object Tag { get; set; }
		public override string ToString() => Key ?? base.ToString();
	}

	// A list of keyed items. A key matches exactly first, then without regard to case.
	public class KeyedList<T> : IEnumerable<T> where T : KeyedSubObjectBase
	{
		readonly List<T> list = new List<T>();
		internal virtual List<T> Items => list;
		public int Count => Items.Count;
		public T this[int index] => Items[index];
		public T this[string key] => Find(key) ?? throw new ArgumentException("Key not found: " + key);
		public bool Exists(string key) => Find(key) != null;
		public int IndexOf(T item) => Items.IndexOf(item);
		internal T Find(string key) => Items.Find(x => x.Key == key) ?? Items.Find(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
		public T Add(T item) { Items.Add(item); Changed(item); return item; }
		public void AddRange(T[] items) { foreach (var i in items) Add(i); }
		public void Remove(T item) => Items.Remove(item);
		public void Clear() { Items.Clear(); Changed(null); }
		internal virtual void Changed(T item) { }
		public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
	}
}

namespace Infragistics.Documents.Report
{
	// A paper size in points (1/72 inch).
	public class PageSize
	{
		public PageSize(float width, float height) { Width = width; Height = height; }
		public float Width { get; set; }
		public float Height { get; set; }
		public static PageSize A4 => new PageSize(595f, 842f);
	}
}

namespace Infragistics.Win
{
	public enum DefaultableBoolean { Default, True, False }
	public enum GradientStyle { Default, None, Vertical, Horizontal, BackwardDiagonal, ForwardDiagonal, Elliptical, Circular, GlassTop50, GlassBottom50, GlassLeft50, GlassRight50 }
	public enum Alpha { Default, Opaque, Transparent, UseAlphaLevel }
	public enum HAlign { Default, Left, Center, Right }
	public enum VAlign { Default, Top, Middle, Bottom }

	public class FontData
	{
		public string Name { get; set; }
		public float SizeInPoints { get; set; }
		public string BoldAsString { get; set; }
		public string UnderlineAsString { get; set; }
		public DefaultableBoolean Bold { get => Get(BoldAsString); set => BoldAsString = Set(value); }
		public DefaultableBoolean Underline { get => Get(UnderlineAsString); set => UnderlineAsString = Set(value); }
		static DefaultableBoolean Get(string s) => bool.TryParse(s, out bool b) ? (b ? DefaultableBoolean.True : DefaultableBoolean.False) : DefaultableBoolean.Default;
		static string Set(DefaultableBoolean v) => v == DefaultableBoolean.Default ? null : (v == DefaultableBoolean.True).ToString();
	}

	// Colours, font and alignment of an element; the grid and the track bar paint with them.
	public class Appearance
	{
		public Color BackColor { get; set; }
		public Color BackColor2 { get; set; }
		public Color ForeColor { get; set; }
		public GradientStyle BackGradientStyle { get; set; }
		public Alpha ThemedElementAlpha { get; set; }
		public HAlign TextHAlign { get; set; }
		public VAlign TextVAlign { get; set; }
		public HAlign ImageHAlign { get; set; }
		public VAlign ImageVAlign { get; set; }
		public string TextHAlignAsString { get => TextHAlign.ToString(); set => TextHAlign = (HAlign)Enum.Parse(typeof(HAlign), value, true); }
		public string TextVAlignAsString { get => TextVAlign.ToString(); set => TextVAlign = (VAlign)Enum.Parse(typeof(VAlign), value, true); }
		public object Image { get; set; }
		public FontData FontData { get; } = new FontData();
	}

	public class ValueListItem
	{
		public ValueListItem(object dataValue, string displayText) { DataValue = dataValue; DisplayText = displayText; }
		public object DataValue { get; set; }
		public string DisplayText { get; set; }
		public Appearance Appearance { get; set; } = new Appearance();
		public override string ToString() => DisplayText ?? Convert.ToString(DataValue);
	}

	public class ValueListItemsCollection : List<ValueListItem>
	{
		public ValueListItem Add(object dataValue, string displayText) { var i = new ValueListItem(dataValue, displayText); Add(i); return i; }
	}

	// Pairs of data value and display text; a grid column shows and edits its cells through them.
	public class ValueList : KeyedSubObjectBase
	{
		public ValueList(string key) { Key = key; }
		public ValueListItemsCollection ValueListItems { get; } = new ValueListItemsCollection();
		public ValueListItem FindByDataValue(object v) =>
			ValueListItems.Find(i => Equals(i.DataValue, v)) ?? ValueListItems.Find(i => Convert.ToString(i.DataValue) == Convert.ToString(v));
	}

	public class ValueListsCollection : KeyedList<ValueList>
	{
		public ValueList Add(string key) => Add(new ValueList(key));
	}

	// An element of a control's drawing and the object it shows; ElementFromPoint gives the one under a point
	// (of the grid: the row there, as GetContext(typeof(UltraGridRow))).
	public class UIElement
	{
		readonly Func<Point, object> find;
		readonly object context;
		internal UIElement(Func<Point, object> find, object context) { this.find = find; this.context = context; }
		public UIElement ElementFromPoint(Point point) => new UIElement(find, find(point));
		/// <summary>
		/// The checkParentElementContexts argument is ignored, so only this element's own context
		/// is tested. In Infragistics, passing true also searches the contexts of the parent
		/// elements.
		/// </summary>
		public object GetContext(Type type, bool checkParentElementContexts = false) => type.IsInstanceOfType(context) ? context : null;
	}

	// What an element looks like once a chain of appearances (the first wins) is laid over defaults.
	internal sealed class Look
	{
		public Color Back, Fore;
		public Font Font;
		public HAlign HA, IHA;
		public VAlign VA;
		public Image Image;
		static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

		public static Look Of(Font baseFont, Color back, Color fore, params Appearance[] chain)
		{
			var l = new Look { Back = back, Fore = fore };
			string name = baseFont.FontFamily.Name;
			float size = baseFont.SizeInPoints;
			FontStyle st = baseFont.Style;
			for (int i = chain.Length - 1; i >= 0; i--)
			{
				var a = chain[i];
				if (a == null) continue;
				if (a.BackColor.A > 0) l.Back = a.BackColor;
				if (!a.ForeColor.IsEmpty) l.Fore = a.ForeColor;
				var f = a.FontData;
				name = f.Name ?? name;
				if (f.SizeInPoints > 0) size = f.SizeInPoints;
				st = Style(Style(st, FontStyle.Bold, f.Bold), FontStyle.Underline, f.Underline);
				if (a.TextHAlign != HAlign.Default) l.HA = a.TextHAlign;
				if (a.TextVAlign != VAlign.Default) l.VA = a.TextVAlign;
				if (a.ImageHAlign != HAlign.Default) l.IHA = a.ImageHAlign;
				l.Image = a.Image as Image ?? l.Image;
			}
			if (name == baseFont.FontFamily.Name && size == baseFont.SizeInPoints && st == baseFont.Style) l.Font = baseFont;
			else lock (fonts)
				{
					string key = name + "|" + size + "|" + st;
					if (!fonts.TryGetValue(key, out l.Font)) fonts[key] = l.Font = new Font(name, size, st);
				}
			return l;
		}

		static FontStyle Style(FontStyle st, FontStyle bit, DefaultableBoolean v) => v == DefaultableBoolean.True ? st | bit : v == DefaultableBoolean.False ? st & ~bit : st;

		public void Fill(Graphics g, Rectangle r)
		{
			if (r.Width <= 0 || r.Height <= 0) return;
			using (var b = new SolidBrush(Back)) g.FillRectangle(b, r);
		}

		public void Text(Graphics g, string s, Rectangle r, HAlign defH = HAlign.Left)
		{
			if (string.IsNullOrEmpty(s) || r.Width <= 4) return;
			var h = HA == HAlign.Default ? defH : HA;
			using (var sf = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter })
			using (var b = new SolidBrush(Fore))
			{
				sf.Alignment = h == HAlign.Center ? StringAlignment.Center : h == HAlign.Right ? StringAlignment.Far : StringAlignment.Near;
				sf.LineAlignment = VA == VAlign.Top ? StringAlignment.Near : VA == VAlign.Bottom ? StringAlignment.Far : StringAlignment.Center;
				g.DrawString(s, Font, b, new RectangleF(r.X + 2, r.Y, r.Width - 4, r.Height), sf);
			}
		}
	}
}
