/*
 * Lists tutorial titles and shows the selected tutorial's description below the list. Open is
 * enabled only when the selected tutorial has a non-empty Url. A double click or Open launches
 * that Url in the web browser. Setting Data refills the list and selects the first entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils;

namespace MineTro.GUI.Tutor
{
    /// <summary>
    /// The list of tutorials with the description of the selected one; a double click or Open
    /// shows the chosen tutorial's page in the web browser.
    /// </summary>
    public class TutorControl : UserControl
    {
        readonly ListBox _list = new ListBox();
        readonly Label _description = new Label();
        readonly Button _open = new Button();
        TutorialData[] _data;

        public TutorControl()
        {
            _list.Dock = DockStyle.Fill;
            _list.IntegralHeight = false;
            _list.SelectedIndexChanged += delegate { ShowDescription(); };
            _list.DoubleClick += delegate { OpenSelected(); };
            _description.Dock = DockStyle.Bottom;
            _description.Height = 60;
            _description.Padding = new Padding(4);
            _open.Text = "Open";
            _open.Dock = DockStyle.Bottom;
            _open.Click += delegate { OpenSelected(); };
            // Docked controls are laid out in reverse order of addition. _open therefore takes the
            // bottom edge, _description sits above it, and the list fills the rest.
            Controls.Add(_list);
            Controls.Add(_description);
            Controls.Add(_open);
            Size = new Size(320, 400);
        }

        /// <summary>
        /// The tutorials to list; null lists none.
        /// </summary>
        public TutorialData[] Data
        {
            get { return _data; }
            set
            {
                // Null becomes an empty array, so the loop and Selected never touch a null array.
                _data = value ?? new TutorialData[0];
                _list.Items.Clear();
                foreach (TutorialData tutorial in _data)
                    _list.Items.Add(tutorial.Title ?? "");
                // After Clear the index is -1, so selecting 0 raises SelectedIndexChanged. The
                // explicit call below covers an empty list, where no event fires and the old
                // description must be cleared.
                if (_data.Length > 0)
                    _list.SelectedIndex = 0;
                ShowDescription();
            }
        }

        TutorialData Selected
        {
            // List indexes map straight onto _data because every tutorial adds exactly one item,
            // in order, with a null title as "".
            get { return _list.SelectedIndex < 0 ? null : _data[_list.SelectedIndex]; }
        }

        void ShowDescription()
        {
            _description.Text = Selected == null ? "" : Selected.Description;
            // Uses the same test as OpenSelected, so a double click on a row without a Url does
            // nothing.
            _open.Enabled = Selected != null && !string.IsNullOrEmpty(Selected.Url);
        }

        void OpenSelected()
        {
            if (Selected != null && !string.IsNullOrEmpty(Selected.Url))
                Shell.OpenWebBrowser(Selected.Url);
        }
    }
}
