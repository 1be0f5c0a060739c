/*
 * A DotNetBar form kept off the taskbar that takes its background from the shared color settings
 * and follows changes to them. It records whether the application is active from WM_ACTIVATEAPP.
 * User and owner closes only hide the window, so the same instance can be shown again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PowerGui.Controls
{
	public class ToolWindow : DevComponents.DotNetBar.Office2007Form
	{
		public ToolWindow()
		{
			ShowInTaskbar = false;
		}

		#region Color Schemes
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Subscribing to the shared settings ties this window to a longer-lived object;
			// Dispose removes the handler again.
			if (!DesignMode)
			{
				ControlUserSettings.Shared.ColorSettingsChanged += new EventHandler(Instance_ColorSettingsChanged);
				BackColor = ControlUserSettings.Shared.DefaultContainerBackgroundColor;
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing && !DesignMode)
			{
				ControlUserSettings.Shared.ColorSettingsChanged -= new EventHandler(Instance_ColorSettingsChanged);
			}
		}

        private void Instance_ColorSettingsChanged(object sender, EventArgs e) {
			BackColor = ControlUserSettings.Shared.DefaultContainerBackgroundColor;
		}
		#endregion

        #region App-active business
		private const int WM_ACTIVATEAPP = 0x1C;
        private bool appActive = true;
		protected override void WndProc(ref System.Windows.Forms.Message m) {
			base.WndProc(ref m);
			if(m.Msg == WM_ACTIVATEAPP) {
				// A nonzero wParam means the application is being activated.
				AppActive = (m.WParam != IntPtr.Zero);
			}
		}
		public bool AppActive {
			get {
				return appActive;
			}
			set {
				appActive = value;
			}
		}
        #endregion
        #region show badness
        private bool shouldBeVisible = false;
		protected override void OnFormClosing(FormClosingEventArgs e) {
			base.OnFormClosing (e);
            e.Cancel = false;

            // Shutdown, Task Manager and Application.Exit closes proceed. Any other reason cancels
            // the close, detaches the owner and hides the window.
            switch (e.CloseReason) {
				case CloseReason.WindowsShutDown:
				case CloseReason.TaskManagerClosing:
				case CloseReason.ApplicationExitCall:
                    break;
                default:
					Owner = null;
					e.Cancel = true;
					Visible = false;
					break;
			}
		}
        protected override void SetVisibleCore(bool value) {
            shouldBeVisible = value;
            base.SetVisibleCore (value);
        }
        #endregion
	}
}
