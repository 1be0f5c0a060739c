using System;
using System.Runtime.InteropServices;

namespace PowerGui.Utils
{
	/// <summary>
	/// Provides a shim to obtain window's handles and GDI utilities.
	/// </summary>
	public static class Gdi32
	{
		/// <summary>
		/// Index values for GetDeviceCaps that return the device's pixels per logical inch
		/// horizontally and vertically.
		/// </summary>
		public const int LOGPIXELSX = 88;
		public const int LOGPIXELSY = 90;

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error read the native error after the call.
		/// </summary>
		[DllImport("GDI32", SetLastError = true)]
		public extern static int GetDeviceCaps(IntPtr hDC, int nIndex);
	}
}
