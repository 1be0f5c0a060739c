using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using NRichEdit;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.NRichEdit
{
	[Collection("WinForms")]
	public class ContextMenuTests
	{
		[Fact]
		public void OffersEditAndFormatItemsThatActOnTheSelection()
		{
			using (UserTextView form = Ui.Open("Hello world"))
			using (TextMenuItem menu = new TextMenuItem())
			{
				TextView view = form.TextView;
				view.Document.SetTextStyle(0, 11, StyleFlag.EmSize, 12f);
				view.Select(0, 5);
				menu.TextView = view;
				menu.Show(view, new Point(10, 10));
				Application.DoEvents();

				BaseItem[] items = menu.SubItems.Cast<BaseItem>().ToArray();
				string[] texts = items.Select(i => i.Text).ToArray();
				Assert.Subset(texts.ToHashSet(), new[] { "Font Size", "Bold", "Italic", "Cut", "Copy", "Paste" }.ToHashSet());
				Assert.True(items.First(i => i.Text == "Copy").Enabled);
				ComboBoxItem size = (ComboBoxItem)items.First(i => i.Text == "Font Size").SubItems[2];
				Assert.Equal(12f, size.SelectedItem);

				ButtonItem bold = (ButtonItem)items.First(i => i.Text == "Bold");
				Ui.Click(bold);
				Assert.True(Ui.StyleAt(view, 4).Bold);
				Assert.True(bold.Checked);
				Ui.Click(items.First(i => i.Text == "Cut"));
				Assert.Equal(" world", view.Document.ToString());
			}
		}
	}
}
