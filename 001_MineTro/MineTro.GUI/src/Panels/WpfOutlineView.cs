using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using MineTro.Data;

namespace MineTro.GUI
{
    /// <summary>
    /// The outline in WPF: a WindowsFormsHost over an OutlineView of the bound Map. Nodes the user
    /// selects are selected in the window's map view of that map.
    /// </summary>
    public class WpfOutlineView : WindowsFormsHost
    {
        private readonly OutlineView _view = new OutlineView();

        public WpfOutlineView()
        {
            Child = _view;
            _view.SelectedBranchesChanged += (sender, e) =>
            {
                WpfNovaView mapView = FindMapView(Window.GetWindow(this));
                if (mapView == null)
                    return;
                NMGraphic[] graphics = new NMGraphic[e.Value.Length];
                for (int i = 0; i < graphics.Length; i++)
                    graphics[i] = e.Value[i].MainGraphic;
                mapView.MapUI.GraphicsSelection.SelectExclusive(graphics);
            };
        }

        public OutlineView View
        {
            get { return _view; }
        }

        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register("Map", typeof(NMMap), typeof(WpfOutlineView),
            new PropertyMetadata(null, (d, e) => ((WpfOutlineView)d)._view.Map = (NMMap)e.NewValue));

        public NMMap Map
        {
            get { return (NMMap)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        /// <summary>
        /// The map view under the element that shows this outline's map.
        /// </summary>
        private WpfNovaView FindMapView(DependencyObject element)
        {
            if (element == null || Map == null)
                return null;
            WpfNovaView view = element as WpfNovaView;
            if (view != null && view.Map == Map)
                return view;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                view = FindMapView(VisualTreeHelper.GetChild(element, i));
                if (view != null)
                    return view;
            }
            return null;
        }
    }
}
