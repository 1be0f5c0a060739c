// Stands in for Windows' usp10 (Uniscribe) and GDI text functions (here: the script calls), which
// Mono/Linux lacks. The work is done with System.Drawing: text is split into runs by direction,
// each UTF-16 unit is one glyph (a surrogate pair is one cluster), advances are measured from the
// font, glyphs are drawn one by one at their placed positions. No shaping, no mirroring; digit
// substitution is recorded into the control and state but digits keep their own glyphs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Usp10
{
	// The records below have the layout of NScribe's structs of the same meaning, which hand
	// pointers to them; the bit positions are the ones those structs read.

	/// <summary>Bits 0-15 default language, bit 16 context digits.</summary>
	public struct SCRIPT_CONTROL { public uint Bits; }
	/// <summary>Bits 0-4 bidi level, bit 8 digit substitution, bit 11 Arabic number context.</summary>
	public struct SCRIPT_STATE { public ushort Bits; }
	/// <summary>Bits 0-9 script id, bit 10 right to left, bit 14 logical order.</summary>
	public struct SCRIPT_ANALYSIS { public ushort Bits; public SCRIPT_STATE s; }
	public struct SCRIPT_ITEM { public int iCharPos; public SCRIPT_ANALYSIS a; }
	/// <summary>Bit 0 soft break, 1 white space, 2 character stop, 4 invalid.</summary>
	public struct SCRIPT_LOGATTR { public byte Bits; }
	/// <summary>Bit 4 cluster start.</summary>
	public struct SCRIPT_VISATTR { public ushort Bits; }
	public struct GOFFSET { public float du, dv; }
	public struct ABC { public float abcA, abcB, abcC; }
	public struct SCRIPT_DIGITSUBSTITUTE
	{
		public ushort NationalDigitLanguage, TraditionalDigitLanguage;
		/// <summary>0 context, 1 none, 2 national (the numbering of DigitShapes).</summary>
		public byte DigitSubstitute;
	}
	public struct SCRIPT_FONTPROPERTIES
	{
		public ushort wgBlank, wgDefault, wgInvalid, wgKashida;
		public float iKashidaWidth;
	}

	/// <summary>The widths, in ems, of the clusters already measured in one font.</summary>
	public sealed class SCRIPT_CACHE
	{
		internal readonly HFONT Font;
		internal readonly Dictionary<string, float> Widths = new Dictionary<string, float>();
		internal SCRIPT_CACHE(HFONT font) { Font = font; }
	}

	public static unsafe class Uniscribe
	{
		public const int S_OK = 0, S_FALSE = 1;
		public const int E_INVALIDARG = unchecked((int)0x80070057);
		public const int E_OUTOFMEMORY = unchecked((int)0x8007000E);
		public const int E_PENDING = unchecked((int)0x8000000A);

		const ushort LevelMask = 0x1F, DigitSubstitute = 0x100, ArabicNumContext = 0x800;
		const ushort ScriptMask = 0x3FF, RightToLeft = 0x400, LogicalOrder = 0x4000;
		const byte SoftBreak = 1, WhiteSpace = 2, CharStop = 4, Invalid = 16;
		const ushort ClusterStart = 0x10;
		const uint ContextDigits = 0x10000;

		// Script ids, the index into the properties table; 0 is the undefined script.
		const int Control = 1, Latin = 2, Arabic = 3, Hebrew = 4;
		static readonly object propertiesLock = new object();
		static IntPtr properties;

		enum Kind { Left, Right, Digit, Neutral, Control }

		static Kind KindOf(char c, out int script)
		{
			script = Latin;
			if (c < 0x20 || (c >= 0x7F && c < 0xA0) || c == '\u2028' || c == '\u2029')
			{
				script = Control;
				return Kind.Control;
			}
			if ((c >= 0x0590 && c <= 0x05FF) || (c >= 0xFB1D && c <= 0xFB4F))
			{
				script = Hebrew;
				return Kind.Right;
			}
			if ((c >= 0x0600 && c <= 0x08FF) || (c >= 0xFB50 && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFF))
			{
				script = Arabic;
				return Kind.Right;
			}
			if (char.IsDigit(c))
				return Kind.Digit;
			return char.IsLetter(c) ? Kind.Left : Kind.Neutral;
		}

		static bool IsPair(char* text, int len, int i)
		{
			return i + 1 < len && char.IsHighSurrogate(text[i]) && char.IsLowSurrogate(text[i + 1]);
		}

		/// <summary>
		/// Splits the text into items of one bidi level and one script, and closes the list with
		/// an item whose iCharPos is len; maxItems counts that closing item. Levels: letters of
		/// Hebrew and Arabic are right to left, other letters left to right; digits run left to
		/// right, one level up after right-to-left text; white space and punctuation between two
		/// letters of one direction take it, else the paragraph's; controls keep the paragraph's.
		/// </summary>
		public static int ScriptItemize(char* text, int len, int maxItems, SCRIPT_CONTROL* control,
			SCRIPT_STATE* state, SCRIPT_ITEM* items, out int count)
		{
			count = 0;
			if (len < 0 || items == null || maxItems < 1 || state == null)
				return E_INVALIDARG;
			int paragraph = state->Bits & LevelMask;
			bool paragraphRtl = (paragraph & 1) != 0;
			int ltr = paragraphRtl ? paragraph + 1 : paragraph, rtl = paragraphRtl ? paragraph : paragraph + 1;
			Kind[] kinds = new Kind[len];
			int[] scripts = new int[len], levels = new int[len];
			for (int i = 0; i < len; i++)
				kinds[i] = KindOf(text[i], out scripts[i]);

			bool lastRtl = paragraphRtl;
			bool digitsRtl = paragraphRtl || (state->Bits & ArabicNumContext) != 0;
			for (int i = 0; i < len; i++)
			{
				switch (kinds[i])
				{
					case Kind.Left: levels[i] = ltr; lastRtl = digitsRtl = false; break;
					case Kind.Right: levels[i] = rtl; lastRtl = digitsRtl = true; break;
					case Kind.Digit: levels[i] = digitsRtl ? rtl + 1 : ltr; break;
					case Kind.Control: levels[i] = paragraph; break;
					case Kind.Neutral:
						int end = i;
						while (end < len && kinds[end] == Kind.Neutral)
							end++;
						// Digits after the neutrals read in the direction before them.
						bool nextRtl = end == len || kinds[end] == Kind.Control ? paragraphRtl
							: kinds[end] == Kind.Digit ? lastRtl : kinds[end] == Kind.Right;
						int level = nextRtl != lastRtl ? paragraph : lastRtl ? rtl : ltr;
						for (; i < end; i++)
							levels[i] = level;
						i--;
						break;
				}
			}
			for (int i = 0; i < len; i++)
			{
				// Neutrals and digits join the script of the text before them at their level.
				if ((kinds[i] == Kind.Neutral || kinds[i] == Kind.Digit) && i > 0
					&& levels[i - 1] == levels[i] && kinds[i - 1] != Kind.Control)
					scripts[i] = scripts[i - 1];
				if (i > 0 && levels[i] == levels[i - 1] && scripts[i] == scripts[i - 1])
					continue;
				if (count + 1 >= maxItems)
					return E_OUTOFMEMORY;
				items[count].iCharPos = i;
				items[count].a.Bits = (ushort)(scripts[i] | ((levels[i] & 1) != 0 ? RightToLeft : 0));
				items[count].a.s.Bits = (ushort)((state->Bits & ~LevelMask) | levels[i]);
				count++;
			}
			items[count] = new SCRIPT_ITEM();
			items[count].iCharPos = len;
			return S_OK;
		}

		/// <summary>Soft breaks fall before the first character after white space; every
		/// character is a caret stop except the second half of a surrogate pair; a lone
		/// surrogate is invalid.</summary>
		public static int ScriptBreak(char* text, int len, SCRIPT_ANALYSIS* sa, SCRIPT_LOGATTR* attrs)
		{
			if (len < 0)
				return E_INVALIDARG;
			for (int i = 0; i < len; i++)
			{
				char c = text[i];
				bool second = i > 0 && IsPair(text, len, i - 1);
				byte bits = second ? (byte)0 : CharStop;
				if (char.IsWhiteSpace(c))
					bits |= WhiteSpace;
				else if (i > 0 && char.IsWhiteSpace(text[i - 1]))
					bits |= SoftBreak;
				if (char.IsSurrogate(c) && !second && !IsPair(text, len, i))
					bits |= Invalid;
				attrs[i].Bits = bits;
			}
			return S_OK;
		}

		/// <summary>Complex text holds Hebrew or Arabic letters or combining marks. The stand-in
		/// has no digit or neutral handling for the flags to change.</summary>
		public static int ScriptIsComplex(char* text, int len, uint flags)
		{
			if (len < 0)
				return E_INVALIDARG;
			for (int i = 0; i < len; i++)
			{
				UnicodeCategory cat = char.GetUnicodeCategory(text[i]);
				if (KindOf(text[i], out int script) == Kind.Right || cat == UnicodeCategory.NonSpacingMark
					|| cat == UnicodeCategory.SpacingCombiningMark || cat == UnicodeCategory.EnclosingMark)
					return S_OK;
			}
			return S_FALSE;
		}

		static int Cache(HDC dc, ref SCRIPT_CACHE cache)
		{
			if (cache == null)
			{
				if (dc == null || dc.Font == null)
					return E_PENDING;
				cache = new SCRIPT_CACHE(dc.Font);
			}
			return S_OK;
		}

		/// <summary>One glyph per UTF-16 unit, the glyph number being the unit itself. A right to
		/// left run has its clusters in visual order (reversed); logClust gives each character's
		/// first glyph.</summary>
		public static int ScriptShape(HDC dc, ref SCRIPT_CACHE cache, char* text, int len, int maxGlyphs,
			SCRIPT_ANALYSIS* sa, ushort* glyphs, ushort* logClust, SCRIPT_VISATTR* va, out int count)
		{
			count = 0;
			if (len < 0)
				return E_INVALIDARG;
			if (maxGlyphs < len)
				return E_OUTOFMEMORY;
			int hr = Cache(dc, ref cache);
			if (hr != S_OK)
				return hr;
			bool reverse = (sa->Bits & RightToLeft) != 0 && (sa->Bits & LogicalOrder) == 0;
			for (int i = 0; i < len; )
			{
				int n = IsPair(text, len, i) ? 2 : 1;
				int g = reverse ? len - i - n : i;
				for (int k = 0; k < n; k++)
				{
					glyphs[g + k] = text[i + k];
					logClust[i + k] = (ushort)g;
					va[g + k].Bits = k == 0 ? ClusterStart : (ushort)0;
				}
				i += n;
			}
			count = len;
			return S_OK;
		}

		static int ClusterEnd(SCRIPT_VISATTR* va, int count, int g)
		{
			for (g++; g < count; g++)
				if ((va[g].Bits & ClusterStart) != 0)
					break;
			return g;
		}

		static float Sum(float* values, int from, int to)
		{
			float sum = 0;
			for (int i = from; i < to; i++)
				sum += values[i];
			return sum;
		}

		/// <summary>A cluster's advance is its measured width, carried by its first glyph;
		/// control characters have none.</summary>
		public static int ScriptPlace(HDC dc, ref SCRIPT_CACHE cache, ushort* glyphs, int count,
			SCRIPT_VISATTR* va, SCRIPT_ANALYSIS* sa, float* advances, GOFFSET* offsets, ABC* abc)
		{
			if (count < 0)
				return E_INVALIDARG;
			if (dc == null)
				return E_PENDING;
			int hr = Cache(dc, ref cache);
			if (hr != S_OK)
				return hr;
			float em = dc.Em(cache.Font, false), sum = 0;
			for (int g = 0; g < count; g = ClusterEnd(va, count, g))
			{
				int end = ClusterEnd(va, count, g);
				char[] chars = new char[end - g];
				for (int k = g; k < end; k++)
				{
					chars[k - g] = (char)glyphs[k];
					advances[k] = 0;
					offsets[k] = new GOFFSET();
				}
				string cluster = new string(chars);
				if (cluster[0] >= 0x20)
				{
					float width;
					if (!cache.Widths.TryGetValue(cluster, out width))
						cache.Widths[cluster] = width = cache.Font.EmWidth(dc.Graphics, cluster);
					advances[g] = width * em;
				}
				sum += advances[g];
			}
			abc->abcA = 0;
			abc->abcB = sum;
			abc->abcC = 0;
			return S_OK;
		}

		/// <summary>Draws each glyph with the selected font and text colour, left to right from
		/// (x, y), the top of the line, stepping by justify when given, else by the advances.</summary>
		public static int ScriptTextOut(HDC dc, ref SCRIPT_CACHE cache, float x, float y, SCRIPT_ANALYSIS* sa,
			ushort* glyphs, int count, float* advances, float* justify, GOFFSET* offsets)
		{
			if (dc == null || dc.Font == null || count < 0)
				return E_INVALIDARG;
			int hr = Cache(dc, ref cache);
			if (hr != S_OK)
				return hr;
			Graphics g = dc.Graphics;
			GraphicsUnit unit = g.PageUnit;
			float scale = g.PageScale;
			TextRenderingHint hint = g.TextRenderingHint;
			// Text is drawn in pixels: libgdiplus places text in pixels whatever the page unit.
			float px = g.DpiX / 72f / dc.PerPoint(false);
			float py = g.DpiY / 72f / dc.PerPoint(true);
			g.PageUnit = GraphicsUnit.Pixel;
			g.PageScale = 1f;
			g.TextRenderingHint = dc.Hint;
			try
			{
				using (Brush brush = new SolidBrush(ColorTranslator.FromWin32(dc.TextColor)))
				{
					float* steps = justify != null ? justify : advances;
					for (int i = 0; i < count; i++)
					{
						char c = (char)glyphs[i];
						bool second = i > 0 && char.IsLowSurrogate(c) && char.IsHighSurrogate((char)glyphs[i - 1]);
						if (c >= 0x20 && !second)
						{
							string s = char.IsHighSurrogate(c) && i + 1 < count
								? new string(new char[] {c, (char)glyphs[i + 1]}) : c.ToString();
							g.DrawString(s, dc.Font.Font, brush, (x + offsets[i].du) * px, (y - offsets[i].dv) * py, Gdi.Typographic);
						}
						x += steps[i];
					}
				}
			}
			finally
			{
				g.PageUnit = unit;
				g.PageScale = scale;
				g.TextRenderingHint = hint;
			}
			return S_OK;
		}

		/// <summary>The character under x and whether x lies on its trailing half (then trailing
		/// is the number of characters in the cluster). x left or right of the run counts as the
		/// nearest cluster.</summary>
		public static int ScriptXtoCP(float x, int chars, int count, ushort* logClust, SCRIPT_VISATTR* va,
			float* advances, SCRIPT_ANALYSIS* sa, out int cp, out int trailing)
		{
			cp = 0;
			trailing = 0;
			if (chars < 1 || count < 1)
				return S_OK;
			float left = 0, width;
			int g = 0;
			for (;;)
			{
				int end = ClusterEnd(va, count, g);
				width = Sum(advances, g, end);
				if (end == count || x < left + width)
					break;
				left += width;
				g = end;
			}
			int n = 0;
			cp = -1;
			for (int c = 0; c < chars; c++)
			{
				if (logClust[c] == g)
				{
					if (cp < 0)
						cp = c;
					n++;
				}
			}
			bool rightHalf = x >= left + width / 2;
			trailing = rightHalf != ((sa->Bits & RightToLeft) != 0) ? n : 0;
			return S_OK;
		}

		/// <summary>The x of the leading (or trailing) edge of the character. Positions before
		/// the run or after it give the run's start or end.</summary>
		public static int ScriptCPtoX(int cp, bool trailing, int chars, int count, ushort* logClust,
			SCRIPT_VISATTR* va, float* advances, SCRIPT_ANALYSIS* sa, out float x)
		{
			bool rtl = (sa->Bits & RightToLeft) != 0;
			if (cp < 0 || cp >= chars)
			{
				x = (cp >= chars) != rtl ? Sum(advances, 0, count) : 0;
				return S_OK;
			}
			int g = logClust[cp];
			float width = Sum(advances, g, ClusterEnd(va, count, g));
			x = Sum(advances, 0, g) + (trailing != rtl ? width : 0);
			return S_OK;
		}

		/// <summary>Each character gets an equal share of its cluster's width.</summary>
		public static int ScriptGetLogicalWidths(SCRIPT_ANALYSIS* sa, int chars, int count, float* advances,
			ushort* logClust, SCRIPT_VISATTR* va, float* dx)
		{
			int[] shares = new int[count];
			for (int c = 0; c < chars; c++)
				shares[logClust[c]]++;
			for (int c = 0; c < chars; c++)
			{
				int g = logClust[c];
				dx[c] = Sum(advances, g, ClusterEnd(va, count, g)) / shares[g];
			}
			return S_OK;
		}

		/// <summary>Gives each cluster the sum of its characters' widths in dx, shared among its
		/// glyphs in proportion to their advances.</summary>
		public static int ScriptApplyLogicalWidth(float* dx, int chars, int count, ushort* logClust,
			SCRIPT_VISATTR* va, float* advances, SCRIPT_ANALYSIS* sa, float* justify)
		{
			float[] wanted = new float[count];
			for (int c = 0; c < chars; c++)
				wanted[logClust[c]] += dx[c];
			for (int g = 0, end; g < count; g = end)
			{
				end = ClusterEnd(va, count, g);
				float have = Sum(advances, g, end);
				for (int k = g; k < end; k++)
					justify[k] = have > 0 ? advances[k] * wanted[g] / have : (k == g ? wanted[g] : 0);
			}
			return S_OK;
		}

		/// <summary>Reads the culture's digit substitution.</summary>
		public static int ScriptRecordDigitSubstitution(int lcid, out SCRIPT_DIGITSUBSTITUTE sds)
		{
			sds = new SCRIPT_DIGITSUBSTITUTE();
			CultureInfo culture;
			try
			{
				culture = CultureInfo.GetCultureInfo(lcid);
			}
			catch (ArgumentException)
			{
				return E_INVALIDARG;
			}
			sds.NationalDigitLanguage = sds.TraditionalDigitLanguage = (ushort)(culture.LCID & 0x3FF);
			sds.DigitSubstitute = (byte)culture.NumberFormat.DigitSubstitution;
			return S_OK;
		}

		/// <summary>Writes the language and context digits into the control, and whether digits
		/// are substituted into the state.</summary>
		public static int ScriptApplyDigitSubstitution(SCRIPT_DIGITSUBSTITUTE* sds, SCRIPT_CONTROL* sc, SCRIPT_STATE* ss)
		{
			if (sds == null || sc == null || ss == null)
				return E_INVALIDARG;
			sc->Bits = (sc->Bits & ~(0xFFFFu | ContextDigits)) | sds->NationalDigitLanguage
				| (sds->DigitSubstitute == (byte)DigitShapes.Context ? ContextDigits : 0);
			ss->Bits = (ushort)((ss->Bits & ~DigitSubstitute) | (sds->DigitSubstitute != (byte)DigitShapes.None ? DigitSubstitute : 0));
			return S_OK;
		}

		/// <summary>The blank glyph is the space; glyph 0 stands for a missing one.</summary>
		public static int ScriptGetFontProperties(HDC dc, ref SCRIPT_CACHE cache, out SCRIPT_FONTPROPERTIES props)
		{
			props = new SCRIPT_FONTPROPERTIES();
			int hr = Cache(dc, ref cache);
			if (hr != S_OK)
				return hr;
			if (dc == null)
				return E_PENDING;
			props.wgBlank = ' ';
			props.wgKashida = 0x0640;
			props.iKashidaWidth = cache.Font.EmWidth(dc.Graphics, "\u0640") * dc.Em(cache.Font, false);
			return S_OK;
		}

		public static int ScriptFreeCache(ref SCRIPT_CACHE cache)
		{
			cache = null;
			return S_OK;
		}

		/// <summary>A table of count pointers to two-word records, one per script id: the
		/// language id in bits 0-15, complex 0x20000 and control 0x10000000 in the first word.</summary>
		public static int ScriptGetProperties(out IntPtr table, out int count)
		{
			uint[] words = {
				0, 0,                   // undefined
				0x10000000, 0,          // control characters
				0x0009, 0,              // Latin (English)
				0x0001 | 0x20000, 0,    // Arabic
				0x000D | 0x20000, 0,    // Hebrew
			};
			count = words.Length / 2;
			lock (propertiesLock)
			{
				if (properties == IntPtr.Zero)
				{
					IntPtr block = Marshal.AllocHGlobal(count * IntPtr.Size + words.Length * sizeof(uint));
					uint* records = (uint*)((byte*)block + count * IntPtr.Size);
					for (int i = 0; i < words.Length; i++)
						records[i] = words[i];
					for (int i = 0; i < count; i++)
						((uint**)block)[i] = records + 2 * i;
					properties = block;
				}
			}
			table = properties;
			return S_OK;
		}
	}
}
