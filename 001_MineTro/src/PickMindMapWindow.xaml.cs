/*
 * A dialog window that offers a collection of maps and reports the one the user picked. Callers
 * set Maps before showing it and read SelectedMap afterwards. The click handler takes the list box
 * selection if it is a map, otherwise the first map in Maps, and then closes with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using MineTro.Wpf.Controls;
using MineTro.Data;


namespace MineTro
{
    public partial class PickMindMapWindow : Window
    {
        /// <summary>
        /// Default value is null, so code reading Maps must handle an unset collection.
        /// </summary>
        public static readonly DependencyProperty MapsProperty = DependencyProperty.Register("Maps",
                                                                                             typeof(IEnumerable<NMMap>),
                                                                                             typeof(PickMindMapWindow),
                                                                                             new UIPropertyMetadata(null));

        public NMMap SelectedMap { get; private set; }        

        public IEnumerable<NMMap> Maps
        {
            get
            {
                return (IEnumerable<NMMap>)GetValue(MapsProperty);
            }
            set
            {
                SetValue(MapsProperty, value);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so that neither a map from an earlier click nor an empty or missing
            // Maps leaves an older value behind.
            SelectedMap = null;
            if (listBoxMaps.SelectedValue is NMMap)
            {
                SelectedMap = listBoxMaps.SelectedValue as NMMap;
            }
            else if (Maps != null)
            {
                // The loop stops after one pass and keeps only the first map; an empty collection
                // leaves SelectedMap null.
                foreach (NMMap temp in Maps)
                {
                    SelectedMap = temp;
                    break;
                }
            }
            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true, even when SelectedMap is null.
            this.DialogResult = true;
        }
    }
}

namespace MineTro
{
    public partial class PickMindMapWindow
    {
        public PickMindMapWindow()
        {
            InitializeComponent();
        }
    }
}
