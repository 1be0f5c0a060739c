/*
 * Reads the colour of one screen pixel. It gets the screen's device context (GetDC with a null
 * window), reads the pixel with GetPixel, converts the COLORREF with ColorTranslator.FromWin32,
 * and releases the context in finally.
 */
namespace MineTro.Utils.Win32 {
	using System;
	using System.Runtime.InteropServices;
	using System.Drawing;

	public static class ColorGrabber {
		[DllImport("Gdi32.dll")]
		public static extern int GetPixel(IntPtr hdc, int nXPos, int nYPos);

		[DllImport("User32.dll")]
		public static extern IntPtr GetDC(IntPtr wnd);

		[DllImport("user32.dll")]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		public static Color GetColorFromMousePosition(Point screenPosition)
		{
			IntPtr hdc=GetDC(IntPtr.Zero);
			try{
				// The point is in screen coordinates, since the device context covers the whole
				// screen.
				return ColorTranslator.FromWin32(GetPixel(hdc,screenPosition.X,screenPosition.Y));
			}finally{
				// The release uses the same null window as GetDC, and any exception from it is
				// swallowed so it cannot replace the returned colour.
				try{
					ReleaseDC(IntPtr.Zero,hdc);
				}catch{
				}
			}
		}
	}
}
