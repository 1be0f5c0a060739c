using System;
using System.Runtime.InteropServices;

namespace PowerGui.Utils
{
	/// <summary>
	/// Provides a shim to User32 to obtain window's handles and other user specific utilities.
	/// </summary>
	public static class User32
	{
		/// <summary>
		/// A DC obtained here must be given back with ReleaseDC using the same window handle.
		/// </summary>
		[DllImport("USER32", SetLastError = true)]
		public extern static IntPtr GetDC(IntPtr hWnd);

		[DllImport("USER32", SetLastError = true)]
		public extern static IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

		/// <summary>
		/// Returns the handle of the focused window attached to the calling thread's message queue,
		/// or zero if none.
		/// </summary>
		[DllImport("USER32", SetLastError = true)]
		public extern static IntPtr GetFocus();
	}
}
