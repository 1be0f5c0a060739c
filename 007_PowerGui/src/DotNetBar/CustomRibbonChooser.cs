using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.DotNetBar {
    /// <summary>
    /// Design-time dialog that lists RibbonPanel types for a new custom tab.
    /// </summary>
    public class CustomRibbonChooser : Form {
        ListBox list = new ListBox();

        public CustomRibbonChooser() {
            Text = "Create Custom Tab";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(300, 240);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 208) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(216, 208) };
            list.Bounds = new Rectangle(8, 8, 284, 192);
            list.DisplayMember = "FullName";
            list.DoubleClick += delegate { if (list.SelectedItem != null) DialogResult = DialogResult.OK; };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { list, ok, cancel });
        }

        /// <summary>
        /// Shows the types and returns the one picked, or null when the dialog is cancelled or
        /// nothing is picked.
        /// </summary>
        public Type SelectType(Type[] types) {
            list.Items.Clear();
            list.Items.AddRange(types);
            if (types.Length > 0)
                list.SelectedIndex = 0;
            if (ShowDialog() != DialogResult.OK)
                return null;
            return list.SelectedItem as Type;
        }
    }
}
