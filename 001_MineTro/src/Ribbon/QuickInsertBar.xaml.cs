using System.Windows;
using DevComponents.WpfRibbon;
using MineTro.Controls;
using MineTro.GUI;

namespace MineTro.Ribbon
{
    /// <summary>
    /// The insert bar: adds a child or a sibling to the selected branch of the window's map view,
    /// through the view's own operations, and starts editing the new branch's text.
    /// </summary>
    public partial class QuickInsertBar : RibbonBar
    {
        public QuickInsertBar()
        {
            InitializeComponent();
        }

        private MapsDocViewer DocViewer
        {
            get
            {
                DocumentWindow window = Window.GetWindow(this) as DocumentWindow;
                return window == null ? null : window.docViewer;
            }
        }

        private void buttonInsertChild_Click(object sender, RoutedEventArgs e)
        {
            MapsDocViewer viewer = DocViewer;
            WpfNovaView view = viewer == null ? null : viewer.SelectedView;
            if (view != null && view.View.InsertChild() != null)
                viewer.StartEditing();
        }

        private void buttonInsertSibling_Click(object sender, RoutedEventArgs e)
        {
            MapsDocViewer viewer = DocViewer;
            WpfNovaView view = viewer == null ? null : viewer.SelectedView;
            if (view != null && view.View.InsertSibling() != null)
                viewer.StartEditing();
        }
    }
}
