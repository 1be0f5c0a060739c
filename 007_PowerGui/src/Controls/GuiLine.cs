/*
 * Draws a dark gray horizontal rule: 100 by 1 pixels by default, with minimum and maximum sizes
 * both fixing the height at one pixel.
 */
using System.Windows.Forms;
using System.Drawing;

namespace PowerGui.Controls
{
	public class GuiLine : Control
	{
		public GuiLine()
		{
			BackColor = Color.DarkGray;
		}
		
		protected override System.Drawing.Size DefaultSize {
			get { return new Size (100, 1); }
		}
		protected override System.Drawing.Size DefaultMinimumSize {
			get { return new Size (0, 1); }
		}
		protected override System.Drawing.Size DefaultMaximumSize {
			get { return new Size (0, 1); }
		}
	}
}
