/*
 * Builds a Document from a bold, centred 20-point title line and a 12-point body with one bold,
 * one italic, one underlined and one red word. It then hands the Document to the editor's TextView
 * and runs the editor form, with a TextMenuItem popup opened from its ContexMenuEvent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PowerGui.Controls;
using PowerGui.Text;

using NRichEdit;

namespace NRichEditDemo
{
	/// <summary>
	/// Opens the NRichEdit editor on a small styled document. The toolbar, the Text menu and the
	/// right-click menu act on the selection.
	/// Start: xvfb-run -a mono examples/NRichEditDemo/bin/Debug/net48/NRichEditDemo.exe
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();

			UserTextView editor = new UserTextView();
			editor.Text = "NRichEdit demo";

			const string title = "NRichEdit";
			const string body = "\nBold, italic, underlined and red words.\n"
				+ "Select text, then use the toolbar, the Text menu or the right-click menu.";
			Document doc = new Document(editor.TextView.DefaultStyle, null, title + body);
			// The whole text gets size 12 first; the next two calls then restyle only the first
			// title.Length (9) characters as 20-point bold.
			doc.SetTextStyle(0, doc.Length, StyleFlag.EmSize, 12f);
			doc.SetTextStyle(0, title.Length, StyleFlag.EmSize, 20f);
			doc.SetTextStyle(0, title.Length, StyleFlag.Bold, true);
			Style(doc, "Bold", StyleFlag.Bold, true);
			Style(doc, "italic", StyleFlag.Italic, true);
			Style(doc, "underlined", StyleFlag.Underline, (byte)1);
			Style(doc, "red", StyleFlag.ForeColor, Color.Red);
			doc.SetLineStyle(0, title.Length, LineStyleFlag.ParagraphStyle, TextAlignment.Center);
			editor.TextView.Document = doc;

			TextMenuItem contextMenu = new TextMenuItem();
			editor.TextView.ContexMenuEvent += delegate(object sender, ContextMenuEventArgs e)
			{
				// The menu is given the TextView each time, just before it is shown at the point
				// the event reports.
				contextMenu.TextView = editor.TextView;
				contextMenu.Show(e.Control, e.ControlLocation);
			};

			Application.Run(editor);
		}

		static void Style(Document doc, string word, StyleFlag key, object value)
		{
			// IndexOf finds the first occurrence in the whole text, e.g. "Bold" at 10: the 9 title
			// characters plus the newline.
			int offset = doc.ToString().IndexOf(word);
			doc.SetTextStyle(offset, word.Length, key, value);
		}
	}
}
