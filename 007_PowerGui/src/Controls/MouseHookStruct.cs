using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls {
    /// <summary>
    /// Provides additional information about WH_MOUSE events.
    /// </summary>
    public struct MouseHookStruct {

        /// <summary>
        /// When testing WH_MOUSE events, the position of the cursor, in screen coordinates, in the pt member; the handle 
        /// of the window that will receive the mouse message in the hwnd member, the hit-testing code in the wHitTestCode 
        /// member, and extra information in the dwExtraInfo member. 
        /// </summary>
        public MOUSEHOOKSTRUCT HOOKSTRUCT;
        
        /// <summary>
        /// Represents the WM_MOUSEMOVE or WM_XXXBUTTONXX message. 
        /// </summary>
        public WindowMessage Event;

        /// <summary>
        /// Retrieves the hook struct from the hook event argument.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        /// <remarks>
        /// Only valid for events that return reference to this structure, like the WH_MOUSE events.
        /// </remarks>
        public static MouseHookStruct FromHook(HookEventArgs e) {
            // Combines the structure that LParam points to with the message identifier carried in
            // WParam.
            MouseHookStruct result = new MouseHookStruct();
            result.HOOKSTRUCT = MouseHookStruct.MOUSEHOOKSTRUCT.FromHook(e);
            result.Event = (WindowMessage)(int)(IntPtr)e.WParam;
            return result;
        }

        public override string ToString() {
            return string.Format("MouseHookStruct(Event: {0}, HOOKSTRUCT: {1})", Event, HOOKSTRUCT);
        }

        /// <summary>
        /// The field order and types mirror the native layout that FromHook marshals. Changing
        /// either corrupts pt, hwnd and the hit-test code.
        /// </summary>
        public struct MOUSEHOOKSTRUCT {
            
            /// <summary>
            /// Specifies the two-dimensional horizontal and vertical point in (screen coordinates). 
            /// </summary>
            public POINT pt;

            /// <summary>
            /// The window handle.
            /// </summary>
            public IntPtr hwnd;

            /// <summary>
            /// Specifies the hit-test code. For a list of hit-test codes, see the description of 
            /// the WM_NCHITTEST message. 
            /// </summary>
            public uint wHitTestCode;

            /// <summary>
            /// Specifies extra information associated with the message. 
            /// </summary>
            /// <remarks>
            /// Message-specific information provided by mouse device driver. 
            /// </remarks>
            public IntPtr dwExtraInfo;

            /// <summary>
            /// Hit-test codes as reported by WM_NCHITTEST. HTSIZE, HTREDUCE, HTZOOM, HTSIZEFIRST
            /// and HTSIZELAST share values with other members, so formatting such a value may show
            /// either name.
            /// </summary>
            public enum mPosition
            {
                HTERROR = -2,
                HTTRANSPARENT = -1,
                HTNOWHERE = 0,
                HTCLIENT = 1,
                HTCAPTION = 2,
                HTSYSMENU = 3,
                HTGROWBOX = 4,
                HTSIZE = HTGROWBOX,
                HTMENU = 5,
                HTHSCROLL = 6,
                HTVSCROLL = 7,
                HTMINBUTTON = 8,
                HTMAXBUTTON = 9,
                HTLEFT = 10,
                HTRIGHT = 11,
                HTTOP = 12,
                HTTOPLEFT = 13,
                HTTOPRIGHT = 14,
                HTBOTTOM = 15,
                HTBOTTOMLEFT = 16,
                HTBOTTOMRIGHT = 17,
                HTBORDER = 18,
                HTREDUCE = HTMINBUTTON,
                HTZOOM = HTMAXBUTTON,
                HTSIZEFIRST = HTLEFT,
                HTSIZELAST = HTBOTTOMRIGHT,
                HTOBJECT = 19,
                HTCLOSE = 20,
                HTHELP = 21,
            }

            public static MouseHookStruct.MOUSEHOOKSTRUCT FromHook(HookEventArgs e) {
                return (MOUSEHOOKSTRUCT) Marshal.PtrToStructure(e.LParam, typeof(MOUSEHOOKSTRUCT));
            }

            public Control TargetControl {
                get {
                    return Control.FromChildHandle(hwnd);
                }
            }

            public mPosition Position {
                get {
                    // HTERROR and HTTRANSPARENT arrive as 0xFFFFFFFE and 0xFFFFFFFF. In an
                    // unchecked context the cast wraps them to -2 and -1. Codes not listed in the
                    // enum pass through as plain numbers.
                    return (mPosition)wHitTestCode;
                }
            }

            public override string ToString() {
                // The handle is printed in hex, and TargetControl formats as empty for handles
                // with no matching control.
                return string.Format("MOUSEHOOKSTRUCT(Point: {0}, Hwnd: {1:x} => {2}, Code: {3} => {4})", pt, hwnd, TargetControl, wHitTestCode, Position);
            }
        }
    }
}
