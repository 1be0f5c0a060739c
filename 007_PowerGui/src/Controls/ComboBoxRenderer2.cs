/*
 * Paints combo box parts with visual styles when ComboBoxRenderer supports them, and otherwise
 * draws a classic look with ControlPaint and GDI+ fills. Each method checks IsAdvanced on every
 * call, so the choice follows the current visual style state. The text overloads pass
 * TextBoxControl as the default format flags.
 */
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace PowerGui.Controls {
	public sealed partial class ComboBoxRenderer2 {
		public static void DrawDropDownButton(Graphics g, Rectangle bounds, ComboBoxState state) {
			if (IsAdvanced) {
				ComboBoxRenderer.DrawDropDownButton(g, bounds, state);
			}
			else {
				ButtonState buttonState;
				// Hot and Normal both fall to the default, so the classic button shows no hover
				// state.
				switch (state) {
					case ComboBoxState.Disabled:
						buttonState = ButtonState.Inactive;
						break;
					case ComboBoxState.Pressed:
						buttonState = ButtonState.Pushed;
						break;
					default:
						buttonState = ButtonState.Normal;
						break;
				}
				
				ControlPaint.DrawComboButton(g, bounds, buttonState);
			}
		}
		
		public static bool IsAdvanced
		{
			get { return ComboBoxRenderer.IsSupported; }
		}
		
		public static void DrawTextBox(Graphics g, Rectangle bounds, ComboBoxState state) {
			
			if (IsAdvanced) {
				ComboBoxRenderer.DrawTextBox(g, bounds, state);
			} else {
				
				switch (state) {
						
					case ComboBoxState.Disabled:
						g.FillRectangle(SystemBrushes.Window, bounds);
						// Alpha 64 of 255 lays a roughly quarter-strength black over the window
						// colour to grey out the disabled box.
						using (Brush brush = new SolidBrush(Color.FromArgb(64, Color.Black))) {
							g.FillRectangle(brush, bounds);
						}
						break;
					
					case ComboBoxState.Normal:
					case ComboBoxState.Pressed:
					default:
						g.FillRectangle(SystemBrushes.Window, bounds);
						break;
				}
				
				// The border is drawn last in every state so the fills cannot cover it.
				ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.Sunken);
			}
		}
		
		public static void DrawTextBox(Graphics g, Rectangle bounds, string comboBoxText, Font font, ComboBoxState state) {
			DrawTextBox(g, bounds, comboBoxText, font, TextFormatFlags.TextBoxControl, state);
		}
		
		public static void DrawTextBox(Graphics g, Rectangle bounds, string comboBoxText, Font font,
		                               Rectangle textBounds, ComboBoxState state) {
			DrawTextBox(g, bounds, comboBoxText, font, textBounds, TextFormatFlags.TextBoxControl, state);
		}
	}
}
