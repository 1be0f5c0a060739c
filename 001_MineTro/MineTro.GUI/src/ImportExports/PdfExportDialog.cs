/*
 * Builds the PDF export dialog in code: a checked list with one entry per map of the document and
 * a background checkbox, all checked at first. documentMaps holds the maps in the same order as
 * the list's items. MapsToExport uses that order to turn the checked indices back into maps once
 * the dialog has closed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Asks which of the document's maps the PDF export writes, each on its own page, and whether
    /// their background goes with them.
    /// </summary>
    public class PdfExportDialog : Form
    {
        CheckedListBox maps;
        CheckBox background;
        /// <summary>
        /// This list runs parallel to maps.Items, so index i in both is the same map. The list
        /// shows only UserName, so two maps with the same name still stay distinct through this
        /// list.
        /// </summary>
        List<NMMap> documentMaps = new List<NMMap>();

        public PdfExportDialog(NMMapsDoc doc)
        {
            Text = "PDF Export";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 240);

            maps = new CheckedListBox();
            maps.Name = "maps";
            // A single click toggles the check mark, instead of a first click that only selects
            // the item.
            maps.CheckOnClick = true;
            maps.SetBounds(8, 8, 284, 164);
            // Every map is checked at first.
            foreach (NMMap map in doc.Maps)
            {
                documentMaps.Add(map);
                maps.Items.Add(map.UserName, true);
            }

            background = new CheckBox();
            background.Name = "background";
            background.Text = "Export map background";
            background.Checked = true;
            background.SetBounds(8, 180, 284, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(136, 208, 75, 24);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(217, 208, 75, 24);

            Controls.AddRange(new Control[] { maps, background, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The checked maps, in the document's order.</summary>
        public NMMap[] MapsToExport
        {
            get
            {
                List<NMMap> checkedMaps = new List<NMMap>();
                // The loop goes over documentMaps by index and relies on the item order set in the
                // constructor. A document with no maps, or with nothing checked, gives an empty
                // array, not null.
                for (int i = 0; i < documentMaps.Count; i++)
                    if (maps.GetItemChecked(i))
                        checkedMaps.Add(documentMaps[i]);
                return checkedMaps.ToArray();
            }
        }

        public bool ExportMapBackground
        {
            get { return background.Checked; }
        }
    }
}
