/*
 * Code-behind for a ribbon bar panel whose content is defined in XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MineTro.GUI;
using MineTro.Wpf;

namespace MineTro.Ribbon {
    /// <summary>
    /// Interaction logic for RibbonTabViewContent.xaml
    /// </summary>

    public partial class RibbonTabViewContent : DevComponents.WpfRibbon.RibbonBarPanel {
        public RibbonTabViewContent() {
            InitializeComponent();
        }
    }
}
