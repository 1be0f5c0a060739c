using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PowerGui.Controls
{
	/// <summary>
	/// user32 window functions used by the popups.
	/// </summary>
	public static class NativeFunctions
	{
		public const int GWL_EXSTYLE = -20;

		[DllImport("USER32", EntryPoint = "SetWindowLong")]
		extern static int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

		[DllImport("USER32", EntryPoint = "SetWindowLongPtr")]
		extern static IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

		[DllImport("USER32", EntryPoint = "GetWindowLong")]
		extern static int GetWindowLong32(IntPtr hWnd, int nIndex);

		[DllImport("USER32", EntryPoint = "GetWindowLongPtr")]
		extern static IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

		[DllImport("USER32", CharSet = CharSet.Auto, EntryPoint = "GetClassName")]
		extern static int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		/// <summary>
		/// Sets a window long (GWL_*) and returns its old value; the pointer-sized call is used
		/// in 64-bit processes.
		/// </summary>
		public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
		{
			if (IntPtr.Size == 8)
				return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
			return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
		}

		public static IntPtr GetWindowLong(IntPtr hWnd, int nIndex)
		{
			if (IntPtr.Size == 8)
				return GetWindowLongPtr64(hWnd, nIndex);
			return new IntPtr(GetWindowLong32(hWnd, nIndex));
		}

		[DllImport("USER32")]
		public extern static bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("USER32")]
		public extern static bool AnimateWindow(IntPtr hWnd, int dwTime, int dwFlags);

		[DllImport("USER32")]
		public extern static bool IsChild(IntPtr hWndParent, IntPtr hWnd);

		[DllImport("USER32")]
		public extern static IntPtr GetParent(IntPtr hWnd);

		/// <summary>
		/// The window class name, e.g. "ComboLBox" for a combo box's drop-down list.
		/// </summary>
		public static string GetClassName(IntPtr hWnd)
		{
			StringBuilder name = new StringBuilder(256);
			GetClassName(hWnd, name, name.Capacity);
			return name.ToString();
		}
	}
}
