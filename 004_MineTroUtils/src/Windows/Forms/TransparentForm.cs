/*
 * A form created with no window style bits and only the transparent and topmost extended styles.
 * It paints nothing and is shown without being activated.
 */
using System.Windows.Forms;

namespace MineTro.Utils.Windows.Forms
{
    public class TransparentForm : Form
    {
        const int WS_EX_TRANSPARENT = 0x00000020;
        const int WS_EX_TOPMOST = 0x00000008;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Clearing Style drops the caption, border and every other WS_ bit the base form
                // would set.
                cp.Style = 0;
                cp.ExStyle = WS_EX_TRANSPARENT | WS_EX_TOPMOST;
                return cp;
            }
        }

        /// <summary>
        /// Empty overrides mean nothing is drawn and the background is not erased.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// This hides Form.Show rather than overriding it, so a call made through a Form reference
        /// still runs the base Show.
        /// </summary>
        public new void Show()
        {
            MineTro.Utils.Win32.User32.ShowWindow(this.Handle, MineTro.Utils.Win32.WindowShowStyle.ShowNoActivate);
        }
    }
}
