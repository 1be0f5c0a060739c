/*
 * Joins the Windows clipboard viewer chain with this window's handle and raises ClipboardChanged
 * whenever a WM_DRAWCLIPBOARD message arrives. StartListening registers the handle and keeps the
 * next viewer in the chain. WndProc passes chain messages on to that viewer so later viewers are
 * still notified. StopListening removes the handle from the chain, and a handle change
 * re-registers under the new handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PowerGui.Controls
{
    /// <summary>
    /// Listen to clipboard changes
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    public sealed class ClipboardWatcher : NativeWindow
    {
        #region User32.dll functions

        [DllImportAttribute("User32.dll", EntryPoint = "SetClipboardViewer", CharSet = CharSet.Auto)]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);
        [DllImportAttribute("User32.dll", EntryPoint = "ChangeClipboardChain")]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove,IntPtr hWndNewNext);
        [DllImportAttribute("User32.dll", EntryPoint = "SendMessage")]
        private static extern bool SendMessage(IntPtr hWnd, int msgId, IntPtr wParam, IntPtr lParam);
    
        #endregion

        #region Constants

        private const int WM_CHANGECBCHAIN=0x030D;
        private const int WM_DRAWCLIPBOARD=0x0308;

        #endregion

        #region Fields

    
        /// <summary>
        /// Next viewer in the chain, as returned by SetClipboardViewer; zero when no viewer
        /// follows, so forwarding is skipped.
        /// </summary>
        private IntPtr nextWnd;
        /// <summary>
        /// Handle registered in the chain; zero means not listening, which IsListening relies on.
        /// </summary>
        private IntPtr myHandle;

        #endregion

        #region Properties


        public void StartListening()
        {
            if (IsListening)
                return;

            myHandle=this.Handle;
            nextWnd=SetClipboardViewer(myHandle);
        }

        public void StopListening()
        {
            if (!IsListening)
                return;

            ChangeClipboardChain(myHandle,nextWnd);

            myHandle=IntPtr.Zero;
        }

        /// <summary>
        /// Listening to the clipboard or not
        /// </summary>
        public bool IsListening
        {
            get
            {
                return (myHandle!=IntPtr.Zero);
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Raised when the clipboard changed
        /// </summary>
        public event EventHandler ClipboardChanged;

        #endregion

        #region Overrides

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            switch(m.Msg)
            {
                case WM_CHANGECBCHAIN:
                    // WParam is the window leaving the chain and LParam is its successor. If the
                    // leaving window is our next viewer, we link to its successor; otherwise the
                    // message is passed along.
                    if (m.WParam==nextWnd)
                       nextWnd=m.LParam;
                    else if (nextWnd!=IntPtr.Zero)
                       SendMessage(nextWnd,m.Msg,m.WParam,m.LParam);
                break;

                case WM_DRAWCLIPBOARD:
                    // Forwards the message before raising the event so later viewers still see the
                    // change.
                    if (nextWnd!=IntPtr.Zero)
                        SendMessage(nextWnd,m.Msg,m.WParam,m.LParam);

                    if (this.ClipboardChanged!=null)
                        ClipboardChanged(this,EventArgs.Empty);
                break;
            }
        }

        protected override void OnHandleChange()
        {
            base.OnHandleChange ();

            // myHandle still holds the old handle here, so stopping unlinks that one and starting
            // registers the new one.
            if (IsListening)
            {
                StopListening();
                StartListening();
            }
        }

        public override void ReleaseHandle()
        {
            // Unlinks from the chain while the handle is still valid, before the base class
            // releases it.
            StopListening();
            base.ReleaseHandle ();
        }

        public override void DestroyHandle()
        {
            StopListening();
            base.DestroyHandle ();
        }

        #endregion
    }
}
