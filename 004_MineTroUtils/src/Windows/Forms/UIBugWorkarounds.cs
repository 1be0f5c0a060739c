/*
 * Sets a form's opacity: from OS.WindowsXP on by making the window layered and setting its alpha
 * through Win32 calls, and on older versions through Form.Opacity.
 */
using System;
using MineTro.Utils.Windows.Interop;
using MineTro.Utils;

namespace MineTro.Utils.Windows.Forms
{
    public static class UIBugWorkarounds
    {
        public static void SetFormOpacity(System.Windows.Forms.Form form, double opacity)
        {
            if (opacity < 0d || opacity > 1d)
            {
                throw new ArgumentOutOfRangeException("opacity", "must be in the range [0, 1]");
            }

            if (System.Environment.OSVersion.Version >= OS.WindowsXP)
            {
                // The extended style is read first so the layered flag is added to the existing
                // bits, not put in their place.
                uint winStyle = SafeNativeMethods.GetWindowLongW(form.Handle, NativeConstants.GWL_EXSTYLE);
                byte initAlpha = byte.MaxValue;
                uint initValue;
                uint dwFlags;

                // Only query the initial window alpha if we are currently marked as WS_EX_LAYERED
                // This is important because some Windows apps will create a "parent" window with
                // the WS_EX_LAYERED style that is not actually a layered window.  (Example: Digsby) 
                if ((winStyle & NativeConstants.WS_EX_LAYERED) != 0)
                {
                    SafeNativeMethods.GetLayeredWindowAttributes(form.Handle, out initValue, out initAlpha, out dwFlags);
                }

                // Opacity is scaled to 0..255 and truncated, so 0.5 gives alpha 127.
                byte alpha = (byte)(opacity * 255);
                uint oldWinStyle = winStyle;

                if (alpha != 255)
                {
                    winStyle |= NativeConstants.WS_EX_LAYERED;
                }

                // A fully opaque window that was never layered is left alone; an already layered
                // window keeps the style and gets the new alpha, even 255.
                if (winStyle != oldWinStyle || (winStyle & NativeConstants.WS_EX_LAYERED) != 0)
                {
                    if (winStyle != oldWinStyle)
                    {
                        SafeNativeMethods.SetWindowLongW(form.Handle, NativeConstants.GWL_EXSTYLE, winStyle);
                    }

                    if ((winStyle & NativeConstants.WS_EX_LAYERED) != 0)
                    {
                        SafeNativeMethods.SetLayeredWindowAttributes(form.Handle, 0, alpha, NativeConstants.LWA_ALPHA);
                    }
                }

                // Only the handle reaches the native calls, so this keeps the form from being
                // collected before they finish.
                System.GC.KeepAlive(form);
            }
            else
            {
                form.Opacity = opacity;
            }
        }
    }
}
