/*
 * Binds one branch's screenplay document to a text view, a style drop-down and a print check box.
 * The _updating flag separates changes made by code from changes made by the user. Setting Branch
 * moves the ScreenwriterTextChanged handler and calls ShowBranch, which loads the document and
 * check box, then matches the drop-down to the caret's line. Moving the caret updates the
 * drop-down, choosing a style applies it to the selection, and ticking the box sets the branch's
 * print flag.
 */
using System;
using System.Windows.Forms;
using MineTro.Data;
using PowerGui.Text;

namespace MineTro.GUI
{
    /// <summary>
    /// The screenwriting panel's editor: a branch's ScreenwriterText in PowerGui's TextView, a
    /// choice of screenplay style for the selected lines (a line typed into keeps its line's
    /// style) and whether the branch's script is printed. Edits go through the branch's text, so
    /// they are undone through the document.
    /// </summary>
    public class ScreenwritingView : UserControl
    {
        private readonly TextView _textView = new TextView();
        private readonly ComboBox _style = new ComboBox();
        private readonly CheckBox _print = new CheckBox();
        private NMMapBranch _branch;
        private bool _updating;

        public ScreenwritingView()
        {
            _style.DropDownStyle = ComboBoxStyle.DropDownList;
            // Undefined is left out of the list; a line without a style shows as no selection
            // instead.
            foreach (ScreenWriterXml.SWStyle style in Enum.GetValues(typeof(ScreenWriterXml.SWStyle)))
                if (style != ScreenWriterXml.SWStyle.Undefined)
                    _style.Items.Add(style);
            _style.Dock = DockStyle.Top;
            _style.SelectedIndexChanged += Style_SelectedIndexChanged;
            _print.Text = "Print";
            _print.Dock = DockStyle.Top;
            _print.CheckedChanged += Print_CheckedChanged;
            _textView.Dock = DockStyle.Fill;
            _textView.SelectionChanged += TextView_SelectionChanged;
            // Controls added later dock first, so the style list sits at the top, the check box
            // below it, and the text fills the rest.
            Controls.Add(_textView);
            Controls.Add(_print);
            Controls.Add(_style);
            Enabled = false;
        }

        public TextView TextView
        {
            get { return _textView; }
        }

        public NMMapBranch Branch
        {
            get { return _branch; }
            set
            {
                if (_branch == value)
                    return;
                if (_branch != null)
                    _branch.ScreenwriterTextChanged -= Branch_ScreenwriterTextChanged;
                _branch = value;
                if (_branch != null)
                    _branch.ScreenwriterTextChanged += Branch_ScreenwriterTextChanged;
                ShowBranch();
            }
        }

        private void ShowBranch()
        {
            // Keeps setting the check box from being written back into the branch as if the user
            // had clicked it.
            _updating = true;
            try
            {
                _textView.Document = _branch != null ? _branch.ScreenwriterText.Text : new Document();
                _print.Checked = _branch != null && _branch.PrintScreenWriterText;
                Enabled = _branch != null;
            }
            finally
            {
                _updating = false;
            }
            // Called after the flag is cleared, because that handler sets and clears the flag
            // itself while it picks the style.
            TextView_SelectionChanged(this, EventArgs.Empty);
        }

        private void Style_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores choices made by TextView_SelectionChanged and a cleared choice (null item).
            if (_updating || _branch == null || !(_style.SelectedItem is ScreenWriterXml.SWStyle))
                return;
            Document doc = _branch.ScreenwriterText.Text;
            ScreenWriterXml.SWStyle style = (ScreenWriterXml.SWStyle)_style.SelectedItem;
            int line = doc.Text.GetLineIndex(_textView.SelectionStart);
            // With nothing selected, a style equal to the caret line's current style is not
            // applied again, so no needless edit enters the document. With a selection, the style
            // is always applied, since the selected lines may differ from the first.
            if (ScreenWriterXml.GetStyle(doc, line) != style || _textView.SelectionLength > 0)
                ScreenWriterXml.SetStyle(doc, _textView.SelectionStart, _textView.SelectionLength, style);
        }

        private void TextView_SelectionChanged(object sender, EventArgs e)
        {
            if (_branch == null)
                return;
            Document doc = _branch.ScreenwriterText.Text;
            _updating = true;
            try
            {
                // The drop-down follows the line that holds the start of the selection.
                ScreenWriterXml.SWStyle style = ScreenWriterXml.GetStyle(doc, doc.Text.GetLineIndex(_textView.SelectionStart));
                _style.SelectedItem = style == ScreenWriterXml.SWStyle.Undefined ? (object)null : style;
            }
            finally
            {
                _updating = false;
            }
        }

        private void Print_CheckedChanged(object sender, EventArgs e)
        {
            // Only user clicks reach the branch; ShowBranch's own assignment is filtered out by
            // _updating.
            if (!_updating && _branch != null)
                _branch.PrintScreenWriterText = _print.Checked;
        }

        /// <summary>
        /// An undo that puts back another text object shows that one.
        /// </summary>
        private void Branch_ScreenwriterTextChanged(object sender, MineTro.Utils.GenericEventArgs<NMRichText> e)
        {
            // Reloads only when the branch now holds a different document from the one shown;
            // edits inside the same document need no reload.
            if (_branch != null && _textView.Document != _branch.ScreenwriterText.Text)
                ShowBranch();
        }
    }
}
