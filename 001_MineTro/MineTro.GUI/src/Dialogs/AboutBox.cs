/*
 * Builds the About dialog in code with a fixed pixel layout: three labels filled from AppInfo and
 * a single OK button.
 */
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils;

namespace MineTro.GUI.Dialogs
{
    /// <summary>
    /// The About dialog: the program's name, version and copyright, read from the entry
    /// assembly's attributes.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About " + AppInfo.AssemblyTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 150);

            // The title uses the form's own font family at 12 points bold. Each label is 336
            // pixels wide, which is the 360-pixel client width less a 12-pixel margin on each
            // side.
            Label name = new Label { Text = AppInfo.AssemblyTitle, Font = new Font(Font.FontFamily, 12f, FontStyle.Bold), Bounds = new Rectangle(12, 12, 336, 24) };
            Label version = new Label { Text = "Version " + AppInfo.AssemblyVersion, Bounds = new Rectangle(12, 44, 336, 20) };
            Label copyright = new Label { Text = AppInfo.AssemblyCopyright, Bounds = new Rectangle(12, 68, 336, 20) };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(273, 112, 75, 26) };
            Controls.AddRange(new Control[] { name, version, copyright, ok });
            AcceptButton = ok;
            // OK is both the accept and the cancel button, so Enter and Escape each close the
            // dialog with DialogResult.OK.
            CancelButton = ok;
        }
    }
}
