using System;
using System.Windows.Forms;
using MineTro.Data;
using NRichEdit;
using PowerGui.Text;

namespace MineTro.GUI
{
    /// <summary>
    /// The notes panel's editor: NRichEdit's UserTextView on the note of one branch. The text is
    /// the note's own document, so every edit goes through the model and its undo manager. A
    /// branch without a note gets one when the first character is typed, as one undo step.
    /// </summary>
    public class BranchNotesView : UserControl
    {
        private readonly UserTextView _editor;
        private NMMapBranch _branch;
        private NMAttachedText _note;

        public BranchNotesView()
        {
            _editor = new UserTextView();
            _editor.TopLevel = false;
            _editor.FormBorderStyle = FormBorderStyle.None;
            _editor.Dock = DockStyle.Fill;
            Controls.Add(_editor);
            _editor.Show();
            Enabled = false;
        }

        public TextView TextView
        {
            get { return _editor.TextView; }
        }

        public NMMapBranch Branch
        {
            get { return _branch; }
            set
            {
                if (_branch == value)
                    return;
                if (_note != null)
                    _note.Text.Text.DocumentChanged -= Note_DocumentChanged;
                _branch = value;
                // A detached note (no branch) records no undo until it is added.
                _note = value == null ? null : value.BranchNotes.Count > 0 ? value.BranchNotes[0] : new NMAttachedText();
                if (_note != null && _note.Branch == null)
                    _note.Text.Text.DocumentChanged += Note_DocumentChanged;
                TextView.Document = _note != null ? _note.Text.Text : new Document();
                Enabled = value != null;
            }
        }

        private void Note_DocumentChanged(object sender, DocumentEventArgs e)
        {
            _note.Text.Text.DocumentChanged -= Note_DocumentChanged;
            if (_branch != null && _note.Branch == null)
                _branch.BranchNotes.Add(_note);
        }

        /// <summary>
        /// Shows the note of that branch and selects the given range of its text.
        /// </summary>
        public void Select(NMAttachedText note, int start, int length)
        {
            Branch = note.Branch;
            if (note != _note)
            {
                _note = note;
                TextView.Document = note.Text.Text;
            }
            TextView.Select(start, length);
        }
    }
}
