/*
 * Lazily wraps a Graphics around the whole-screen device context obtained from GetDC on the null
 * window, releasing both on Dispose.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace PowerGui.Utils {
	public class ScreenGraphics : IDisposable {

		private IntPtr screenDc;
		private Graphics graphics;

		public Graphics Graphics {
			get {
				if (graphics == null) {
					// Dispose keeps screenDc set, so a handle with no Graphics means the object is
					// already disposed.
					if (screenDc != IntPtr.Zero) {
						throw new ObjectDisposedException("ScreenGraphics");
					}
					screenDc = User32.GetDC(IntPtr.Zero);
					if (screenDc == IntPtr.Zero) {
						throw new Win32Exception();
					}
					graphics = Graphics.FromHdc(screenDc);
				}
				return graphics;
			}
		}

		public void Dispose() {
			if (graphics != null) {
				graphics.Dispose();
				User32.ReleaseDC(IntPtr.Zero, screenDc);
				graphics = null;
			}
		}

		public bool IsDisposed {
			get {
				return screenDc != IntPtr.Zero && graphics == null;
			}
		}
	}
}
