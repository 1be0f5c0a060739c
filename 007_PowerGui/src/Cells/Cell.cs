/*
 * Base cell renderer and editor. It fills the selection background, draws the focus rectangle and
 * the value text, and measures that text on a screen graphics surface. For editing, StartEditing
 * ends any edit in progress on the cell's editor manager, records the cell info, loads the value
 * into the editing control and asks the manager to show it. EditingStopped writes the control
 * value back to the cell. Double-click always starts editing, while a click or dialog key starts
 * it under DirectEdit or on Enter.
 */
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Utils;
using PowerGui.Controls;
using System;

namespace PowerGui.Cells {

    /// <summary>
    /// Base class for the cell renderers.
    /// </summary>
    /// <preliminary/>
    public class Cell : IEditor {
        
        /// <summary>
        /// Repaints only this cell's rectangle in host-control coordinates rather than the whole
        /// control.
        /// </summary>
        public void InvalidateCell(CellEventArgs e) {
            if (e == null) {
                throw new ArgumentException("e");
            }
            e.CellInfo.HostControl.Invalidate(e.CellInfo.ControlCellRect);
        }
        
        /// <summary>
        /// Paints the background of a cell.
        /// </summary>
        /// <param name="e"></param>
        public virtual void RenderBackground(CellPaintEventArgs e) {
            if (e.CellInfo.IsSelected) {
                // A focused host gets a strong tint (216/255) and an unfocused one a faint tint
                // (64/255), so the selection fades when focus moves away.
                int alpha = e.CellInfo.HostControl.Focused ? 216 : 64;
                // The brush comes from the draw cache and is not disposed here.
                Brush brush = e.DrawCache.GetBrush(Color.FromArgb(alpha, e.CellInfo.SelectedBackground));
                e.Graphics.FillRectangle(brush, e.CellInfo.ClientCellRect);
            }
            if (e.CellInfo.IsFocused) {
                // Drawn after the fill so the dotted outline stays visible on top of the selection
                // colour.
                ControlPaint.DrawFocusRectangle(e.Graphics, e.CellInfo.ClientCellRect);
            }
        }

        /// <summary>
        /// Paints a cell.
        /// </summary>
        /// <param name="e"></param>
        public virtual void Render(CellPaintEventArgs e) {
            // Background first, so the text is painted over it.
            RenderBackground(e);
            object value = e.Value;
            string text = (value == null) ? "" : value.ToString();
            // Drawn at the cell's top-left point in black with the host font, with no wrapping to
            // the cell width.
            e.Graphics.DrawString(text, e.CellInfo.HostControl.Font, Brushes.Black, e.CellInfo.ClientCellRect.Location);
        }

        /// <summary>
        /// Measures a cell.
        /// </summary>
        /// <returns></returns>
        public virtual Size Measure(ICellInfo info, CellMeasuringMode mode) {
            object value = info.Value;
            // A null value formats as an empty string, so it measures as empty text.
            string text = string.Format(null, "{0}", value);
            SizeF size;
            switch (mode) {
                // Limiting the layout to the cell width wraps long text, so the height grows with
                // the number of wrapped lines.
                case CellMeasuringMode.FixedWith:
                    using (ScreenGraphics sGraphics = new ScreenGraphics()) {
                        size = sGraphics.Graphics.MeasureString(text, info.HostControl.Font, info.ControlCellRect.Width);
                    }
                    break;
                case CellMeasuringMode.Preferred:
                case CellMeasuringMode.FixedHeight:
                default:
                    using (ScreenGraphics sGraphics = new ScreenGraphics()) {
                        size = sGraphics.Graphics.MeasureString(text, info.HostControl.Font);
                    }
                    break;
            }
            // Rounds up, for example 40.2 x 13.6 becomes 41 x 14, so the measured text is not
            // clipped.
            return Size.Ceiling(size);
        }

        /// <summary>
        /// Gets or sets the status of the direct edit mode
        /// </summary>
        bool directEdit;

        /// <summary>
        /// Gets or sets a value indicating if the direct edit mode is enabled.
        /// </summary>
        public bool DirectEdit {
            get { return directEdit; }
            set { directEdit = value; }
        }

        #region IEditor Members

        /// <summary>
        /// Acts only while this cell is the manager's current editor, and only then clears the
        /// recorded cell.
        /// </summary>
        public void StopEditing() {
            if (EditingCellInfo != null && EditingCellInfo.EditorManager != null && EditingCellInfo.EditorManager.Editor == this) {
                EditingCellInfo.EditorManager.StopEditing();
                EditingCellInfo = null;
            }
        }

        public void CancelEditing() {
            if (EditingCellInfo != null && EditingCellInfo.EditorManager != null && EditingCellInfo.EditorManager.Editor == this) {
                EditingCellInfo.EditorManager.CancelEditing();
            }
            // Cleared even when another editor is active, so this cell forgets its edit either
            // way.
            EditingCellInfo = null;
        }

        public virtual bool StartEditing(CellEventArgs e) {
            if (e == null) {
                throw new ArgumentNullException("e");
            }
            e.CellInfo.EditorManager.StopEditing();
            EditingCellInfo = e.CellInfo;
            // EditingCellInfo must be set first because EditingValue reads the value from it.
            EditingControlValue = EditingValue;
            return e.CellInfo.EditorManager.StartEditing(this, EditorType, e.CellInfo.ControlCellRect);
        }

        public virtual void EditingStarted() {
            
        }

        public virtual void EditingStopped() {
            // Copies the control's value back through EditingValue, so EditingCellInfo must still
            // be set when this runs.
            EditingValue = EditingControlValue;
        }

        public virtual object EditingControlValue {
            get { return null; }
            set { /* Do nothing. */ }
        }

        public virtual object EditingValue {
            // Without a cell being edited the getter yields null and the setter does nothing.
            get { if (EditingCellInfo != null) return EditingCellInfo.Value; return null; }
            set { if (EditingCellInfo != null) EditingCellInfo.Value = value; }
        }

        public virtual Control EditingControl {
            get { return null; }
        }

        public virtual EditorType EditorType { get { return eType; } protected set { eType = value; } }

        EditorType eType;
        ICellInfo editCellInfo;

        public virtual ICellInfo EditingCellInfo { get { return editCellInfo; } private set { editCellInfo = value; } }

        #endregion

        #region ICellBehavior Members

        public virtual void OnMouseDown(CellMouseEventArgs e) {

        }

        public virtual void OnMouseUp(CellMouseEventArgs e) {

        }

        public virtual void OnMouseMove(CellMouseEventArgs e) {

        }

        public virtual void OnMouseHover(CellEventArgs e) {
            
        }

        public virtual void OnMouseWheel(CellMouseEventArgs e) {

        }

        public virtual void OnMouseClick(CellMouseEventArgs e) {
            if (DirectEdit) {
                StartEditing(e);
            }
        }

        public virtual void OnMouseDoubleClick(CellMouseEventArgs e) {
            StartEditing(e);
        }

        public virtual void OnMouseEnter(CellMouseEventArgs e) {
            
        }

        public virtual void OnMouseLeave(CellMouseEventArgs e) {
            
        }

        /// <summary>
        /// Under DirectEdit every dialog key starts editing and is reported as handled; otherwise
        /// only Enter does.
        /// </summary>
        public virtual bool ProcessDialogKey(CellKeyEventArgs e) {
            if (DirectEdit) {
                StartEditing(e);
                return true;
            }
            else if (e.KeyData == Keys.Enter) {
                StartEditing(e);
                return true;
            }
            return false;
        }

        #endregion
    }
}
