/*
 * Paints the grid's corner header as a solid fill in the host control's back colour, grown one
 * pixel right and down so the fill also covers the cell's right and bottom edges.
 */
using PowerGui.Text;
using System.Drawing;

namespace PowerGui.Cells {
    public class CornerHeaderCell : Cell
    {
        public override void Render(CellPaintEventArgs e)
        {
            Rectangle rect = e.CellInfo.ClientCellRect;
            rect.Width += 1;
            rect.Height += 1;
            e.Graphics.FillRectangle(e.DrawCache.GetBrush(e.CellInfo.HostControl.BackColor), rect);
        }
    }
}
