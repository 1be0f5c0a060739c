using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace PowerGui.Controls
{
    public class ClickEventArgs : EventArgs
    {
        MouseEventArgs mouseUp;
        int clickCount;

        public ClickEventArgs(MouseEventArgs mouseUp, int clickCount)
        {
            if (mouseUp == null)
                throw new ArgumentNullException("mouseUp");
            this.mouseUp = mouseUp;
            this.clickCount = clickCount;
        }

        public int ClickCount
        {
            get
            {
                return clickCount;
            }
        }

        public MouseEventArgs MouseUpEventArgs
        {
            get
            {
                return mouseUp;
            }
        }
    }

    [DefaultEvent("Clicked")]
    public class ClickCounter : Component
    {
        Control control;
        int clickCount = 0;
        /// <summary>
        /// Starts from the system double-click time so the count matches the platform's
        /// double-click setting.
        /// </summary>
        int clicInterval = SystemInformation.DoubleClickTime;

        DateTime lastMouseUpTime = DateTime.MinValue;
        MouseEventArgs lastMouseEvent = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Control = null;
            }
            base.Dispose(disposing);
        }

        public virtual Control Control
        {
            get
            {
                return control;
            }
            set
            {
                // Skipping an unchanged assignment avoids subscribing the same handler twice.
                if (control == value) return;
                if (control != null)
                    control.MouseUp -= new MouseEventHandler(control_MouseUp);
                control = value;
                if (control != null)
                    control.MouseUp += new MouseEventHandler(control_MouseUp);
            }
        }
        public virtual int ClickCount
        {
            get
            {
                return clickCount;
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int ClickIntervalMillis
        {
            get
            {
                return clicInterval;
            }
            set
            {
                // Rejects a negative incoming value.
                if (value < 0) throw new ArgumentOutOfRangeException("value", value + " < 0");
                clicInterval = value;
            }
        }
        
        public event EventHandler<ClickEventArgs> Clicked;
        protected virtual void OnClicked(MouseEventArgs e)
        {
            if (Clicked != null) Clicked(this, new ClickEventArgs(e, ClickCount));
        }

        /// <summary>
        /// Returns true if the last clicks were two sequential clicks, on the same spot,
        /// with the same button, and with a time between. (could be considered a double click)
        /// </summary>
        public bool CouldBeMultiClick(MouseEventArgs e)
        {
            // Without a control there is no size to test the click against, so nothing counts as a
            // multi-click.
            if (Control == null) return false; // allow this even when disposed or not hooked
            if (e.X < 0 || e.X >= Control.Width) return false;
            if (e.Y < 0 || e.Y >= Control.Height) return false;

            TimeSpan elapced = DateTime.Now.Subtract(lastMouseUpTime);
            // The lower bound of zero rejects a clock that moved backwards since the last mouse
            // up.
            bool sameInterval = elapced.TotalMilliseconds >= 0 && elapced.TotalMilliseconds < ClickIntervalMillis;
            bool spatialMultiClick;
            bool sameButton;
            // The first mouse up after hooking has nothing to compare with, so it always starts a
            // new count.
            if (lastMouseEvent == null)
            {
                spatialMultiClick = false;
                sameButton = false;
            }
            else
            {
                Size d = SystemInformation.DoubleClickSize;
                Size d2 = new Size(Math.Abs(e.X - lastMouseEvent.X), Math.Abs(e.Y - lastMouseEvent.Y));
                // Both axes must be within the system double-click size; for example, a size of 4
                // by 4 allows a move of 4 pixels but not 5.
                spatialMultiClick = d2.Width <= d.Width && d2.Height <= d.Height;
                sameButton = lastMouseEvent.Button == e.Button;
            }
            return sameInterval && spatialMultiClick && sameButton;
        }

        // no need to hook the mouse down, we just resolve everything on mouse up
        // methods:
        // not mouse up on control, return
        // diff button, click count = 1
        // diff coords, click count = 1
        // singl click at +t, click count = 1
        // multi click (mouse down, up at coords c and +t, click count++
        private void control_MouseUp(object sender, MouseEventArgs e)
        {
            if (Control == null) return;
            if (e.X < 0 || e.X >= Control.Width) return;
            if (e.Y < 0 || e.Y >= Control.Height) return;
            // The check must run before the time and last event are stored, otherwise it compares
            // the event with itself.
            bool couldBeMultiClick = CouldBeMultiClick(e);
            lastMouseUpTime = DateTime.Now;
            lastMouseEvent = e;

            if (couldBeMultiClick)
            {
                clickCount++;
            }
            else
            {
                // Any click that fails the interval, position or button test restarts the count at
                // 1.
                clickCount = 1;
            }

            // Fires on every accepted mouse up, so a double click raises Clicked twice, with
            // counts 1 and 2.
            OnClicked(e);
        }
    }
}
