/*
 * Draws a centred check box or radio button image for a cell whose value is a bool, a nullable
 * bool or a CheckState. It toggles that value when the glyph is clicked or when Return or Space is
 * pressed. IsOn and IsMixed classify the value for rendering, and OnGlyphClicked writes the next
 * value back through the cell info. IsEditable turns off toggling from both the mouse and the
 * keyboard. Mouse enter, move and leave repaint the cell.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PowerGui.Controls;

namespace PowerGui.Cells
{
    /// <summary>
    /// Cell to show a checkbox or radiobutton. The value can be boolean, nullable booleans or check states.
    /// Mixed state support is handeld for nullable booleans or CheckState values.
    /// </summary>
    public class StateButtonCell : Cell
    {
        /// <summary>
        /// Any type other than RadioButton renders as a check box.
        /// </summary>
        private StateButtonCellType type = StateButtonCellType.CheckBox;
        private bool isEditable = true;

        public StateButtonCell()
        {
        }

        public StateButtonCell(StateButtonCellType cellType)
        {
            Type = cellType;
        }
                
        public virtual StateButtonCellType Type
        {
            get { return type; }
            set { type = value; }
        }

        public virtual bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }

        /// <summary>
        /// Get the button rectangle
        /// </summary>
        public virtual Rectangle GetGlyphRect(ICellInfo info)
        {
            // Offsets the cell origin by half of the spare space to centre a 16 by 16 glyph. A 100
            // by 20 cell at (0, 0) puts the glyph at (42, 2). A cell smaller than 16 pixels gets a
            // negative offset, and the glyph spills past the cell edge.
            Rectangle rect = info.ClientCellRect;
            Size centerdist = rect.Size;
            centerdist.Width -= 16;
            centerdist.Height -= 16;
            centerdist.Width /= 2;
            centerdist.Height /= 2;
            return new Rectangle(rect.Location + centerdist, new Size(16,16));
        }

        public override void OnMouseClick(CellMouseEventArgs e)
        {
            base.OnMouseClick(e);
            // The base handler always runs first. The value only changes when the click lands
            // inside the glyph and the cell is editable.
            if (GetGlyphRect(e.CellInfo).Contains(Point.Round(e.ClientMousePoint)))
            {
                if (IsEditable)
                {
                    OnGlyphClicked(e.CellInfo);
                }
            }
        }

        public virtual void OnGlyphClicked(ICellInfo info)
        {
            // IsEditable is checked here as well because the key path calls this method directly.
            if (!IsEditable) return;
            object val = info.Value;
            if (val is bool)
            {
                info.Value = !((bool)val);
            }
            else if (val is bool?)
            {
                bool? val2 = (bool?)val;
                if (val2.HasValue)
                {
                    val2 = !val2.Value;
                }
                else
                {
                    // A null nullable bool goes to true, which leaves the mixed state.
                    val2 = true;
                }
                info.Value = val2;
            }
            else if (val is CheckState)
            {
                switch ((CheckState)val)
                {
                    // Unchecked and Indeterminate both go to Checked, so a click never produces
                    // the mixed state.
                    case CheckState.Unchecked:
                    case CheckState.Indeterminate:
                        info.Value = CheckState.Checked;
                        break;
                    case CheckState.Checked:
                        info.Value = CheckState.Unchecked;
                        break;
                }
            }
            else
            {
                // Any other value, including null, is replaced by true.
                info.Value = true;
            }
        }

        public override bool ProcessDialogKey(CellKeyEventArgs e)
        {
            Keys key = e.KeyData;
            // KeyData includes modifier keys, so only an unmodified Return or Space toggles. The
            // key is reported as handled even when the cell is not editable.
            if (key == Keys.Return || key == Keys.Space)
            {
                OnGlyphClicked(e.CellInfo);
                return true;
            }
            else
            {
                return base.ProcessDialogKey(e);
            }
        }

        public override void OnMouseMove(CellMouseEventArgs e)
        {
            base.OnMouseMove(e);
            InvalidateCell(e);
        }

        public override void OnMouseEnter(CellMouseEventArgs e)
        {
            base.OnMouseEnter(e);
            InvalidateCell(e);
        }

        public override void OnMouseLeave(CellMouseEventArgs e)
        {
            base.OnMouseLeave(e);
            InvalidateCell(e);
        }

        public override void Render(CellPaintEventArgs e)
        {
            // The background is painted before the image, and no text is drawn.
            RenderBackground(e);

            Rectangle rect = GetGlyphRect(e.CellInfo);
             
            Object value = e.CellInfo.Value;
            switch (Type)
            {
                case StateButtonCellType.RadioButton:
                    // A radio button has no mixed image, so a mixed value shows as selected.
                    if (IsMixed(value) || IsOn(value))
                        e.Graphics.DrawImage(Properties.Resources.RadioOn, rect.Location);
                    else
                        e.Graphics.DrawImage(Properties.Resources.RadioOff, rect.Location);
                    break;
                default:
                    if (IsMixed(value))
                        e.Graphics.DrawImage(Properties.Resources.CheckMixed, rect.Location);
                    else if (IsOn(value))
                        e.Graphics.DrawImage(Properties.Resources.CheckBoxChecked, rect.Location);
                    else
                        e.Graphics.DrawImage(Properties.Resources.CheckBoxUnchecked, rect.Location);                    
                    break;
            }
        }

        

        public virtual bool IsMixed(object value)
        {
            // Only a null nullable bool or CheckState.Indeterminate counts as mixed. Null and
            // unknown types are neither mixed nor on, so they draw unchecked.
            if (value is bool)
            {
                return false;
            }
            else if (value is bool?)
            {
                bool? val2 = (bool?)value;
                return !val2.HasValue;
            }
            else if (value is CheckState)
            {
                CheckState value2 = (CheckState)value;
                if (value2 == CheckState.Indeterminate) return true;
                return false;
            }
            else
            {
                return false;
            }
        }

        public virtual bool IsOn(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            else if (value is bool?)
            {
                bool? val2 = (bool?)value;
                return (val2.HasValue && val2.Value);
            }
            else if (value is CheckState)
            {
                CheckState value2 = (CheckState)value;
                if (value2 == CheckState.Checked) return true;
                return false;
            }
            else
            {
                return false;
            }
        }

        public override Size Measure(ICellInfo info, CellMeasuringMode mode)
        {
            // The fixed 18 by 18 size leaves one pixel on each side of the centred 16-pixel glyph.
            return new Size(18, 18);
        }
    }
}
