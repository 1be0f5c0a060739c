/*
 * Turns a Document into an RTF string. DocumentWriter walks the document line by line, sets each
 * paragraph's alignment and indents, and then writes each styled text run as its own braced group.
 * Images found in the document's graphics ranges are placed between those runs as embedded
 * pictures. WordByteImage holds the image bytes, re-encodes any format other than JPEG or PNG as
 * PNG, and writes the bytes as a hex picture group.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using NScribe;
using System.Drawing.Imaging;

namespace PowerGui.Text.RtfWrite
{
	internal class WordByteImage:
		IWordStreamer
	{
		byte[] data;
		string lib;
		int dpi=96;
		string file="noname.png";
		
		internal WordByteImage(byte[] data, string filename)
		{
            if (!string.IsNullOrEmpty(filename))
                file = filename;

			this.data = data;

			try
			{
				Bitmap b = new Bitmap(new MemoryStream(data));
				// Every image that opens gets a dpi of 70, so RenderToStream writes a scale of
				// 7200/70, which integer division makes 102.
				dpi = 70;
				if(b.RawFormat == ImageFormat.Jpeg)
					lib = "jpegblip";
				else if(b.RawFormat == ImageFormat.Png)
					lib = "pngblip";
				else
				{
					// Other formats are re-saved as PNG and replace the stored bytes, so the
					// pngblip tag matches the data that gets written.
					using (MemoryStream ms = new MemoryStream())
					{
						b.Save(ms, ImageFormat.Png);

						this.data = ms.ToArray();

						lib = "pngblip";
					}
				}
				
				b.Dispose();
			}
			catch
			{
				// Any failure while opening or converting the image is rethrown as this one
				// generic exception.
				throw new Exception("Error opening the image file");
			}
		}

		public void RenderToStream(Stream ms)
		{
			Utility.Send("{\\pict\\"+lib,ms);
			Utility.Send("\\picscalex"+(7200/dpi),ms);
			Utility.Send("\\picscaley"+(7200/dpi)+"\n",ms);
			// A line break follows each "FF" in the hex text, which splits the long hex run into
			// lines.
			Utility.Send(Utility.ToHexString(data).Replace("FF","FF\n"),ms);
			Utility.Send("\n}\n",ms);
		}
	}
	/// <summary>
	/// Provides access to write .rtf document.
	/// </summary>
    public class DocumentWriter
	{
        /// <summary>
        /// Returns given <paramref name="doc"/> as an .rtf string.
        /// </summary>
        public string GetRtf(Document doc)
        {
            // A null document yields an empty string rather than an exception.
            if (doc == null) return "";

			WordDocument rtfdoc = new WordDocument(WordDocumentFormat.Letter_8_5x11);
            Font defaultFont = new Font("Helvetica", 12);

            Write(rtfdoc, doc);
            
            using (MemoryStream m = new MemoryStream())
            {
                rtfdoc.SaveToStream(m);
                // The stream must be rewound before reading, or the reader would start at the end
                // and return nothing.
                m.Position = 0;
                System.IO.StreamReader sr = new System.IO.StreamReader(m, System.Text.Encoding.ASCII);
                return sr.ReadToEnd();
            }
        }


		/// <summary>
		/// Writes the <paramref name="doc"/> to the <paramref name="rtfdoc"/>.
		/// </summary>
		private void Write(WordDocument rtfdoc, Document doc)
		{
			int count = doc.LineCount;
			for (int i = 0; i < count; i++)
			{
				int offset = doc.Text.GetLineOffset(i);
				Fragment text = doc.Text.GetLine(i);

				LineStyle lineStyle = new LineStyle(doc.LineStyle.GetAttributes(i).Attributes);

				switch (lineStyle.ParagraphStyle)
				{
					case TextAlignment.Natural:
					case TextAlignment.Left:
						rtfdoc.SetTextAlign(WordTextAlign.Left);
						break;
					case TextAlignment.Right:
						rtfdoc.SetTextAlign(WordTextAlign.Right);
						break;
					case TextAlignment.Center:
						rtfdoc.SetTextAlign(WordTextAlign.Center);
						break;
				}

				// Indents are scaled by 16. The fi value is relative to lin, so LineIndent 2 and
				// FirstLineIndent 5 give lin32 and fi48.
				if (lineStyle.LineIndent != 0)
					rtfdoc.WriteControlWord(String.Format("lin{0}", lineStyle.LineIndent * 16));
				

				if (lineStyle.FirstLineIndent != 0)
					rtfdoc.WriteControlWord(String.Format("fi{0}", (lineStyle.FirstLineIndent - lineStyle.LineIndent) * 16));
				

				int start = doc.TextStyle.IndexAtOffset(offset);
				int end = doc.TextStyle.IndexAtOffset(offset + text.Length);
				// The style item at end starts inside the line, so end is bumped to include it in
				// the loop below.
				if (doc.TextStyle[end].Location < offset + text.Length)
					end++;
				
				for (int j = start; j < end; j++)
				{
					AttributedRange.AttributedItem item = doc.TextStyle[j];

					TextStyle style = new TextStyle(item.ToHashtable());

					int st = item.Location - offset;
					int len = item.Length;
					
					// A run that begins before the line is clipped. An item at offset-3 with
					// length 10 becomes st 0, len 7.
					if (st < 0)
					{
						len += st;

						st = 0;
					}

					if (st + len > text.Length)
						len = text.Length - st;
					
					// Object locations are used relative to st, and each object takes up one
					// character that the text writes skip with +1.
					RangedObject objs = doc.Graphics.Subrange(offset + st, len);

					if (objs.Count == 0)
						WriteFragment(rtfdoc, style, text, st, len);
					else
					{
						if (objs[0].Location > 0)
							WriteFragment(rtfdoc, style, text, st, objs[0].Location);

						for (int k = 0; k < objs.Count; k++)
						{
							WritePic(rtfdoc, objs[k].Value as ImageGraphic);

							int st1 = objs[k].Location;
							// With len 10 and one object at 4, text 0..3 is written first, then
							// the picture, then 5 characters starting at st+5.
							int end1 = k < objs.Count - 1 ? objs[k + 1].Location : len;

							if (end1 > st1 + 1)
                                WriteFragment(rtfdoc, style, text, st + st1 + 1, end1 - st1 - 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the specified <paramref name="frag"/>.
		/// Using font attributes from given <paramref name="style"/>.
		/// </summary>
		private void WriteFragment(WordDocument rtfdoc, TextStyle style, Fragment frag, int pos, int len)
		{
            rtfdoc.WriteRtf("{");
			rtfdoc.SetStyle(style);
            rtfdoc.Write(frag.ToString(pos, len));
            rtfdoc.WriteRtf("}");
		}

		private void WritePic(WordDocument rtfdoc, ImageGraphic ig)
		{
			// Graphics that are not ImageGraphic are left out of the RTF.
			if (ig == null) return;

			rtfdoc.Objects.Add(new WordByteImage(ig.ImageData, ig.Filename));
		}
	}
}
