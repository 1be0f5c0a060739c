/*
 * Holds the formatting in effect while RTF is read, as a chain in which each group's style links
 * to, and starts as a copy of, the enclosing one. Reset copies back the chain's root, and Append
 * turns the current fields into text and line styles for the text it appends to a Document.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Text.RtfRead
{
	public class RtfStyle
	{
		public RtfStyle previous;
		
		public bool isBold;
		public bool isItalic;
		
		public TextAlignment LineAlignment {
			get { return lineAlignment; }
			set { lineAlignment = value; }
		}

		private TextAlignment lineAlignment;
		public sbyte kerning;
		public byte strikeout;
		public byte underline;
		/// <summary>
		/// Transparent means no underline color; Append then leaves the text style's underline
		/// color unset.
		/// </summary>
		public Color underlineColor = Color.Transparent;
		
		public bool isSubscript;
		public bool isSuperscript;
		public int unicodeANSICount = 1;
		
		public string family;
		public int pointSize;
		public Color color;
		
		public RtfStyle(RtfStyle previous)
		{
			this.previous = previous;
			
			Copy(previous);
		}
		
		private void Copy(RtfStyle previous)
		{
			if (previous == null)
				return;
			
			isBold = previous.isBold;
			isItalic = previous.isItalic;
			underline = previous.underline;
			underlineColor = previous.underlineColor;
			strikeout = previous.strikeout;
			
			family = previous.family;
			pointSize = previous.pointSize;
			color = previous.color;
			
			isSubscript = previous.isSubscript;
			isSuperscript = previous.isSuperscript;
			kerning = previous.kerning;
			
			this.unicodeANSICount = previous.unicodeANSICount;
			lineAlignment = previous.lineAlignment;
		}
		
		public RtfStyle(string aFamily, int fontSize, Color col)
		{
			family = aFamily;
			pointSize = fontSize;
			color = col;
		}
		
		public void Reset()
		{
			// Walks to the chain's root, whose previous is null, and copies its values, which is
			// how \plain discards formatting.
			RtfStyle previous = this;
			while (previous.previous != null)
			{
				previous = previous.previous;
			}
			
			Copy(previous);
		}
		
		public int Depth
		{
			get {
				if (previous == null) {
					return 0;
				}
				return 1 + previous.Depth;
			}
		}
		
		public void Append(Document result, string text)
		{
			TextStyle ts = new TextStyle();
			ts.Bold = isBold;
			ts.Underline = underline;
			ts.Italic = isItalic;
			ts.FontFamily = family;
			ts.ForeColor = color;
			ts.EmSize = (byte)(pointSize / 2);
			ts.Strikeout = strikeout;
			
			// Baseline shift is a quarter of the half-point size, i.e. half the em size, e.g.
			// \fs24 gives ±6; subscript wins if both flags are set.
			if (isSubscript) {
				ts.BaseLineOffset = (sbyte)(-pointSize / 4);
			} else if (isSuperscript) {
				ts.BaseLineOffset = (sbyte)(pointSize / 4);
			}
			
			ts.Kerning = kerning;
			if (underlineColor != Color.Transparent) {
				ts.UnderlineColor = underlineColor;
			}
			
			Hashtable lineattr = new Hashtable ();
			lineattr[LineStyleFlag.ParagraphStyle] = LineAlignment;
			
			int textIndex = result.Length;
			
			result.Append(text);
			result.ApplyLineStyles(textIndex, text.Length, lineattr);
			result.ApplyTextStyles(textIndex, text.Length, ts.ToHashtable());
		}
	}
}
