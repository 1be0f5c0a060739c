/*
 * Draws a combo box's text field. When IsAdvanced is set, both overloads hand the work to the
 * framework's ComboBoxRenderer. Otherwise the box is drawn by the three-argument DrawTextBox
 * overload, and the text is drawn over it with TextRenderer.
 */
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace PowerGui.Controls {
	public sealed partial class ComboBoxRenderer2 {
		/// <summary>
		/// The text is laid out inside the sunken border.
		/// </summary>
		public static void DrawTextBox(Graphics g, Rectangle bounds, string comboBoxText, Font font, TextFormatFlags flags, ComboBoxState state) {
			if (IsAdvanced) {
				ComboBoxRenderer.DrawTextBox(g, bounds, comboBoxText, font, flags, state);
			} else {
				Rectangle textBounds = bounds;
				// Inflate(-2, -2) shrinks each side by 2, so bounds of 0,0,100,20 give text bounds
				// of 2,2,96,16.
				textBounds.Inflate(-2, -2);
				DrawTextBox(g, bounds, comboBoxText, font, textBounds, flags, state);
			}
		}

		public static void DrawTextBox(Graphics g, Rectangle bounds, string comboBoxText, Font font,
		                               Rectangle textBounds, TextFormatFlags flags, ComboBoxState state) {
			if (IsAdvanced) {
				ComboBoxRenderer.DrawTextBox(g, bounds, comboBoxText, font, textBounds, flags, state);
			} else {
				DrawTextBox(g, bounds, state);
				// Only the Disabled state draws in GrayText; every other state uses WindowText.
				Color textColor = state == ComboBoxState.Disabled ? SystemColors.GrayText : SystemColors.WindowText;
				TextRenderer.DrawText(g, comboBoxText, font, textBounds, textColor, flags);
			}
		}
	}
}
