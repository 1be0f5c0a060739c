/*
 * Hosts a Windows Forms ScreenwritingView in WPF, built together with the panel, and passes each
 * new value of the Branch dependency property straight on to that view.
 */
using System.Windows;
using System.Windows.Forms.Integration;
using MineTro.Data;

namespace MineTro.GUI
{
    /// <summary>
    /// The screenwriting panel in WPF: a WindowsFormsHost over a ScreenwritingView editing the
    /// bound Branch's script.
    /// </summary>
    public class WpfScreenwritingPanel : WindowsFormsHost
    {
        private readonly ScreenwritingView _view = new ScreenwritingView();

        public WpfScreenwritingPanel()
        {
            Child = _view;
        }

        public static readonly DependencyProperty BranchProperty =
            DependencyProperty.Register("Branch", typeof(NMMapBranch), typeof(WpfScreenwritingPanel),
            new PropertyMetadata(null, (d, e) => ((WpfScreenwritingPanel)d)._view.Branch = (NMMapBranch)e.NewValue));

        public NMMapBranch Branch
        {
            get { return (NMMapBranch)GetValue(BranchProperty); }
            set { SetValue(BranchProperty, value); }
        }
    }
}
