using System;
using System.Collections.Generic;
using System.Drawing;
using NScribe;

namespace PowerGui.Text
{
	/// <summary>
	/// The GDI fonts text is shaped and drawn with, one per family, size, bold and italic. The
	/// fonts live until the cache is disposed.
	/// </summary>
	public class FontCache : IDisposable
	{
		Dictionary<string, GdiFont> fonts = new Dictionary<string, GdiFont>();
		// The family found for a character none of the fonts asked for had; null when none has it.
		Dictionary<char, string> fallbacks = new Dictionary<char, string>();

		public GdiFont GetFont(GdiGraphics g, TextStyle style)
		{
			string key = string.Format("{0}|{1}|{2}|{3}", style.FontFamily, style.ActualEmSize, style.Bold, style.Italic);
			GdiFont font;
			if (!fonts.TryGetValue(key, out font))
			{
				// Underline and strikeout are drawn by the runs, not by the font.
				using (Font f = style.GetFont(false))
				{
					font = new GdiFont(g, f);
				}
				fonts[key] = font;
			}
			return font;
		}

		/// <summary>
		/// A font of another family that has a glyph for c, or null.
		/// </summary>
		public GdiFont GetFallbackFont(TextStyle style, GdiGraphics g, char c)
		{
			string family;
			if (!fallbacks.TryGetValue(c, out family))
			{
				family = FindFamily(style, g, new char[] { c }, 0, 1);
				fallbacks[c] = family;
			}
			return family == null ? null : GetFont(g, WithFamily(style, family));
		}

		/// <summary>
		/// A font of another family that has glyphs for all the text of run, or null.
		/// </summary>
		public GdiFont GetFallbackFont(TextStyle style, GdiGraphics g, ScriptRun run)
		{
			string family = FindFamily(style, g, run.Frag.Array, run.Frag.Offset + run.FragOffset, run.FragLength);
			return family == null ? null : GetFont(g, WithFamily(style, family));
		}

		string FindFamily(TextStyle style, GdiGraphics g, char[] text, int pos, int len)
		{
			SizedArray<ushort> glyphs = new SizedArray<ushort>(len);
			SizedArray<ushort> clusters = new SizedArray<ushort>(len);
			SizedArray<ScriptVisattr> attrs = new SizedArray<ScriptVisattr>(len);
			string own = style.ActualFamily.Name;
			foreach (FontFamily family in FontFamily.Families)
			{
				if (family.Name == own || !family.IsStyleAvailable(FontStyle.Regular))
					continue;
				GdiFont font = GetFont(g, WithFamily(style, family.Name));
				g.Select(font);
				ScriptAnalysis sa = new ScriptAnalysis();
				if (Script.Shape(g, font.ScriptCache, text, pos, len, ref sa, glyphs, clusters, attrs))
					return family.Name;
			}
			return null;
		}

		static TextStyle WithFamily(TextStyle style, string family)
		{
			TextStyle copy = (TextStyle)style.Clone();
			copy.FontFamily = family;
			return copy;
		}

		public void Dispose()
		{
			foreach (GdiFont font in fonts.Values)
				font.Dispose();
			fonts.Clear();
		}
	}
}
