using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using NScribe;
using Xunit;

namespace MineTro.Tests.NScribe
{
	public class ScriptTests : IDisposable
	{
		readonly Bitmap bitmap = new Bitmap(200, 40);
		readonly Graphics graphics;
		readonly GdiGraphics gdi;
		readonly Font font = new Font("DejaVu Sans", 12);
		readonly GdiFont gdiFont;

		public ScriptTests()
		{
			graphics = Graphics.FromImage(bitmap);
			gdi = new GdiGraphics(GdiUnit.Pixel, FontQuality.GridFit, graphics);
			gdiFont = new GdiFont(gdi, font);
		}

		public void Dispose()
		{
			gdiFont.Dispose();
			gdi.Dispose();
			font.Dispose();
			graphics.Dispose();
			bitmap.Dispose();
		}

		static SizedArray<ScriptItem> Itemize(string text, BidiLevel level)
		{
			var state = new ScriptState();
			state.BidiLevel = level;
			var items = new SizedArray<ScriptItem>();
			Script.Itemize(text.ToCharArray(), 0, text.Length, new ScriptControl(), state, items);
			return items;
		}

		class Run
		{
			public ScriptAnalysis A;
			public SizedArray<ushort> Glyphs = new SizedArray<ushort>(), LogClust = new SizedArray<ushort>();
			public SizedArray<ScriptVisattr> Visattr = new SizedArray<ScriptVisattr>();
			public SizedArray<float> Advances = new SizedArray<float>();
			public SizedArray<GOffset> Offsets = new SizedArray<GOffset>();
			public ABC Abc;
		}

		Run ShapePlace(string text, BidiLevel level, GdiFont f)
		{
			var run = new Run {A = Itemize(text, level)[0].A};
			gdi.Select(f);
			Assert.True(Script.Shape(gdi, f.ScriptCache, text.ToCharArray(), 0, text.Length, ref run.A,
				run.Glyphs, run.LogClust, run.Visattr));
			Script.Place(gdi, f.ScriptCache, run.Glyphs, run.Visattr, ref run.A, run.Advances, run.Offsets, out run.Abc);
			return run;
		}

		[Fact]
		public void Itemize_SplitsMixedDirectionParagraphIntoRuns()
		{
			var items = Itemize("Hello שלום world", BidiLevel.LeftToRight);
			Assert.Equal(3, items.Length);
			Assert.Equal(new[] {0, 6, 10, 16}, Enumerable.Range(0, 4).Select(i => items[i].CharPos));
			Assert.Equal(new[] {false, true, false}, Enumerable.Range(0, 3).Select(i => items[i].A.RTL));
		}

		[Fact]
		public void ShapePlace_OneGlyphPerUnitWithAdvancesGrowingWithTextAndSize()
		{
			Run abc = ShapePlace("abc", BidiLevel.Ltr, gdiFont), longer = ShapePlace("abcdef", BidiLevel.Ltr, gdiFont);
			Assert.Equal(3, abc.Glyphs.Length);
			Assert.All(abc.Advances.Values.Take(3), a => Assert.True(a > 0));
			Assert.Equal(abc.Advances.Values.Take(3).Sum(), abc.Abc.B, 3);
			Assert.True(longer.Abc.B > abc.Abc.B);
			using (var big = new Font("DejaVu Sans", 24))
			using (var gBig = new GdiFont(gdi, big))
				Assert.Equal(2 * abc.Abc.B, ShapePlace("abc", BidiLevel.Ltr, gBig).Abc.B, 2);

			Run pair = ShapePlace("a\U0001F600", BidiLevel.Ltr, gdiFont);
			Assert.Equal(new ushort[] {0, 1, 1}, pair.LogClust.Values.Take(3));
			Assert.False(pair.Visattr[2].ClusterStart);
		}

		[Fact]
		public void Break_GivesSoftBreaksAfterWhiteSpaceAndCaretStopsOutsidePairs()
		{
			string text = "ab cd\U0001F600";
			var attrs = new ScriptLogAttr[text.Length];
			Script.Break(text.ToCharArray(), 0, text.Length, Itemize(text, BidiLevel.Ltr)[0].A, attrs, 0);
			Assert.Equal(new[] {3}, Enumerable.Range(0, text.Length).Where(i => attrs[i].SoftBreak));
			Assert.Equal(new[] {2}, Enumerable.Range(0, text.Length).Where(i => attrs[i].WhiteSpace));
			Assert.Equal(new[] {6}, Enumerable.Range(0, text.Length).Where(i => !attrs[i].CharStop));
		}

		[Theory]
		[InlineData("abc", BidiLevel.LeftToRight)]
		[InlineData("אבג", BidiLevel.RightToLeft)]
		public void XToCPAndCPToX_Agree(string text, BidiLevel level)
		{
			Run run = ShapePlace(text, level, gdiFont);
			float[] lead = new float[text.Length];
			for (int cp = 0; cp < text.Length; cp++)
			{
				Script.CPToX(cp, false, run.LogClust, run.Visattr, run.Advances, run.A, out lead[cp]);
				Script.CPToX(cp, true, run.LogClust, run.Visattr, run.Advances, run.A, out float trail);
				Script.XToCP((3 * lead[cp] + trail) / 4, run.LogClust, run.Visattr, run.Advances, run.A, out int hit, out int trailing);
				Assert.Equal((cp, 0), (hit, trailing));
				Script.XToCP((lead[cp] + 3 * trail) / 4, run.LogClust, run.Visattr, run.Advances, run.A, out hit, out trailing);
				Assert.Equal((cp, 1), (hit, trailing));
			}
			Assert.Equal(level == BidiLevel.RightToLeft, lead[1] < lead[0]);
		}

		[Fact]
		public void TextOut_DrawsTheRunWhereItIsPlaced()
		{
			Run run = ShapePlace("Hello", BidiLevel.Ltr, gdiFont);
			TextMetric m = gdiFont.GetMetric(gdi);
			gdi.Select(Color.Black);
			Script.TextOut(gdi, gdiFont.ScriptCache, 10, 5, run.A, run.Glyphs, 0, run.Glyphs.Length, run.Advances, null, run.Offsets);
			graphics.Flush();
			var box = RectangleF.FromLTRB(8, 3, 12 + run.Abc.B, 7 + m.Ascent + m.Descent);
			int inside = 0, outside = 0;
			for (int y = 0; y < bitmap.Height; y++)
				for (int x = 0; x < bitmap.Width; x++)
					if (bitmap.GetPixel(x, y).A > 0)
						if (box.Contains(x, y)) inside++; else outside++;
			Assert.True(inside > 50, "inked pixels: " + inside);
			Assert.Equal(0, outside);
		}

		[Fact]
		public void IsComplex_TellsArabicAndHebrewFromLatin()
		{
			Assert.True(Script.IsComplex("مرحبا", SicFlag.Neutral));
			Assert.True(Script.IsComplex("שלום", SicFlag.Neutral));
			Assert.False(Script.IsComplex("Hello, 123!", SicFlag.Neutral));
		}

		[Fact]
		public void Langid_OfTheControlScript_IsTheInvariantCulture()
		{
			ScriptProperties tab = Itemize("a\tb", BidiLevel.Ltr)[1].A.ScriptProperties;
			Assert.True(tab.Control);
			Assert.Equal(CultureInfo.InvariantCulture, tab.Langid);
		}

		[Fact]
		public void ApplyDigitSubstitution_HandsBackTheControl()
		{
			var sc = new ScriptControl();
			var ss = new ScriptState();
			Script.ApplyDigitSubstitution(CultureInfo.GetCultureInfo("ar-SA"), ref sc, ref ss);
			Assert.NotEqual(new ScriptControl(), sc);
		}
	}
}
