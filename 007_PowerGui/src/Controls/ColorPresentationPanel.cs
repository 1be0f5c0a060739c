/*
 * Paints a colour swatch over the whole client area, with an optional single-line or sunken 3D
 * border, and can start a copy drag carrying the colour. Setting Color or BorderStyle repaints
 * only when the new value differs from the stored one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// Shows a colour as a filled swatch. With AllowDrag, pressing the mouse on it drags the colour
	/// out.
	/// </summary>
	public class ColorPresentationPanel : Control
	{
		System.Drawing.Color color;
		BorderStyle borderStyle;
		bool allowDrag = true;

		public ColorPresentationPanel()
		{
			// ResizeRedraw repaints the whole control on each resize, so the border follows the
			// new edges.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public System.Drawing.Color Color
		{
			get { return color; }
			set
			{
				if (color == value)
					return;
				color = value;
				Invalidate();
			}
		}

		public BorderStyle BorderStyle
		{
			get { return borderStyle; }
			set
			{
				if (borderStyle == value)
					return;
				borderStyle = value;
				Invalidate();
			}
		}

		public bool AllowDrag
		{
			get { return allowDrag; }
			set { allowDrag = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (Brush b = new SolidBrush(color))
				e.Graphics.FillRectangle(b, ClientRectangle);
			switch (borderStyle)
			{
				case BorderStyle.FixedSingle:
					// Width - 1 and Height - 1 keep the pen's right and bottom lines inside the
					// control; a 50 by 20 panel gets its outline from (0,0) to (49,19).
					e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, Width - 1, Height - 1);
					break;
				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
					break;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// An empty Color, the field's default before anything is set, starts no drag.
			if (allowDrag && e.Button == MouseButtons.Left && !color.IsEmpty)
				DoDragDrop(color, DragDropEffects.Copy);
		}
	}
}
