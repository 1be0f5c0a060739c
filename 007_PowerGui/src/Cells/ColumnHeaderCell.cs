/*
 * Draws a grid column header that reacts to the mouse. Entering, leaving, pressing and releasing
 * each only invalidate the cell. On the next paint, RenderBackground reads the hover and capture
 * flags from CellInfo to pick a look, and Render draws the value's text on top of that. Measure
 * sizes the cell from the same formatted text and the host control's font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Utils;

namespace PowerGui.Cells {
    public class ColumnHeaderCell : Cell {
        /// <summary>
        /// The look for each mouse state is not set here; it comes from the CellInfo flags that
        /// RenderBackground reads on the repaint this triggers.
        /// </summary>
        public override void OnMouseLeave(CellMouseEventArgs e){
            this.InvalidateCell(e);
        }
        public override void OnMouseEnter(CellMouseEventArgs e){
            this.InvalidateCell(e);
        }
        public override void OnMouseDown(CellMouseEventArgs e){
            InvalidateCell(e);
        }
        
        public override void OnMouseUp(CellMouseEventArgs e){
            InvalidateCell(e);
        }


        /// <summary>
        /// With visual styles this paints a flat fill, a separator at the right edge and a shaded
        /// strip along the bottom. Without them it uses the classic control colour with either a
        /// raised 3D border or a flat pressed one.
        /// </summary>
        public override void RenderBackground(CellPaintEventArgs e){
            Rectangle rect = e.CellInfo.ClientCellRect;

            if (Application.RenderWithVisualStyles) {
                Brush fillBrush = null;
                Brush shadeBrush = null;
                Pen borderPen = System.Drawing.SystemPens.Control;
                Boolean selected = false;

                // Capture plus hover means the button is held down over this header. If the
                // pointer is dragged off while captured, hover is false and the plain look is
                // used.
                if(e.CellInfo.IsCapture && e.CellInfo.IsMouseHover) {
                    // mouse down over column
                    selected = true;
                    fillBrush = System.Drawing.Brushes.WhiteSmoke;
                    // Each gradient runs vertically over the bottom 5 pixels of the cell, and only
                    // the lowest 4 of those pixels are filled with it.
                    shadeBrush = e.DrawCache.GetBrush(
                        new Point(0, rect.Bottom - 5),
                        new Point(0, rect.Bottom),
                        Color.WhiteSmoke,
                        SystemColors.ControlDark);
                } else if (e.CellInfo.IsMouseHover) {
                    // mouse over
                    fillBrush = System.Drawing.Brushes.Snow;
                    shadeBrush = e.DrawCache.GetBrush(
                        new Point(0, rect.Bottom - 5),
                        new Point(0, rect.Bottom),
                        Color.Orange,
                        SystemColors.ControlDark);
                }else { 
                    // no mouse event
                    fillBrush = System.Drawing.Brushes.WhiteSmoke;
                    shadeBrush = e.DrawCache.GetBrush(
                        new Point(0, rect.Bottom - 5),
                        new Point(0, rect.Bottom),
                        Color.WhiteSmoke,
                        SystemColors.ControlDark);
                }

                e.Graphics.FillRectangle(fillBrush, rect);
                // The separator sits in the rightmost pixel column and is inset 5 pixels from the
                // top and the bottom.
                e.Graphics.DrawLine(
                    borderPen,
                    rect.Right - 1, rect.Y + 5,
                    rect.Right - 1, rect.Bottom - 5);
                e.Graphics.FillRectangle(shadeBrush, rect.X, rect.Bottom - 4, rect.Width, 4);

                if (selected) {
                    // For a 100x20 cell at 0,0 this gives a rectangle at 1,1 of size 97x17.
                    // DrawRectangle paints one pixel past width and height, so the outline covers
                    // x 1..98 and y 1..18, leaving one clear pixel inside each edge.
                    rect.X += 1;
                    rect.Width -= 3;
                    rect.Y += 1;
                    rect.Height -= 3;
                    e.Graphics.DrawRectangle(Pens.SteelBlue, rect);
                    e.Graphics.FillRectangle(
                        e.DrawCache.GetBrush(Color.FromArgb(32, Color.LightSteelBlue)),
                        rect);
                }
            } else {
                e.Graphics.FillRectangle(SystemBrushes.Control, rect);

                // This branch tests the host's Capture and the rounded mouse point against the
                // cell, not the CellInfo flags used above.
                if (e.CellInfo.HostControl.Capture && rect.Contains(Point.Round(e.ClientMousePoint)))
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, rect);
                else
                    ControlPaint.DrawBorder3D(e.Graphics, rect, Border3DStyle.RaisedInner);
            }
        }

        public override void Render(CellPaintEventArgs e){
            RenderBackground(e);

            Rectangle rect = e.CellInfo.ClientCellRect;
            // The cell shrinks by 2 pixels per side, so 100x20 becomes 96x16, and the clip keeps
            // long text inside that box.
            rect.Inflate(-2, -2);
            e.Graphics.IntersectClip(rect);

            // Determine text to use and draw it
            // with the control's font.
            string str = string.Format(null, "{0}", e.Value);
            e.Graphics.DrawString(str, e.CellInfo.HostControl.Font, System.Drawing.Brushes.Black, rect.Location);
        }

        /// <summary>
        /// The text size is rounded up, then 10 is added to the width and 7 to the height. For
        /// example, 40.3x13.2 becomes 41x14 and then 51x21.
        /// </summary>
        public override Size Measure(ICellInfo info, CellMeasuringMode mode){
            object v = info.Value;
            string str = string.Format(null, "{0}", v);
            SizeF sf;
            using (ScreenGraphics g = new ScreenGraphics())
                sf = g.Graphics.MeasureString(str, info.HostControl.Font);
            Size size = Size.Ceiling(sf);
            size.Height += 7;
            size.Width += 10;
            return size;
        }
    }
}
