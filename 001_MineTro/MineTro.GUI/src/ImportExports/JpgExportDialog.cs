/*
 * Builds the JPEG export dialog in code: a zoomed preview and a quality spinner seeded from
 * ImportExportSettings.Shared. ShowImage puts the image in the preview and shows the dialog
 * modally. Only OK writes the spinner's value back to the settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Shows the map image to export as JPEG and asks for the quality; the quality chosen is kept
    /// in ImportExportSettings.Shared.JpgExportQuality.
    /// </summary>
    public class JpgExportDialog : Form
    {
        PictureBox preview;
        NumericUpDown quality;

        public JpgExportDialog()
        {
            Text = "JPEG Export";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 340);

            preview = new PictureBox();
            preview.SizeMode = PictureBoxSizeMode.Zoom;
            preview.BorderStyle = BorderStyle.FixedSingle;
            preview.SetBounds(8, 8, 384, 288);

            Label label = new Label();
            label.Text = "Quality (1-100):";
            label.SetBounds(8, 310, 100, 20);

            quality = new NumericUpDown();
            quality.Name = "quality";
            quality.Minimum = 1;
            quality.Maximum = 100;
            // The stored value is clamped to 1–100 first, because NumericUpDown.Value throws
            // outside Minimum..Maximum. For example, a stored 0 shows as 1 and a stored 250 shows
            // as 100.
            quality.Value = Math.Max(1, Math.Min(100, ImportExportSettings.Shared.JpgExportQuality));
            quality.SetBounds(110, 308, 60, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(236, 306, 75, 24);
            // The value is saved in the Click handler. Enter also saves, since the AcceptButton is
            // clicked. Cancel, Escape or closing the window leaves the stored quality unchanged.
            ok.Click += delegate { ImportExportSettings.Shared.JpgExportQuality = (int)quality.Value; };

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(317, 306, 75, 24);

            Controls.AddRange(new Control[] { preview, label, quality, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Shows image and returns how the dialog was closed; OK keeps the quality chosen.
        /// </summary>
        public DialogResult ShowImage(Image image)
        {
            // The preview only displays the image and nothing here disposes it, so the caller
            // still owns it.
            preview.Image = image;
            return ShowDialog();
        }
    }
}
