/*
 * Shows and edits a time of day as right-aligned hh:mm or hh:mm:ss text, with an empty state that
 * draws only the border. One field can be marked through Selected, chosen by click, focus or arrow
 * keys; digits, the mouse wheel and Up/Down then change that field of val. Changes through Value,
 * IsNull or typing repaint and call Fire, which raises ValueChanged while the firing flag is set
 * so handlers can tell their own writes apart. OnPaint and OnMouseDown measure the same strings
 * the same way, so click zones line up with the drawn text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PowerGui.Controls
{
    public class TimeEditor : System.Windows.Forms.Control
    {
        public TimeEditor()
        {
            SetStyle(System.Windows.Forms.ControlStyles.ContainerControl, false);
            SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = SystemColors.Window;
        }

        protected override System.Drawing.Size DefaultSize
        {
            get
            {
                // Measures a sample string longer than hh:mm:ss, then pads 20 pixels of width and
                // 5 of height for the border and margins.
                Size sz = TextRenderer.MeasureText("123:456:789", Font);
                sz.Width += 20;
                sz.Height += 5;
                return sz;
            }
        }
        protected override Size DefaultMinimumSize
        {
            get
            {
                // In WinForms a width of 0 leaves the width unconstrained, while this and
                // DefaultMaximumSize both pin the height to DefaultSize.Height, so the control
                // cannot be resized vertically.
                return new Size(0,DefaultSize.Height);
            }
        }
        protected override Size DefaultMaximumSize
        {
            get
            {
                return new Size(0, DefaultSize.Height);
            }
        }

        // When an event handler updates the value it must check this
        // firing variable and modify (the private) value instead of "Value"
        // to prevent an endless loop
        bool firing = false;

        protected virtual void Fire()
        {
            // The flag stays true for the whole handler call, and finally resets it even if a
            // handler throws; otherwise the selection resets in IsNull and ReadOnly would be
            // skipped from then on.
            firing = true;
            try
            {
                if (al != null)
                    al(this, EventArgs.Empty);
            }
            finally
            {
                firing = false;
            }
        }

        /// <summary>
        /// Property IsNull is true if the date is not set
        /// Invariant: IsNull == (NullableValue == null)
        /// </summary>
        private bool isNull = false;

        /// <summary>
        /// Property IsNull is true if the date is not set
        /// Invariant: IsNull == (NullableValue == null)
        /// </summary>
        public bool IsNull
        {
            get
            {
                return isNull;
            }
            set
            {
                // Setting the current value again returns here with no repaint and no event.
                if (isNull == value) return;

                DateTime now = DateTime.Now;
                // A change in either direction resets val to midnight today, so switching IsNull
                // off after it was on shows 00:00:00 rather than the earlier time.
                val = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

                isNull = value;

                // Clear the selection unless called from an event handler
                if (!firing)
                {
                    Selected = -1;
                }

                Invalidate();
                Fire();
            }
        }

        /// <summary>
        /// The selected value. Note: Also clears "IsNull".
        /// </summary>
        System.DateTime val = System.DateTime.Now;

        /// <summary>
        /// The selected value. Note: Also clears "IsNull".
        /// </summary>
        public System.DateTime Value
        {
            get
            {
                return val;
            }
            set
            {
                // ValueChanged is raised on every set, even when the new time equals the old one.
                isNull = false;
                val = value;
                Invalidate();
                Fire();
            }
        }

        // Nullable DateTime
        public DateTime? NullableValue
        {
            get
            {
                // Returns null exactly when IsNull is set, which keeps the invariant on IsNull.
                if (IsNull)
                    return null;
                else
                    return Value;
            }
            set
            {
                if (value.HasValue)
                    Value = value.Value;
                else
                    IsNull = true;
            }
        }

        public virtual bool ReadOnly
        {
            get
            {
                return !this.Enabled;
            }
            set
            {
                // ReadOnly is only the inverse of Enabled; turning it on also drops the selection,
                // except while a ValueChanged handler is running.
                if (!firing)
                {
                    if (value)
                    {
                        Selected = -1;
                    }
                }
                this.Enabled = !value;
            }
        }

        System.EventHandler al = null;

        public event EventHandler ValueChanged
        {
            // Synchronized makes add and remove lock on the control instance, so concurrent
            // subscriptions do not lose a delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                al += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                al -= value;
            }
        }

        bool showSec = true;
        public bool ShowSeconds
        {
            get
            {
                return showSec;
            }
            set
            {
                showSec = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Formats 0 to 99 as two digits: 7 gives "07", 42 gives "42", and 9 goes through the else
        /// branch and also gives "09".
        /// </summary>
        string ValToS(int n)
        {
            char[] r = new char[2];
            if (n < 9)
            {
                r[0] = '0';
                r[1] = (char)('0' + n);
            }
            else
            {
                r[0] = (char)('0' + n / 10);
                r[1] = (char)('0' + n % 10);
            }
            return new string(r);
        }

        /// <summary>
        /// Called when the focus is lost. 
        /// Also sets the selected entry to nothing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Losing focus clears the selection, so no field stays red or boxed.
            Selected = -1;
        }

        /// <summary>
        /// Called when the focus is obtained.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // If nothing is selected so far, set the focus on the hours
            if (Selected < 0)
                Selected = 0;
        }

        int _selected = -1;

        /// <summary>
        /// The semi-selected entry; 0=hours, 1=mins, 2=secs, -1=none
        /// Always set this property rather than writing to _selected
        /// </summary>
        int Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Values outside 0 to 2 collapse to -1, and a repaint happens only when the
                // selection really changes.
                if (value < 0 || value > 2)
                {
                    value = -1;
                }
                if (value == _selected)
                {
                    return;
                }
                _selected = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Paint hh:mm:ss
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawBorder3D(e.Graphics, DisplayRectangle, Border3DStyle.Flat);
            // The empty state draws the border only: no digits, no focus rectangle and no disabled
            // overlay.
            if (isNull) return;

            var colw = e.Graphics.MeasureString(":", Font);
            int sw = (int)colw.Width;

            string hs = ValToS(val.Hour);

            string mins = ValToS(val.Minute);

            string secs = ValToS(val.Second);

            var sr = e.Graphics.MeasureString(hs, Font);
            int hwid = (int)sr.Width;


            var rr = e.Graphics.MeasureString(mins, Font);
            int mwid = (int)rr.Width;

            int swid = (int)e.Graphics.MeasureString(secs, Font).Width;

            int ssr = hwid + sw + mwid;
            if (showSec)
                ssr += sw + swid;

            // Right-aligns the text with a 2 pixel margin; measured widths are truncated to int,
            // so 17.6 becomes 17.
            int x = Width - ssr - 2;

            // With nothing selected hx stays -100, so the focus rectangle is drawn at x -101,
            // outside the visible area.
            int hx = -100, hw = 0;

            // The selected field is drawn in red; the colons always use the window text colour.
            e.Graphics.DrawString(hs, Font, Selected == 0 ? Brushes.Red : (Brush)SystemBrushes.WindowText, x, 2);

            if (Selected == 0)
            {
                hx = x;
                hw = hwid;
            }

            x += hwid;

            e.Graphics.DrawString(":", Font, SystemBrushes.WindowText, x, 2);

            x += sw;

            e.Graphics.DrawString(mins, Font, Selected == 1 ? Brushes.Red : (Brush)SystemBrushes.WindowText, x, 2);

            if (Selected == 1)
            {
                hx = x;
                hw = mwid;
            }

            x += mwid;

            if (showSec)
            {
                e.Graphics.DrawString(":", Font, SystemBrushes.WindowText, x, 2);

                x += sw;

                e.Graphics.DrawString(secs, Font, Selected == 2 ? Brushes.Red : (Brush)SystemBrushes.WindowText, x, 2);

                if (Selected == 2)
                {
                    hx = x;
                    hw = swid;
                }
            }

            // The focus rectangle reaches 1 pixel past each side of the selected field and spans
            // the height inside the border.
            var dr = new Rectangle(hx - 1, 1, hw + 2, Height - 2);

            ControlPaint.DrawFocusRectangle(e.Graphics, dr);

            if (!Enabled)
            {
                // A brush with alpha 96 of 255 dims the whole control when disabled; it is
                // disposed in finally because it is created on every paint.
                Brush grayBrush = new SolidBrush(Color.FromArgb(96, SystemColors.ControlDarkDark));
                try
                {
                    e.Graphics.FillRectangle(grayBrush, DisplayRectangle);
                }
                finally
                {
                    grayBrush.Dispose();
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (!Enabled)
                return;

            // Clears the field directly, so val keeps its earlier time, no ValueChanged is raised
            // and the IsNull setter's reset to midnight is skipped.
            if (isNull)
            {
                isNull = false;
                Invalidate();
            }

            Focus();
            // Repeats OnPaint's measuring with the same font, so the computed positions match the
            // drawn text.
            using (Graphics g = CreateGraphics())
            {
                var colw = g.MeasureString(":", Font);
                int sw = (int)colw.Width;

                string hs = ValToS(val.Hour);

                string mins = ValToS(val.Minute);

                string secs = ValToS(val.Second);

                var sr = g.MeasureString(hs, Font);
                int hwid = (int)sr.Width;

                var rr = g.MeasureString(mins, Font);
                int mwid = (int)rr.Width;

                int swid = (int)g.MeasureString(secs, Font).Width;

                int widsz = hwid + sw + mwid;
                if (showSec)
                    widsz += sw + swid;

                int x = Width - widsz - 2;
                // The hours/minutes boundary mx lies at the middle of the first colon; sx lies
                // half a colon past the start of the second colon.
                int mx = x + hwid + sw / 2;
                int sx = mx + mwid + sw;

                int newSel = -1;
                // A click left of the text, or on the left half of the first colon, selects the
                // hours.
                if (e.X > sx) newSel = 2;
                else if (e.X > mx) newSel = 1;
                else newSel = 0;

                Selected = newSel;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // Process numeric keys; shift the selected section left and insert the
            // new digit
            if (Enabled && e.KeyChar >= '0' && e.KeyChar <= '9')
            {
                {
                    // Typing into an empty control clears the field directly and selects the
                    // minutes before the digit is applied; val keeps its earlier time.
                    if (isNull)
                    {
                        isNull = false;
                        Selected = 1;
                    }

                    int n = e.KeyChar - '0';

                    var y = val.Year;
                    var m = val.Month;
                    var d = val.Day;

                    var h = val.Hour;
                    var mi = val.Minute;
                    var s = val.Second;

                    int t;
                    // Shifts the last digit left: hour 2 then key 3 gives 23; hour 14 keeps 4,
                    // which is above 2 so becomes 0, giving 07 for key 7; hour 2 and key 5 gives
                    // 25, above 23, so 5.
                    switch (Selected)
                    {
                        case 0:
                            t = h % 10; if (t > 2) t = 0;
                            h = t * 10 + n; if (h > 23) h = n;
                            break;

                        case 1:
                            // A kept digit above 5 becomes 0, so minutes stay within 0 to 59: 37
                            // then key 4 gives 04, 3 then key 8 gives 38.
                            t = mi % 10; if (t > 5) t = 0;
                            mi = t * 10 + n;
                            break;

                        case 2:
                            t = s % 10; if (t > 5) t = 0;
                            s = t * 10 + n;
                            break;

                        // With no field selected the digit is ignored.
                        default: return;
                    }

                    // Rebuilds the time from its parts, which drops any milliseconds, then
                    // repaints and raises ValueChanged.
                    val = new DateTime(y, m, d, h, mi, s);
                    Invalidate();
                    Fire();
                }
            }
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Only the sign of Delta counts, so each wheel event moves one unit regardless of its
            // size.
            if (e.Delta == 0) return;
            int step = (e.Delta < 0) ? -1 : 1;
            // AddHours and the others carry into the date, so 23:30 plus one hour is 00:30 the
            // next day; past DateTime's range they throw ArgumentOutOfRangeException, an
            // ArgumentException, and the value stays unchanged.
            try
            {
                switch (Selected)
                {
                    case 0: Value = Value.AddHours(step); break;
                    case 1: Value = Value.AddMinutes(step); break;
                    case 2: Value = Value.AddSeconds(step); break;
                }
            }
            catch (System.ArgumentException)
            {
                // Ignore range errors
            }
        }
        protected override bool ProcessDialogKey(Keys k)
        {
            // Any key combined with Ctrl, Alt or Shift goes to the base handling untouched.
            if ((k & (Keys.Control | Keys.Alt | Keys.Shift)) != 0)
                return base.ProcessDialogKey(k);

            // Keeps the selection as it was before this key, for Left and Right to step from.
            int oss = Selected;

            k &= Keys.KeyCode;

            switch (k)
            {
                case Keys.Escape:
                    Selected = -1;
                    break;

                case Keys.Delete:
                case Keys.Back:
                    // Delete and Backspace empty the control through IsNull, which resets val and
                    // the selection, then fall through to the base handling.
                    IsNull = true;
                    break;

                case Keys.Up:
                    switch (Selected)
                    {
                        case 0: Value = Value.AddHours(1.0); break;
                        case 1: Value = Value.AddMinutes(1.0); break;
                        case 2: Value = Value.AddSeconds(1.0); break;
                    }
                    // Returns true even with no field selected, so the key is consumed and not
                    // passed on to the dialog.
                    return true;

                case Keys.Down:
                    switch (Selected)
                    {
                        case 0: Value = Value.AddHours(-1.0); break;
                        case 1: Value = Value.AddMinutes(-1.0); break;
                        case 2: Value = Value.AddSeconds(-1.0); break;
                    }
                    return true;

                case Keys.Left:
                    // If the control was empty this shows today's midnight; from no selection oss
                    // becomes -2 and is clamped to hours, and from hours it stays there.
                    IsNull = false;
                    oss--;
                    if (oss < 0) oss = 0;
                    Selected = oss;
                    return true;

                case Keys.Right:
                    IsNull = false;
                    oss++;
                    // Without seconds shown, Right stops at the minutes; from no selection it goes
                    // to the hours.
                    if (ShowSeconds)
                    {
                        if (oss > 2) oss = 2;
                    }
                    else
                    {
                        if (oss > 1) oss = 1;
                    }
                    Selected = oss;
                    return true;
            }
            // Keys not handled above, including Escape and Delete after their work, go on to the
            // base handling.
            return base.ProcessDialogKey(k);
        }
    }
}
