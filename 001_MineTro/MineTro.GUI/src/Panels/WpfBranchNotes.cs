using System.Windows;
using System.Windows.Forms.Integration;
using MineTro.Data;
using MineTro.Search;

namespace MineTro.GUI
{
    /// <summary>
    /// The notes panel in WPF: a WindowsFormsHost over a BranchNotesView, made when the panel is
    /// first shown, editing the note of the bound Branch (the window's selected branch).
    /// </summary>
    public class WpfBranchNotes : WindowsFormsHost, ISearchResultNavigator
    {
        private BranchNotesView _view;

        public static readonly DependencyProperty BranchProperty =
            DependencyProperty.Register("Branch", typeof(NMMapBranch), typeof(WpfBranchNotes),
            new PropertyMetadata(null, OnBranchChanged));

        public NMMapBranch Branch
        {
            get { return (NMMapBranch)GetValue(BranchProperty); }
            set { SetValue(BranchProperty, value); }
        }

        private static void OnBranchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WpfBranchNotes notes = (WpfBranchNotes)d;
            if (notes._view != null)
                notes._view.Branch = (NMMapBranch)e.NewValue;
        }

        public bool IsContentInitialized
        {
            get { return _view != null; }
        }

        public void InitializeContent()
        {
            if (_view != null)
                return;
            _view = new BranchNotesView();
            _view.Branch = Branch;
            Child = _view;
        }

        /// <summary>
        /// A match in a note (the chunks after the branch's text) of a branch of the document
        /// shown.
        /// </summary>
        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            NMMapBranch branch = obj == null ? null : obj.SourceObject as NMMapBranch;
            if (branch == null || obj.ChunkIndex < 1 || obj.ChunkIndex > branch.BranchNotes.Count)
                return false;
            return Branch != null && branch.Map != null && Branch.Map != null && branch.Map.Document == Branch.Map.Document;
        }

        public void NavigateTo(SearchResultDescriptor obj)
        {
            if (!CanNavigateTo(obj))
                return;
            InitializeContent();
            NMMapBranch branch = (NMMapBranch)obj.SourceObject;
            _view.Select(branch.BranchNotes[obj.ChunkIndex - 1], obj.Offset, obj.Length);
        }
    }
}
