using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace PowerGui.Text {
	/// <summary>Win32 global IME methods.</summary>
	public sealed class ImeWin {
	
		/// <summary>Max length of LOGFONT.lfFaceName</summary>
		public const Int32 LF_FACESIZE = 32;
		
		/// <summary>POINT is position with field 'CurrentPos'</summary>
		public const Int32 CFS_POINT =  0x0002;

		/// <summary>RECT is position with field 'Area'</summary>
		public const Int32 CFS_RECT =   0x0001;

		#region Declares

		/// <summary>[Win32] Retrieve an HIMC handle for use with ImmXXX functions.</summary>
		[DllImport("IMM32.dll")]
		public static extern IntPtr ImmGetContext(IntPtr hwnd);

		/// <summary>[Win32] Sets position of the composition window.</summary>
		[DllImport("imm32.dll")]
		public static extern Boolean ImmSetCompositionWindow(IntPtr hIMC, ref COMPOSITIONFORM lpCompForm);

		/// <summary>[Win32] Release the HIMC reference</summary>
		[DllImport("imm32.dll")]
		public static extern int ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);

		/// <summary>[Win32] Sets the font used for IME composition.</summary>
		[DllImport("imm32.dll", CharSet=CharSet.Auto)]
		public static extern Int32 ImmSetCompositionFont(IntPtr hIMC, ref LOGFONT lplf);

		#endregion

		#region Structures

		/// <summary>[Win32] The API Point structure.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINTAPI {
			
			/// <summary>POINT structure.</summary>
			public Int32 x;

			/// <summary>POINT structure.</summary>
			public Int32 y;
		}
		
		/// <summary>[Win32] Used to notify IME of changes to relative absolute position.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COMPOSITIONFORM {
			
			/// <summary>Window Style</summary>
			public uint dwStyle;

			/// <summary>Current Position</summary>
			public POINTAPI ptCurrentPos;

			/// <summary>Window Area Rectangle</summary>
			public RECT rcArea;
			
		}

		/// <summary>[Win32] Logfont used in setting IME</summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct LOGFONT {
			public Int32 lfHeight;
			public Int32 lfWidth;
			public Int32 lfEscapement;
			public Int32 lfOrientation;
			public Int32 lfWeight;
			public Byte lfItalic;
			public Byte lfUnderline;
			public Byte lfStrikeOut;
			public Byte lfCharSet;
			public Byte lfOutPrecision;
			public Byte lfClipPrecision;
			public Byte lfQuality;
			public Byte lfPitchAndFamily;
			/// <summary>
			/// ToLogFont fills this struct by layout, and CharSet.Auto makes the face name wide
			/// characters on Windows NT, so 64 bytes hold the 32 characters LF_FACESIZE allows.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=64)] // LF_FACESIZE
			public Byte [] lfFaceName;
		}

		/// <summary>[Win32] Coordinates of rectangle</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT {
			/// <summary>Left</summary>
			public Int32 Left;
			/// <summary>Top</summary>
			public Int32 Top;
			/// <summary>Right</summary>
			public Int32 Right;
			/// <summary>Bottom</summary>
			public Int32 Bottom;
		}

		#endregion

		/// <summary>
		/// Sets position of the IME window.  
		/// </summary>
		/// <param name="control"></param>
		/// <param name="location">Location of IME window, in client coordinates.</param>
		public static void SetIMEWindow(Control control, Point location) {
			SetIMEWindow(control, location, null);
		}

		/// <summary>
		/// Sets the position and font of the IME window.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="location">Location of IME window, in client coordinates.</param>
		/// <param name="font"></param>
		public static void SetIMEWindow(Control control, Point location, Font font) {

			// Reading control.Handle creates the window handle if it does not exist yet, so this
			// call can force handle creation.
			if (control == null) throw new ArgumentNullException("control");

			// get the imm context
			IntPtr hIMC = ImmGetContext(control.Handle);

			// bail if null
			if(hIMC == IntPtr.Zero) {
				// A zero context means IME is not active for this window; there is nothing to
				// position and nothing to release.
				return;
			}

			// set composition window
			COMPOSITIONFORM cf = new COMPOSITIONFORM();
			// CFS_POINT makes the IME read only ptCurrentPos, so rcArea stays zeroed and is
			// ignored.
			cf.dwStyle = ImeWin.CFS_POINT;
			// The location is in client coordinates of the control, for example (120, 48) for a
			// caret 120 pixels right and 48 down.
			cf.ptCurrentPos.x = location.X;
			cf.ptCurrentPos.y = location.Y;
			ImmSetCompositionWindow(hIMC, ref cf);

			// set font
			if (font != null) {
				// The struct is boxed before ToLogFont because that method takes an object and
				// writes into it; passing the struct directly would fill a temporary copy and
				// leave lf empty.
				object boxedFont = new LOGFONT();
				font.ToLogFont(boxedFont);
				LOGFONT lf = (LOGFONT)boxedFont;
				// The return values of the Imm calls are ignored, so a failure to set the font or
				// position goes unreported.
				ImmSetCompositionFont(hIMC, ref lf);

			}

			// release the context
			ImmReleaseContext(control.Handle, hIMC);

		}//SetIMEWindow

	}// class ImeWin
}//ns
