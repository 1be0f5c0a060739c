/*
 * Opens a text view on a document styled in two runs and checks that the toolbar's bold button and
 * its size and font combos follow the selection, and that committing size text that is no whole
 * number leaves the view's size unchanged.
 */
using DevComponents.DotNetBar;
using NRichEdit;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.NRichEdit
{
	[Collection("WinForms")]
	public class EditManagerTests
	{
		[Fact]
		public void BarItemsFollowTheSelection()
		{
			using (UserTextView form = Ui.Open("Plain Bold", delegate(Document doc)
				{
					// The whole text gets size 10, then offsets 6 to 9 (the second word) get bold,
					// size 20 and another font, making one styled run.
					doc.SetTextStyle(0, 10, StyleFlag.EmSize, 10f);
					doc.SetTextStyle(6, 4, StyleFlag.Bold, true);
					doc.SetTextStyle(6, 4, StyleFlag.EmSize, 20f);
					doc.SetTextStyle(6, 4, StyleFlag.FontFamily, "DejaVu Serif");
				}))
			{
				TextView view = form.TextView;
				ButtonItem bold = Ui.Item<ButtonItem>(form, "bBold");
				ComboBoxItem size = Ui.Item<ComboBoxItem>(form, "comboFontSize");
				ComboBoxItem font = Ui.Item<ComboBoxItem>(form, "comboFont");
				// Right after loading, the combos show the caret's size and font.
				Assert.Equal(10f, size.SelectedItem);
				Assert.Equal(view.FontFamily, font.SelectedItem);

				// A selection inside the styled run.
				view.Select(7, 2);
				Assert.True(bold.Checked);
				Assert.Equal(20f, size.SelectedItem);
				Assert.Equal("DejaVu Serif", font.SelectedItem);

				view.Select(1, 2);
				Assert.False(bold.Checked);
				Assert.Equal(10f, size.SelectedItem);
				Assert.Equal(view.FontFamily, font.SelectedItem);

				// Size text that is no whole number leaves the size as it is.
				size.ControlText = "10.5";
				// OnSelectionChangeCommitted is protected on ComboBox, so reflection raises the
				// commit as a user's choice would.
				typeof(System.Windows.Forms.ComboBox).GetMethod("OnSelectionChangeCommitted", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.Invoke(size.ComboBoxEx, new object[] { System.EventArgs.Empty });
				Assert.Equal(10f, view.EmSize);
			}
		}
	}
}
