/*
 * Paints a row header cell as background only, with no value text. When visual styles are on it
 * uses a flat, hover-sensitive style; otherwise it uses classic system colours and a 3D border.
 * Mouse enter, leave, down and up each repaint the cell so the look follows hover and press state.
 * Enter and leave skip the base handlers and only invalidate.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PowerGui.Cells
{
	public class RowHeaderCell : Cell
	{
        public override void OnMouseLeave(CellMouseEventArgs e)
        {
            InvalidateCell(e);
        }

        public override void OnMouseEnter(CellMouseEventArgs e)
        {
            InvalidateCell(e);
        }

        public override void OnMouseDown(CellMouseEventArgs e)
        {
            base.OnMouseDown(e);
            InvalidateCell(e);
        }

        public override void OnMouseUp(CellMouseEventArgs e)
        {
            base.OnMouseUp(e);
            InvalidateCell(e);
        }
       
        public override void RenderBackground(CellPaintEventArgs e)
        {
            Rectangle boundsRect = e.CellInfo.ClientCellRect;
            // With visual styles on, the fill and the right-edge gradient depend on hover and
            // capture. The gradient brushes come from the draw cache in the paint arguments.
            if (Application.RenderWithVisualStyles)
            {
                Brush fillBrush = null;
                Brush rightShadowBrush = null;
                Pen bottomLine = SystemPens.Control;
                bool focusOrFireFox = false;
                if (e.CellInfo.IsCapture && e.CellInfo.IsMouseHover)
                {
                    focusOrFireFox = true;
                    fillBrush = Brushes.WhiteSmoke;
                    // Pressed while hovered uses the same colours as the idle state, but sets the
                    // flag that adds the inset frame further down.
                    rightShadowBrush = e.DrawCache.GetBrush(new Point(boundsRect.Right - 5, 0), new Point(boundsRect.Right, 0), Color.WhiteSmoke, SystemColors.ControlDark);
                }
                else if (e.CellInfo.IsMouseHover)
                {
                    fillBrush = Brushes.Snow;
                    // Hover alone tints the shadow gradient orange.
                    rightShadowBrush = e.DrawCache.GetBrush(new Point(boundsRect.Right - 5, 0), new Point(boundsRect.Right, 0), Color.Orange, SystemColors.ControlDark);
                }
                else
                {
                    fillBrush = Brushes.WhiteSmoke;
                    rightShadowBrush = e.DrawCache.GetBrush(new Point(boundsRect.Right - 5, 0), new Point(boundsRect.Right, 0), Color.WhiteSmoke, SystemColors.ControlDark);
                }
                e.Graphics.FillRectangle(fillBrush, boundsRect);
                // The bottom separator stops 5 pixels short of each side of the cell.
                e.Graphics.DrawLine(bottomLine, boundsRect.X+5, boundsRect.Bottom - 1, boundsRect.Right-5, boundsRect.Bottom - 1);
                // The gradient brush spans the 5 pixels ending at the right edge and fills the
                // last 4 pixel columns. For example, a cell whose right edge is 100 gets the
                // columns x 96..99.
                e.Graphics.FillRectangle(rightShadowBrush, boundsRect.Right - 4, boundsRect.Y, 4, boundsRect.Height);
                if (focusOrFireFox)
                {
                    // Shrinks the rectangle so the frame stays inside the cell. A 40 by 20 cell at
                    // (0, 0) gives a frame at (1, 1) sized 37 by 17.
                    boundsRect.X += 1;
                    boundsRect.Width -= 3;
                    boundsRect.Y += 1;
                    boundsRect.Height -= 3;
                    e.Graphics.DrawRectangle(Pens.SteelBlue, boundsRect);
                    // Alpha 32 lays a faint steel-blue wash over the framed area.
                    e.Graphics.FillRectangle(e.DrawCache.GetBrush(Color.FromArgb(32, Color.LightSteelBlue)), boundsRect);
                }
            }
            else
            {
                e.Graphics.FillRectangle(SystemBrushes.Control, boundsRect);
                // This border follows whether the host control holds mouse capture, not this
                // cell's own capture flag.
                if(e.CellInfo.HostControl.Capture)
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, boundsRect);
                else
                    ControlPaint.DrawBorder3D(e.Graphics, boundsRect, Border3DStyle.RaisedInner);
            }
        }

        public override void Render(CellPaintEventArgs e)
		{
            RenderBackground(e);
		}		
	}
}
