/*
 * A popup toolbar button for choosing an outline numbering format. Its caption shows a
 * one-character sample of the current format. Its menu lists every OutlineFormat value, followed
 * by a delete entry and a delete-all entry. Choosing a format item sets OutlineFormat, which
 * updates the caption and raises OutlineFormatChanged only when the value really changes. The two
 * delete entries do nothing themselves and only raise DeleteClicked or DeleteAllClicked for the
 * host to handle.
 */
using System;
using MineTro.Data;
using DevComponents.DotNetBar;

namespace MineTro.Winforms
{
    public class OutlineFormatButton : PowerGui.DotNetBar.NMPopupButtonItem
    {
		public event EventHandler OutlineFormatChanged;

		public event EventHandler DeleteClicked;

		public event EventHandler DeleteAllClicked;

		private OutlineFormat _outlineFormat;
        public OutlineFormat OutlineFormat
        {
            get
            {
                return _outlineFormat;
            }
            set
            {
                // Assigning the current value again changes nothing and raises no event.
                if (_outlineFormat != value)
                {
                    _outlineFormat = value;
                    Text = GetTextForFormat(value);

                    if (OutlineFormatChanged != null)
                        OutlineFormatChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Maps each format to a sample of its second label; for example, Numeric gives "2" and
        /// UpperCaseRoman gives "I". A value not listed leaves the caption empty.
        /// </summary>
        private string GetTextForFormat(OutlineFormat format)
        {
            string text = "";

            switch (format)
            {
                case OutlineFormat.Numeric: text = "2"; break;
                case OutlineFormat.UpperCaseAlpha: text = "B"; break;
                case OutlineFormat.LowerCaseAlpha: text = "b"; break;
                case OutlineFormat.UpperCaseRoman: text = "I"; break;
                case OutlineFormat.LowerCaseRoman: text = "i"; break;
            }

            return text;
        }

        public OutlineFormatButton()
        {
            // set default text
            OutlineFormat = OutlineFormat.Numeric;
            // The setter above skips its work when Numeric equals the field's default value, so
            // the caption is also set directly here.
            Text = GetTextForFormat(OutlineFormat.Numeric);

            // configure button
            Style = eDotNetBarStyle.Office2007;
            PopupType = ePopupType.Menu;

            // Adds one menu item per enum value, in Enum.GetValues order, and each item is tagged
            // with its value.
            foreach (OutlineFormat format in Enum.GetValues(typeof(OutlineFormat)))
            {
                ButtonItem b = GetItemForFormat(format);
                b.Click += new EventHandler(item_Click);
                SubItems.Add(b);
            }

            var deleteItem = new ButtonItem();
            // The label reads as a dash followed by the localized word in parentheses.
            deleteItem.Text = string.Format("- ({0})", MsgStr.Delete);
            deleteItem.Click += new EventHandler(deleteItem_Click);
            SubItems.Add(deleteItem);

            var deleteAllItem = new ButtonItem();
            deleteAllItem.Text = string.Format("- ({0})", MsgStr.DeleteAll);
            deleteAllItem.Click += new EventHandler(deleteAllItems_Click);
            SubItems.Add(deleteAllItem);
        }

        void deleteAllItems_Click(object sender, EventArgs e)
        {
            if (DeleteAllClicked != null)
                DeleteAllClicked(this, EventArgs.Empty);
        }

        private ButtonItem GetItemForFormat(OutlineFormat format)
        {
            ButtonItem b = new ButtonItem();
            // The tag carries the format so that item_Click can read it back from the sender.
            b.Tag = format;

            switch (format)
            {
                case OutlineFormat.Numeric: b.Text = MsgStr.Numeric; break;
                case OutlineFormat.UpperCaseAlpha: b.Text = MsgStr.UpperCaseAlpha; break;
                case OutlineFormat.LowerCaseAlpha: b.Text = MsgStr.LowerCaseAlpha; break;
                case OutlineFormat.UpperCaseRoman: b.Text = MsgStr.UpperCaseRoman; break;
                case OutlineFormat.LowerCaseRoman:
                // Any value not matched falls through to the lower-case roman label, unlike
                // GetTextForFormat, which returns empty text.
                default: b.Text = MsgStr.LowerCaseRoman; break;
            }

            return b;
        }

        void item_Click(object sender, EventArgs e)
        {
            if (sender is ButtonItem)
            {
                ButtonItem item = sender as ButtonItem;

                // The exact type check ignores items whose tag is missing or not a format, and
                // only a tagged format item changes the selection.
                if (item.Tag != null && item.Tag.GetType() == typeof(OutlineFormat))
                    OutlineFormat = (OutlineFormat)item.Tag;
            }
        }

        void deleteItem_Click(object sender, EventArgs e)
        {
            if (DeleteClicked != null)
                DeleteClicked(this, EventArgs.Empty);
        }
    }
}
