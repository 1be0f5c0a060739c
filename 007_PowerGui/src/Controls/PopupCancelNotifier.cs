using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

using PowerGui.Controls;

namespace PowerGui.Controls
{
	/// <summary>
	/// Notifies when a temporary popup editor should be closed (optionally cancelled).
	/// </summary>
	public class PopupCancelNotifier : NativeWindow
	{
        /// <summary>
        /// The filter sees mouse messages for every window on the UI thread, while the NativeWindow
        /// subclasses the form to receive WM_ACTIVATEAPP.
        /// </summary>
        private PopupCancelNotifierMessageFilter filter;
        private const int WM_ACTIVATEAPP = 0x001C;

        public PopupCancelNotifier()
        {
            filter = new PopupCancelNotifierMessageFilter(this);
        }
        
        /// <summary>
        /// Calling this method will start listening for input events in the
        /// specified <see cref="Control"/> instance and everything outside of that.
        /// </summary>
        public void StartTracking(Control ctl)
        {
            if (Tracking)
                throw new InvalidOperationException("Already tracking");

            // The form's handle is needed to listen for application activation, so a control that
            // is not on a form is rejected.
            Form frm = ctl.FindForm();
            if (frm == null)
                throw new ArgumentException("Control is not displayed on screen");

            // Assign:
            this.filter.Popup = ctl;
            
            // We want notification of all incoming input events to this form:
            this.AssignHandle(frm.Handle);

            // Also for all events in general:
            Application.AddMessageFilter(filter);
        }

		/// <summary>
		/// Stops tracking the current <see cref="Control"/> instance (if there is one).
		/// </summary>
        public void StopTracking()
        {
            // Did we even start?
            if (filter.Popup == null)
                return;

            // Release event receiver:
            ReleaseHandle();

            // Remove the message filter:
            Application.RemoveMessageFilter(filter);

            // Clear up:
            filter.Popup = null;

            // Notify:
            this.OnPopupStopped(EventArgs.Empty);
        }

        /// <summary>
        /// Closes the current <see cref="Control"/> instance.
        /// </summary>
        /// <returns><b>false</b>, if the operation was cancelled.</returns>
        public virtual bool CancelEditing()
        {
            // Did we even start?
            if (filter.Popup == null)
                return true;

            // Confirm:
            PopupCancelEventArgs e = new PopupCancelEventArgs(filter.Popup);
            this.OnPopupCancel(e);
            if (!e.Cancel)
            {
                // Not cancelled, stop tracking:
                this.StopTracking();
            }

            // Done:
            return !e.Cancel;
        }

        /// <summary>
        /// Handles activation, which in our case just cancels the editing.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            // The base call runs first so the form processes the message normally. The notifier
            // only observes it.
            base.WndProc(ref msg);
            
            if (msg.Msg == WM_ACTIVATEAPP)
            {
                // A wParam of 0 means the application is losing activation to another application.
                if ((int)msg.WParam == 0)
                {
                    // It has deactivated
                    this.CancelEditing();
                }
            }
        }

        /// <summary>
        /// When a popup has notified that it should been closed (possibly cancelled).
        /// </summary>
        public event PopupCancelEventHandler PopupCancel;
        /// <summary>
        /// Notifies when a popup has notified that it should been closed (possibly cancelled).
        /// </summary>
        protected virtual void OnPopupCancel(PopupCancelEventArgs e)
        {
            // Notify anybody else:
            if (this.PopupCancel != null)
                this.PopupCancel(this, e);
        }
        
        /// <summary>
        /// Notifies when <see cref="StopTracking"/> is called.
        /// </summary>
		public event EventHandler PopupStopped;
        /// <summary>
        /// Raises the <see cref="PopupStopped"/> event.
        /// </summary>
        protected virtual void OnPopupStopped(EventArgs e)
        {
            if (this.PopupStopped != null)
                this.PopupStopped(this, e);
        }
        
        /// <summary>
        /// Gets whether this instance is tracking events.
        /// </summary>
        public bool Tracking { get { return filter.Popup != null; } }

        /// <summary>
        /// Defines a filter that is used to track when a popup <see cref="Control"/>
        /// should be closed or cancelled.
        /// </summary>
        private class PopupCancelNotifierMessageFilter : IMessageFilter
        {
            private const int WM_LBUTTONDOWN = 0x0201;
            private const int WM_RBUTTONDOWN = 0x0204;
            private const int WM_MBUTTONDOWN = 0x0207;
            private const int WM_NCLBUTTONDOWN = 0x00A1;
            private const int WM_NCRBUTTONDOWN = 0x00A4;
            private const int WM_NCMBUTTONDOWN = 0x00A7;

            public Control Popup;
            private PopupCancelNotifier Owner;

            public PopupCancelNotifierMessageFilter(PopupCancelNotifier owner)
            {
                Owner = owner;
            }
            
            /// <summary>
            /// Reacts to button presses in both client and non-client areas for the left, right and
            /// middle buttons.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                // Popup in control?
                if (this.Popup != null)
                {
                    // Intercept events that are about to happen somewhere:
                    switch (m.Msg)
                    {
                        case WM_NCLBUTTONDOWN:
                        case WM_NCRBUTTONDOWN:
                        case WM_NCMBUTTONDOWN:
                        case WM_LBUTTONDOWN:
                        case WM_RBUTTONDOWN:
                        case WM_MBUTTONDOWN:
                            // Where did it happen?
                            Point p = Popup.PointToClient(Cursor.Position);
                            if (!Popup.ClientRectangle.Contains(p))
                            {
                                // Outside control, end popup editor
                                Owner.CancelEditing();
                            }
                            break;
                    }
                }
                // Always returns false so the click still reaches its target after the popup is
                // closed.
                return false;
            }
        }

	}
}
