using System;
using System.Runtime.InteropServices;

namespace PowerGui.Controls
{
	/// <summary>
	/// The window position that WM_WINDOWPOSCHANGED points to.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPOS
	{
		public IntPtr hwnd;
		public IntPtr hwndInsertAfter;
		public int x;
		public int y;
		public int cx;
		public int cy;
		public uint flags;
	}
}
