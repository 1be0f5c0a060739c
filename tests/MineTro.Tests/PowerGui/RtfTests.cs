/*
 * Writes a styled Document to RTF with DocExchange.GetRtf and reads it back with FromRtf, then
 * feeds hand-written RTF to the parser, checking the style at single offsets through StyleAt.
 */
using System;
using System.Drawing;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.PowerGui
{
	public class RtfTests
	{
		/// <summary>
		/// Builds a TextStyle from the attributes in effect at one character offset.
		/// </summary>
		static TextStyle StyleAt(Document doc, int offset)
		{
			return new TextStyle(doc.TextStyle.GetAttributes(offset).Attributes);
		}

		[Fact]
		public void StyledDocumentGoesToRtfAndBack()
		{
			Document doc = new Document("plain bold\nitalic red");
			// In "plain bold\nitalic red", "bold" spans 6 to 9, "italic" 11 to 16 and "red" 18 to
			// 20.
			doc.SetTextStyle(6, 4, StyleFlag.Bold, true);
			doc.SetTextStyle(11, 6, StyleFlag.Italic, true);
			doc.SetTextStyle(18, 3, StyleFlag.ForeColor, Color.Red);
			doc.SetTextStyle(18, 3, StyleFlag.EmSize, 18f);
			doc.SetTextStyle(0, 5, StyleFlag.FontFamily, "DejaVu Serif");

			string rtf = DocExchange.GetRtf(doc);
			Assert.StartsWith("{\\rtf1", rtf);
			Document back = DocExchange.FromRtf(null, null, rtf);

			Assert.Equal(doc.ToString(), back.ToString());
			Assert.False(StyleAt(back, 0).Bold);
			Assert.Equal("DejaVu Serif", StyleAt(back, 0).FontFamily);
			Assert.True(StyleAt(back, 6).Bold);
			Assert.True(StyleAt(back, 11).Italic);
			Assert.False(StyleAt(back, 18).Italic);
			Assert.Equal(18f, StyleAt(back, 18).EmSize);
			Assert.Equal(Color.Red.ToArgb(), StyleAt(back, 18).ForeColor.ToArgb());
		}

		[Fact]
		public void ParserReadsBareBoldAndItalicAndDefaultSize()
		{
			Document doc = DocExchange.FromRtf(null, null, "{\\rtf1 {\\b\\i on}{\\b0 off}\\u8364?\\'80{\\strike\\ul s\\strike0\\ul0 t}}");
			Assert.Equal("onoff\u20ac\u20acst", doc.ToString());
			// Offset 7 is "s", inside strike and underline; offset 8 is "t", after both are
			// switched off.
			Assert.Equal(1, StyleAt(doc, 7).Strikeout);
			Assert.Equal(1, StyleAt(doc, 7).Underline);
			Assert.Equal(0, StyleAt(doc, 8).Strikeout);
			Assert.Equal(0, StyleAt(doc, 8).Underline);
			Assert.True(StyleAt(doc, 0).Bold);
			Assert.True(StyleAt(doc, 1).Italic);
			Assert.False(StyleAt(doc, 2).Bold);
			// RTF's default size is 24 half-points.
			Assert.Equal(12f, StyleAt(doc, 2).EmSize);
			// A hex escape is read in the document's code page.
			Assert.Equal("\u0439", DocExchange.FromRtf(null, null, "{\\rtf1\\ansi\\ansicpg1251 \\'e9}").ToString());
		}
	}
}
