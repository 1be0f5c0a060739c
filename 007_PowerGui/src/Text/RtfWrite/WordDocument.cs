using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace PowerGui.Text.RtfWrite
{
	/// <summary>
	/// Paper formats of a <see cref="WordDocument"/>.
	/// </summary>
	public enum WordDocumentFormat
	{
		/// <summary>
		/// US Letter, 8.5 x 11 inches.
		/// </summary>
		Letter_8_5x11
	}

	/// <summary>
	/// An RTF document being written: its body is kept as a list of parts, and the font and
	/// colour tables the parts refer to are written in front of them by <see cref="SaveToStream"/>.
	/// </summary>
	internal class WordDocument
	{
		internal readonly List<IWordStreamer> Objects = new List<IWordStreamer>();

		readonly WordDocumentFormat format;
		readonly List<string> fonts = new List<string>();
		// Entry 0 of an RTF colour table is the automatic colour.
		readonly List<Color> colors = new List<Color>();

		public WordDocument(WordDocumentFormat format)
		{
			this.format = format;
		}

		public void SaveToStream(Stream stream)
		{
			StringBuilder head = new StringBuilder();
			head.Append("{\\rtf1\\ansi\\deff0\n{\\fonttbl");
			for (int i = 0; i < fonts.Count; i++)
				head.AppendFormat("{{\\f{0}\\fnil {1};}}", i, Utility.Encode(fonts[i]));
			head.Append("}\n{\\colortbl ;");
			foreach (Color c in colors)
				head.AppendFormat("\\red{0}\\green{1}\\blue{2};", c.R, c.G, c.B);
			head.Append("}\n");
			switch (format)
			{
				case WordDocumentFormat.Letter_8_5x11:
					head.Append("\\paperw12240\\paperh15840\n");
					break;
			}
			Utility.Send(head.ToString(), stream);
			foreach (IWordStreamer part in Objects)
				part.RenderToStream(stream);
			Utility.Send("}", stream);
		}

		/// <summary>
		/// Starts a new set of paragraph properties with the given alignment.
		/// </summary>
		public void SetTextAlign(WordTextAlign align)
		{
			string word;
			switch (align)
			{
				case WordTextAlign.Center: word = "qc"; break;
				case WordTextAlign.Right: word = "qr"; break;
				case WordTextAlign.Justified: word = "qj"; break;
				default: word = "ql"; break;
			}
			WriteRtf("\\pard\\" + word + " ");
		}

		/// <summary>
		/// Writes a control word, given without its backslash (e.g. "lin160").
		/// </summary>
		public void WriteControlWord(string word)
		{
			WriteRtf("\\" + word + " ");
		}

		/// <summary>
		/// Writes RTF as is.
		/// </summary>
		public void WriteRtf(string rtf)
		{
			Objects.Add(new WordString(rtf, false));
		}

		/// <summary>
		/// Writes plain text, escaped for RTF.
		/// </summary>
		public void Write(string text)
		{
			Objects.Add(new WordString(text, true));
		}

		/// <summary>
		/// Writes the character formatting of style.
		/// </summary>
		public void SetStyle(TextStyle style)
		{
			StringBuilder rtf = new StringBuilder();
			if (style.FontFamily != null)
				rtf.AppendFormat("\\f{0}", IndexOf(fonts, style.FontFamily));
			if (style.EmSize > 0)
				rtf.AppendFormat("\\fs{0}", (int)Math.Round(style.EmSize * 2));
			if (style.ForeColor.A != 0)
				rtf.AppendFormat("\\cf{0}", ColorIndex(style.ForeColor));
			if (style.Bold)
				rtf.Append("\\b");
			if (style.Italic)
				rtf.Append("\\i");
			if (style.Underline == 1)
				rtf.Append("\\ul");
			else if (style.Underline > 1)
				rtf.Append("\\uldb");
			if (style.UnderlineColor.A != 0)
				rtf.AppendFormat("\\ulc{0}", ColorIndex(style.UnderlineColor));
			if (style.Strikeout == 1)
				rtf.Append("\\strike");
			else if (style.Strikeout > 1)
				rtf.Append("\\striked1");
			if (style.BaseLineOffset < 0)
				rtf.Append("\\sub");
			else if (style.BaseLineOffset > 0)
				rtf.Append("\\super");
			// Kerning is in pixels at 96 dpi, expndtw in twips.
			if (style.Kerning != 0)
				rtf.AppendFormat("\\expndtw{0}", (int)Math.Round(style.Kerning * 15));
			if (rtf.Length > 0)
				WriteRtf(rtf.Append(' ').ToString());
		}

		/// <summary>
		/// Index of the colour in the written table, whose entry 0 is the automatic colour.
		/// </summary>
		int ColorIndex(Color color)
		{
			return IndexOf(colors, Color.FromArgb(color.R, color.G, color.B)) + 1;
		}

		static int IndexOf<T>(List<T> list, T item)
		{
			int index = list.IndexOf(item);
			if (index < 0)
			{
				index = list.Count;
				list.Add(item);
			}
			return index;
		}
	}

	/// <summary>
	/// Helpers to write RTF text.
	/// </summary>
	internal static class Utility
	{
		/// <summary>
		/// Escapes text for RTF: backslash and braces are escaped, line breaks become \par, tabs
		/// \tab, and characters outside ASCII \u with a '?' for readers without Unicode.
		/// </summary>
		public static string Encode(string text)
		{
			StringBuilder rtf = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '\\':
					case '{':
					case '}':
						rtf.Append('\\').Append(c);
						break;
					case '\n':
						rtf.Append("\\par\n");
						break;
					case '\r':
						break;
					case '\t':
						rtf.Append("\\tab ");
						break;
					default:
						if (c < 128)
							rtf.Append(c);
						else
							rtf.AppendFormat("\\u{0}?", (short)c);
						break;
				}
			}
			return rtf.ToString();
		}

		public static byte[] StringToByte(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		public static void Send(string text, Stream stream)
		{
			byte[] bytes = StringToByte(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		public static string ToHexString(byte[] data)
		{
			StringBuilder hex = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
				hex.Append(b.ToString("X2"));
			return hex.ToString();
		}
	}
}
