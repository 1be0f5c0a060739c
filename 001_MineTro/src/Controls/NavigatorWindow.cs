/*
 * Keeps the window title in step with the map of the attached view. The Map property is bound to
 * this window's own View.Map, so replacing the view or its map fires OnMapChanged. That callback
 * moves the MapNameChanged subscription from the old map to the new one and rebuilds the title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.GUI;

namespace MineTro.Controls
{
    public partial class NavigatorWindow : Window
    {
        public NavigatorWindow()
        {
            InitializeComponent();

            // Bind our navigator to the map
            SetBinding(MapProperty, new System.Windows.Data.Binding { Source = this, Path = new PropertyPath("View.Map") });
        }

        /// <summary>
        /// Static entry point required by the dependency property system; it forwards the old and
        /// new values to the instance overload.
        /// </summary>
        private static void OnMapChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ((NavigatorWindow)target).OnMapChanged((NMMap)e.OldValue, (NMMap)e.NewValue);
        }

        private void OnMapChanged(NMMap oldmap, NMMap newmap)
        {
            // Unhook the old event handler.
            if (oldmap != null)
            {
                // Without this, a replaced map would keep rewriting this window's title when its
                // name changes.
                oldmap.MapNameChanged -= new EventHandler(map_MapNameChanged);
            }

            // Hook up the new event handler.
            if (newmap != null)
            {
                newmap.MapNameChanged += new EventHandler(map_MapNameChanged);
            }

            // Update the window title.
            map_MapNameChanged(null, null);
        }

        private void map_MapNameChanged(object sender, EventArgs e)
        {
            // Reads the Map property rather than the sender, so the direct call with null
            // arguments still works. With no map, the title is just the navigator caption.
            NMMap map = Map;
            string title = MsgStr.Navigator;
            if (map != null)
                title = title + " - " + map.UserName;
            Title = title;
        }

        public WpfNovaView View
        {
            get { return (WpfNovaView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }
        /// <summary>
        /// No change callback is registered here; map changes arrive only through the View.Map
        /// binding on MapProperty.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(WpfNovaView), typeof(NavigatorWindow), new UIPropertyMetadata((PropertyChangedCallback)null));

        public NMMap Map
        {
            get { return (NMMap)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }
        public static readonly DependencyProperty MapProperty = DependencyProperty.Register("Map", typeof(NMMap), typeof(NavigatorWindow), new UIPropertyMetadata(null, new PropertyChangedCallback(OnMapChanged)));
    }
}
