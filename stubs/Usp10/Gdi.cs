// Stands in for Windows' usp10 and GDI text functions (here: the GDI part: device context, font,
// brush, text colour and font metrics), which Mono/Linux lacks. The device context wraps a
// System.Drawing.Graphics directly; values are given in the context's unit.
using System;
using System.Drawing;
using System.Drawing.Text;

namespace Usp10
{
	/// <summary>A device context: a Graphics, the unit its coordinates are in, and what is selected.</summary>
	public sealed class HDC
	{
		internal readonly Graphics Graphics;
		internal readonly GraphicsUnit Unit;
		internal readonly TextRenderingHint Hint;
		internal HFONT Font;
		internal HBRUSH Brush;
		internal int TextColor;

		internal HDC(Graphics g, GraphicsUnit unit, TextRenderingHint hint)
		{
			Graphics = g;
			Unit = unit;
			Hint = hint;
		}

		/// <summary>Context units per point, horizontally or vertically.</summary>
		internal float PerPoint(bool vertical)
		{
			switch (Unit)
			{
				case GraphicsUnit.Point: return 1f;
				case GraphicsUnit.Inch: return 1f / 72f;
				case GraphicsUnit.Document: return 300f / 72f;
				case GraphicsUnit.Millimeter: return 25.4f / 72f;
				default: return (vertical ? Graphics.DpiY : Graphics.DpiX) / 72f;
			}
		}

		/// <summary>The em of the font in context units.</summary>
		internal float Em(HFONT font, bool vertical)
		{
			return font.Font.SizeInPoints * PerPoint(vertical);
		}
	}

	public sealed class HFONT
	{
		internal readonly Font Font;
		// The same face at 1000 pixels: its measured widths divided by 1000 are widths in ems.
		Font reference;

		internal HFONT(Font font)
		{
			Font = font;
		}

		/// <summary>Width of the text in ems, measured on the Graphics in pixels.</summary>
		internal float EmWidth(Graphics g, string text)
		{
			if (reference == null)
				reference = new Font(Font.FontFamily, 1000f, Font.Style, GraphicsUnit.Pixel);
			GraphicsUnit unit = g.PageUnit;
			float scale = g.PageScale;
			g.PageUnit = GraphicsUnit.Pixel;
			g.PageScale = 1f;
			try
			{
				return g.MeasureString(text, reference, PointF.Empty, Gdi.Typographic).Width / 1000f;
			}
			finally
			{
				g.PageUnit = unit;
				g.PageScale = scale;
			}
		}

		internal void Delete()
		{
			Font.Dispose();
			if (reference != null)
				reference.Dispose();
		}
	}

	public sealed class HBRUSH
	{
		internal readonly int Color;
		internal HBRUSH(int colorref) { Color = colorref; }
	}

	public struct TEXTMETRIC
	{
		public float Ascent, Descent, AveCharWidth;
	}

	/// <summary>Positions are measured upward from the baseline.</summary>
	public struct OUTLINETEXTMETRIC
	{
		public TEXTMETRIC TextMetrics;
		public float UnderscoreSize, UnderscorePosition, StrikeoutPosition;
		public int ItalicAngle;
		public SizeF SubscriptSize, SuperscriptSize;
		public PointF SubscriptOffset, SuperscriptOffset;
	}

	public static class Gdi
	{
		internal static readonly StringFormat Typographic = MakeTypographic();

		static StringFormat MakeTypographic()
		{
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			return format;
		}

		public static HDC CreateDC(Graphics g, GraphicsUnit unit, TextRenderingHint hint)
		{
			if (g == null)
				throw new ArgumentNullException("g");
			return new HDC(g, unit, hint);
		}

		/// <summary>The font object owns a copy of the Font, so the caller may dispose its own.</summary>
		public static HFONT CreateFont(Font font)
		{
			return new HFONT((Font)font.Clone());
		}

		public static HBRUSH CreateSolidBrush(int colorref)
		{
			return new HBRUSH(colorref);
		}

		public static void DeleteObject(HFONT font)
		{
			font.Delete();
		}

		/// <summary>Returns the font selected before.</summary>
		public static HFONT SelectObject(HDC dc, HFONT font)
		{
			HFONT old = dc.Font;
			dc.Font = font;
			return old;
		}

		public static HBRUSH SelectObject(HDC dc, HBRUSH brush)
		{
			HBRUSH old = dc.Brush;
			dc.Brush = brush;
			return old;
		}

		/// <summary>A colour reference has no alpha: text is always drawn opaque.</summary>
		public static int SetTextColor(HDC dc, int colorref)
		{
			int old = dc.TextColor;
			dc.TextColor = colorref;
			return old;
		}

		/// <summary>Ascent and descent come from the font family's cell metrics; the average
		/// character width is the mean width of the lower-case Latin letters.</summary>
		public static bool GetTextMetrics(HDC dc, out TEXTMETRIC tm)
		{
			tm = new TEXTMETRIC();
			if (dc.Font == null)
				return false;
			Font font = dc.Font.Font;
			FontFamily family = font.FontFamily;
			float em = dc.Em(dc.Font, true) / family.GetEmHeight(font.Style);
			tm.Ascent = em * family.GetCellAscent(font.Style);
			tm.Descent = em * family.GetCellDescent(font.Style);
			const string letters = "abcdefghijklmnopqrstuvwxyz";
			tm.AveCharWidth = dc.Font.EmWidth(dc.Graphics, letters) / letters.Length * dc.Em(dc.Font, false);
			return true;
		}

		/// <summary>System.Drawing does not reach a font's own underline or sub/superscript values,
		/// so these are fixed parts of the em and the descent: the underline lies half the
		/// descent below the baseline and is an em/14 thick; the strikeout lies a third of the
		/// ascent up; sub- and superscripts are 0.65 em high, 0.15 em down and 0.45 em up.</summary>
		public static bool GetOutlineTextMetrics(HDC dc, out OUTLINETEXTMETRIC otm)
		{
			otm = new OUTLINETEXTMETRIC();
			if (!GetTextMetrics(dc, out otm.TextMetrics))
				return false;
			float em = dc.Em(dc.Font, true);
			otm.UnderscoreSize = em / 14f;
			otm.UnderscorePosition = -otm.TextMetrics.Descent / 2f;
			otm.StrikeoutPosition = otm.TextMetrics.Ascent / 3f;
			// Tenths of a degree, negative for a forward slant.
			otm.ItalicAngle = dc.Font.Font.Italic ? -120 : 0;
			otm.SubscriptSize = otm.SuperscriptSize = new SizeF(em * 0.65f, em * 0.65f);
			otm.SubscriptOffset = new PointF(0f, -em * 0.15f);
			otm.SuperscriptOffset = new PointF(0f, em * 0.45f);
			return true;
		}
	}
}
