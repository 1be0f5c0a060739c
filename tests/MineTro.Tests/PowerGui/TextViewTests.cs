/*
 * Drives a TextView in a shown form through painting, typing, selection, command keys, clipboard,
 * undo and the document-stream exchange, checking text and per-offset styles after each step. Type
 * sends characters as window messages and Press hands command keys to the view's shortcut handler,
 * so input takes the paths real keys take. All steps share one document, so each assertion depends
 * on the edits before it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using PowerGui.Text;
using PowerGui.Utils;
using Xunit;

namespace MineTro.Tests.PowerGui
{
	public class TextViewTests
	{
		static void Type(TextView view, string text)
		{
			// Characters come as WM_CHAR through the view's window procedure, as from the keyboard.
			foreach (char c in text)
			{
				// WParam carries the character code; LParam is left zero.
				Message m = Message.Create(view.Handle, 0x0102, (IntPtr)c, IntPtr.Zero);
				view.WindowTarget.OnMessage(ref m);
			}
		}

		static void Press(TextView view, Keys keys)
		{
			// What ProcessCmdKey does with a command key.
			view.Shortcut.HandleKey(keys, view);
		}

		/// <summary>
		/// Builds a TextStyle from the view document's attributes at one offset.
		/// </summary>
		static TextStyle StyleAt(TextView view, int offset)
		{
			return new TextStyle(view.Document.TextStyle.GetAttributes(offset).Attributes);
		}

		[Fact]
		public void ShowsSelectsTypesFormatsCutsPastesAndUndoes()
		{
			using (Form form = new Form())
			{
				TextView view = new TextView();
				view.Dock = DockStyle.Fill;
				form.Controls.Add(view);
				form.Show();
				view.Document = new Document("Hello world");
				// DoEvents lets the form handle pending layout and paint messages before the view
				// is drawn.
				Application.DoEvents();

				using (Bitmap bitmap = new Bitmap(view.Width, view.Height))
				{
					view.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
					int dark = 0;
					// Counts dark pixels in the top-left 100 by 20 area, where the first line is
					// drawn; more than 20 means text was painted.
					for (int x = 0; x < 100; x++)
						for (int y = 0; y < 20; y++)
							if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
								dark++;
					Assert.True(dark > 20, "dark " + dark);
				}

				ChangedEventArgs<Range> moved = null;
				view.SelectionOffsetChanged += delegate(object sender, ChangedEventArgs<Range> e) { moved = e; };
				// Caret at offset 11, the end of "Hello world", with an empty selection.
				view.Select(11, 0);
				Assert.Equal(11, moved.NewValue.Minimum);
				Type(view, "!!");
				Assert.Equal("Hello world!!", view.Document.ToString());

				view.Select(0, 5);
				Assert.Equal(5, view.SelectionLength);
				// Ctrl+B bolds only the selected offsets 0 to 4.
				Press(view, Keys.Control | Keys.B);
				Assert.True(StyleAt(view, 4).Bold);
				Assert.False(StyleAt(view, 5).Bold);
				Press(view, Keys.Control | Keys.C);
				view.Select(view.Document.Length, 0);
				// Pasting at the end (offset 13) appends "Hello" at 13 to 17 with its bold, so
				// offset 17, its last letter, is bold.
				Press(view, Keys.Control | Keys.V);
				Assert.Equal("Hello world!!Hello", view.Document.ToString());
				Assert.True(StyleAt(view, 17).Bold);

				view.Select(6, 5);
				Press(view, Keys.Control | Keys.I);
				Assert.True(StyleAt(view, 6).Italic);
				// Cut removes "world", offsets 6 to 10.
				Press(view, Keys.Control | Keys.X);
				Assert.Equal("Hello !!Hello", view.Document.ToString());
				// Each Ctrl+Z undoes one step, newest first: the cut, then the italic, then the
				// paste.
				Press(view, Keys.Control | Keys.Z);
				Assert.Equal("Hello world!!Hello", view.Document.ToString());
				Press(view, Keys.Control | Keys.Z);
				Assert.False(StyleAt(view, 6).Italic);
				Press(view, Keys.Control | Keys.Z);
				Assert.Equal("Hello world!!", view.Document.ToString());

				// A document stream from outside brings its document; one of any other object is refused.
				DataObject data = new DataObject(DocExchange.DocumentStream, DocExchange.GetDocumentStream(view.Document));
				Assert.Equal("Hello world!!", DocExchange.GetDocument(null, null, data).ToString());
				MemoryStream other = new MemoryStream();
				// A binary-serialized object that is not a document makes GetDocument throw
				// SerializationException.
				new BinaryFormatter().Serialize(other, new ArrayList { "x" });
				data = new DataObject(DocExchange.DocumentStream, other.ToArray());
				Assert.Throws<SerializationException>(() => DocExchange.GetDocument(null, null, data));

				// HideSelection hides the selection only while the view has no focus.
				view.HideSelection = true;
				view.Select(0, 5);
				view.Focus();
				Application.DoEvents();
				Assert.True(view.ContainsFocus);
				Assert.True(HighlightPixels(view) > 0);
			}
		}

		/// <summary>
		/// Counts pixels in the top-left 100 by 20 area that exactly match HighlightColor, that is,
		/// the painted selection.
		/// </summary>
		static int HighlightPixels(TextView view)
		{
			int count = 0;
			using (Bitmap bitmap = new Bitmap(view.Width, view.Height))
			{
				view.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
				for (int x = 0; x < 100; x++)
					for (int y = 0; y < 20; y++)
						if (bitmap.GetPixel(x, y).ToArgb() == view.HighlightColor.ToArgb())
							count++;
			}
			return count;
		}
	}
}
