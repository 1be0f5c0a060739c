using System;
using System.Windows.Forms;

namespace PowerGui.Utils
{
	/// <summary>
	/// Window operations named after their Win32 counterparts, done through Windows Forms.
	/// </summary>
	public static class Win32
	{
		public enum ShowWindowCmd
		{
			/// <summary>
			/// Shows the window without activating it.
			/// </summary>
			SW_SHOWNOACTIVATE = 4
		}

		/// <summary>
		/// Shows the window. A form is shown without activation when its ShowWithoutActivation
		/// says so, as for SW_SHOWNOACTIVATE.
		/// </summary>
		public static void ShowWindow(IWin32Window window, ShowWindowCmd cmd)
		{
			Control control = window as Control ?? Control.FromHandle(window.Handle);
			if (control != null)
				control.Visible = true;
		}
	}
}
