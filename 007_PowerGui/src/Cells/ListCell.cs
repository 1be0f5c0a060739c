/*
 * Presents a string cell with a small drop-down arrow at its right edge. Clicking the arrow starts
 * editing with a ListBox of fixed items, and the selected item is the value passed in and out
 * through EditingControlValue. Enter or a mouse click in the list commits the edit through
 * StopEditing, and Escape cancels it through CancelEditing. Every mouse event repaints the cell so
 * the arrow colour follows the hover and capture state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using PowerGui.Controls;

namespace PowerGui.Cells
{
    /// <summary>
    /// Cell to show a list box with fixed values
    /// </summary>
    public class ListCell : StringCell
    {
        /// <summary>
        /// One ListBox is created for each cell instance and reused for every edit. Its items are
        /// the ones given to the constructor.
        /// </summary>
        private ListBox editor;
        private bool isEditable = true;
        
        public ListCell()
        {
            editor = new ListBox();
            // The key and click handlers are hooked once here, so the list ends the edit on Enter,
            // Escape or any click.
            editor.KeyDown += new KeyEventHandler(editor_KeyDown);
            editor.MouseClick += new MouseEventHandler(editor_MouseClick);
            EditorType = PowerGui.Controls.EditorType.Bulk;
        }

        public ListCell(params object[] objects)
            :this()
        {
            editor.Items.AddRange(objects);
        }

        private void editor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    e.Handled = true;
                    StopEditing();
                    break;
                case Keys.Escape:
                    e.Handled = true;
                    CancelEditing();
                    break;
            }
        }

        /// <summary>
        /// Any click inside the list commits whatever is selected at that moment, so a single click
        /// both picks an item and confirms it.
        /// </summary>
        private void editor_MouseClick(object sender, MouseEventArgs e)
        {
            StopEditing();
        }

        public virtual Object ListObject
        {
            get
            {
                return editor.SelectedItem;
            }
            set
            {
                editor.SelectedItem = value;
            }
        }

        public virtual bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }

        public override Control EditingControl
        {
            get 
            {
                // When editing is switched off, no control is handed out. The list box itself
                // stays reachable through ListEditor.
                if (!IsEditable) return null;
                return ListEditor; 
            }
        }

        public ListBox ListEditor
        {
            get { return editor; }
        }

        public override EditorType EditorType
        {
            get
            {
                return EditorType.Floating;
            }
        }

        public override object EditingControlValue
        {
            get
            {
                // The edit value is the list's selected item itself, not its text or its index.
                return ListObject;
            }
            set
            {
                ListObject = value;
            }
        }

        public override void OnMouseClick(CellMouseEventArgs e)
        {
            // Only a click inside the 16-pixel arrow strip opens the list. Clicks elsewhere in the
            // cell get the string cell's normal handling.
            if (GetButtonRectangle(e.CellInfo).Contains(Point.Round(e.ClientMousePoint)))
            {
                StartEditing(e);
            }
            else
            {
                base.OnMouseClick(e);
            }
        }

        public override void OnMouseLeave(CellMouseEventArgs e)
        {
            base.OnMouseLeave(e);
            InvalidateCell(e);
        }

        public override void OnMouseEnter(CellMouseEventArgs e)
        {
            base.OnMouseEnter(e);
            InvalidateCell(e);
        }

        public override void OnMouseMove(CellMouseEventArgs e)
        {
            base.OnMouseMove(e);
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

        public override void Render(CellPaintEventArgs e)
        {
            base.Render (e);
            // The glyph path is rebuilt on each paint and disposed by the using block. A disabled
            // cell draws it grey, hover (captured or not) draws it dark orange, and any other
            // state draws it black.
            using (GraphicsPath glyph = GetButtonGlyph(e.CellInfo))
            {
                if (!e.CellInfo.IsEnabled)
                {
                    e.Graphics.FillPath(Brushes.DarkGray, glyph);
                }
                else if (e.CellInfo.IsCapture && e.CellInfo.IsMouseHover)
                {
                    e.Graphics.FillPath(Brushes.DarkOrange, glyph);
                }
                else if (e.CellInfo.IsMouseHover)
                {
                    e.Graphics.FillPath(Brushes.DarkOrange, glyph);
                }
                else
                {
                    e.Graphics.FillPath(Brushes.Black, glyph);
                }
            }
        }

        public virtual Rectangle GetButtonRectangle(ICellInfo info)
        {
            Rectangle bounds = info.ClientCellRect;
            // Example: a cell spanning x 50..150 gives a button strip from x 134 to 150 at full
            // cell height.
            Point location = new Point(bounds.Right - 16, bounds.Y);
            return new Rectangle(location, new Size(16, bounds.Height));
        }

        public virtual GraphicsPath GetButtonGlyph(ICellInfo info)
        {
            Rectangle buttonRect = GetButtonRectangle(info);
            GraphicsPath p = new GraphicsPath();
            // The arrow is a downward triangle near the top of the strip. For a strip at (134, 0)
            // the points are (138, 4), (146, 4) and (142, 10).
            p.AddPolygon(new Point[] {
                    new Point(buttonRect.X + 4, buttonRect.Y + 4),
                    new Point(buttonRect.X + 12, buttonRect.Y + 4),
                    new Point(buttonRect.X + 8, buttonRect.Y + 10)});
            return p;
        }
    }
}
