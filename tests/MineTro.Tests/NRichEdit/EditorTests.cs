/*
 * Exercises the rich-text editor form end to end. Ui opens a UserTextView on a fresh Document,
 * feeds characters through the view's window procedure, finds named items on the form's bars and
 * tool strips, and fires them as clicks or combo choices. The test then reads the attribute run at
 * an offset to check that the typing and the bar commands reached the document. The finder helpers
 * search depth first and return the first match, so a name used twice resolves to whichever is met
 * first in control order.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using NRichEdit;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.NRichEdit
{
	/// <summary>Drives the editor as a user would: keys into the view, clicks and choices on the bars.</summary>
	static class Ui
	{
		/// <summary>
		/// The style callback runs on the document before it is attached to the view, so the view
		/// starts from text that is already styled. DoEvents then drains the messages that Show
		/// queued before the test acts.
		/// </summary>
		public static UserTextView Open(string text, Action<Document> style = null)
		{
			UserTextView form = new UserTextView();
			Document doc = new Document(form.TextView.DefaultStyle, null, text);
			if (style != null)
				style(doc);
			form.TextView.Document = doc;
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static void Type(TextView view, string text)
		{
			// WM_CHAR through the view's window procedure, as from the keyboard.
			foreach (char c in text)
			{
				// Sends one message per character, with the character code as wParam and lParam
				// zero. It is handed straight to the window target rather than posted, so each
				// character is handled before the next one is sent.
				Message m = Message.Create(view.Handle, 0x0102, (IntPtr)c, IntPtr.Zero);
				view.WindowTarget.OnMessage(ref m);
			}
		}

		/// <summary>
		/// Takes the attribute run that covers the offset and wraps its attributes in a TextStyle,
		/// so Bold, EmSize and the rest can be read by name.
		/// </summary>
		public static TextStyle StyleAt(TextView view, int offset)
		{
			return new TextStyle(view.Document.TextStyle.GetAttributes(offset).Attributes);
		}

		/// <summary>The item of that name on the form's bars.</summary>
		public static T Item<T>(Control root, string name) where T : BaseItem
		{
			// Tries each child control in turn. A Bar is searched through its items and their
			// sub-items, and any other control is recursed into. The first match is cast to T,
			// which throws if it is of another item type; null means no bar under root holds the
			// name.
			foreach (Control c in root.Controls)
			{
				Bar bar = c as Bar;
				BaseItem found = bar != null ? Find(bar.Items.Cast<BaseItem>(), name) : Item<T>(c, name);
				if (found != null)
					return (T)found;
			}
			return null;
		}

		public static BaseItem Find(System.Collections.Generic.IEnumerable<BaseItem> items, string name)
		{
			foreach (BaseItem item in items)
			{
				// Depth first: an item is matched before its sub-items are searched.
				BaseItem found = item.Name == name ? item : Find(item.SubItems, name);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>Clicks the button or menu entry that shows the named item.</summary>
		public static void Click(Control root, string name)
		{
			// FindView returns null for an unknown name, and the click below then throws a
			// NullReferenceException.
			ToolStripItem view = FindView(root, name);
			// On a split button, PerformButtonClick raises ButtonClick, the action of its main
			// part; PerformClick serves every other item.
			if (view is ToolStripSplitButton)
				((ToolStripSplitButton)view).PerformButtonClick();
			else
				view.PerformClick();
		}

		static ToolStripItem FindView(Control root, string name)
		{
			foreach (Control c in root.Controls)
			{
				ToolStripItem found = c is ToolStrip ? FindView(((ToolStrip)c).Items, name) : FindView(c, name);
				if (found != null)
					return found;
			}
			return null;
		}

		static ToolStripItem FindView(ToolStripItemCollection items, string name)
		{
			foreach (ToolStripItem item in items)
			{
				ToolStripDropDownItem drop = item as ToolStripDropDownItem;
				// Only drop-down items that have children are searched further; any other item
				// that does not match ends that branch of the search.
				ToolStripItem found = item.Name == name ? item
					: drop != null && drop.HasDropDownItems ? FindView(drop.DropDownItems, name) : null;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>Picks an entry of a combo item as a user would.</summary>
		public static void Choose(ComboBoxItem combo, object entry)
		{
			combo.ComboBoxEx.SelectedItem = entry;
			// Setting SelectedItem in code does not raise SelectionChangeCommitted, which WinForms
			// raises only for user choices. So the protected OnSelectionChangeCommitted is invoked
			// by reflection to run the handlers that a user's pick would run.
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(combo.ComboBoxEx, new object[] { EventArgs.Empty });
		}
	}

	/// <summary>
	/// Tests in the WinForms collection run one after another, never in parallel with each other.
	/// </summary>
	[Collection("WinForms")]
	public class EditorTests
	{
		[Fact]
		public void TypesAndFormatsTheSelectionFromTheBars()
		{
			using (UserTextView form = Ui.Open("Hello world"))
			{
				TextView view = form.TextView;
				// Offset 11 with length 0 puts the caret after the last character, so the typed
				// "!" is appended.
				view.Select(11, 0);
				Ui.Type(view, "!");
				Assert.Equal("Hello world!", view.Document.ToString());

				// Selects offsets 0 to 4, which is "Hello". Offset 4 lies inside the selection and
				// offset 5, the space, lies just past it.
				view.Select(0, 5);
				foreach (string item in new[] { "bBold", "bItalic", "bUnderline", "bTextColor", "bCenterAlign" })
					Ui.Click(form, item);
				Ui.Choose(Ui.Item<ComboBoxItem>(form, "comboFontSize"), 20f);
				Ui.Choose(Ui.Item<ComboBoxItem>(form, "comboFont"), "DejaVu Serif");
				TextStyle style = Ui.StyleAt(view, 4);
				Assert.True(style.Bold && style.Italic);
				Assert.Equal(1, style.Underline);
				Assert.Equal(Color.Red, style.ForeColor);
				Assert.Equal(20f, style.EmSize);
				Assert.Equal("DejaVu Serif", style.FontFamily);
				Assert.Equal(TextAlignment.Center, view.TextAlignment);
				Assert.False(Ui.StyleAt(view, 5).Bold);
			}
		}
	}
}
