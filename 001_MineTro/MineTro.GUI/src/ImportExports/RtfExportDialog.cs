/*
 * Builds the RTF export options dialog in code, with one checkbox per TX_INCL flag taken from the
 * parallel arrays flags and labels. The form's height and the button positions follow from how
 * many options there are. The TX_INCL property ORs together the flags whose boxes are checked, and
 * RtfExports.ToRtf turns that value into text export options.
 */
using System.Drawing;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Asks what the RTF export includes: branch text, notes, attached text, screenplay text and
    /// hidden branches.
    /// </summary>
    public class RtfExportDialog : Form
    {
        /// <summary>
        /// flags and labels are parallel arrays: labels[i] is the caption for flags[i]. They must
        /// change together and keep the same length.
        /// </summary>
        static readonly TX_INCL[] flags = { TX_INCL.BR_TEXT, TX_INCL.LONG_TEXT, TX_INCL.ATTACHED_GR_TEXT, TX_INCL.SW_SCRIPT, TX_INCL.HIDDEN };
        static readonly string[] labels = { "Branch text", "Notes", "Attached text", "Screenplay text", "Hidden branches" };

        CheckBox[] checks = new CheckBox[flags.Length];

        public RtfExportDialog()
        {
            Text = "RTF Export";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The height is 40 plus 24 per option. With 5 options that is 160, which puts the last
            // checkbox at y 104 and the buttons at y 130.
            ClientSize = new Size(240, 40 + flags.Length * 24);

            for (int i = 0; i < flags.Length; i++)
            {
                checks[i] = new CheckBox();
                // Each checkbox is named after its flag, for example "BR_TEXT", so its name does
                // not depend on the caption.
                checks[i].Name = flags[i].ToString();
                checks[i].Text = labels[i];
                // The text export's own defaults: branch text, notes and attached text.
                checks[i].Checked = (flags[i] & (TX_INCL.BR_TEXT | TX_INCL.LONG_TEXT | TX_INCL.ATTACHED_GR_TEXT)) != 0;
                checks[i].SetBounds(8, 8 + i * 24, 224, 20);
                Controls.Add(checks[i]);
            }

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(76, ClientSize.Height - 30, 75, 24);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(157, ClientSize.Height - 30, 75, 24);

            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The parts the export includes, as checked.</summary>
        public TX_INCL TX_INCL
        {
            get
            {
                // The result starts from None, so with nothing checked the property returns None.
                // For example, checking Branch text and Hidden branches gives BR_TEXT | HIDDEN.
                TX_INCL include = TX_INCL.None;
                for (int i = 0; i < flags.Length; i++)
                    if (checks[i].Checked)
                        include |= flags[i];
                return include;
            }
        }
    }
}
