/*
 * Wraps user32 and gdi32 calls to find the WinForms control that has keyboard focus and to read
 * the screen's DPI.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System;

namespace PowerGui.Utils
{
	/// <summary>
	/// Represents GUI utilities
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static class GuiUtility
	{
		#region P/Invoke
		#region User32
		static class User32
		{
			// WINUSER.H

			[DllImport("user32.dll")]
			public static extern IntPtr GetDC(IntPtr hwnd);
			[DllImport("user32.dll")]
			public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
			[DllImport("user32.dll")]
			public static extern IntPtr GetFocus();

		}
		#endregion

		#region Gdi32
		static class Gdi32
		{
            [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
            public extern static int GetDeviceCaps(IntPtr hdc, int nIndex);


		}
		#endregion
		#endregion

		/// <summary>
		/// Finds focused control
		/// </summary>
		/// <returns></returns>
		public static Control FindFocus()
		{
			// Control.FromHandle returns null when the focused window is not a WinForms control,
			// or when nothing has focus.
			return Control.FromHandle(User32.GetFocus());
		}

		/// <summary>
		/// Returns screen DPI in dots (points) per inch
		/// </summary>
		public static Size ScreenDpi
		{
			get
			{
                // Passing a zero window handle asks for the device context of the whole screen.
                IntPtr hdc = User32.GetDC(IntPtr.Zero);
                if (hdc == IntPtr.Zero) throw new Win32Exception("Can't get screen DC");

                try
                {
                    int x = Gdi32.GetDeviceCaps(hdc, 88/*LOGPIXELSX*/);
                    int y = Gdi32.GetDeviceCaps(hdc, 90/*LOGPIXELSY*/);
                    // A zero from GetDeviceCaps is treated as a failure and not returned as a DPI.
                    if (x == 0 || y == 0) throw new Win32Exception("Can't get screen Dpi");
                    return new Size(x, y);
                }
                finally
                {
                    // The screen DC is released in finally, so it is freed even when the DPI query
                    // throws.
                    User32.ReleaseDC(IntPtr.Zero, hdc);
                }
			}
		}
	}
}
