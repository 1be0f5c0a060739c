/*
 * Managed copy of the window-procedure hook data. FromHook copies it from the hook's LParam
 * pointer, so the fields must keep the native order: lParam, wParam, message, hwnd. The properties
 * turn those raw fields into the owning control, a Windows Forms Message and a WindowMessage
 * value.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PowerGui.Controls {
    public struct CWPSTRUCT {
        public IntPtr lParam;
        public IntPtr wParam;
        public int message;
        public IntPtr hwnd;

        public static CWPSTRUCT FromHook(HookEventArgs e) {
            return (CWPSTRUCT)Marshal.PtrToStructure(e.LParam, typeof(CWPSTRUCT));
        }

        public Control TargetControl {
            get {
                // Yields null when the handle belongs to no control in this process.
                return Control.FromChildHandle(hwnd);
            }
        }

        public Message Message {
            get {
                return Message.Create(hwnd, message, wParam, lParam);
            }
        }

        public WindowMessage WindowMessage {
            get {
                return (WindowMessage)message;
            }
        }

        public override string ToString() {
            return string.Format("CWPSTRUCT(Message: {0})", Message);
        }
    }
}
