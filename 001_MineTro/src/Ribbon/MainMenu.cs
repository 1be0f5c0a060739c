using System.Windows;
using System.Windows.Controls;
namespace MineTro.Ribbon
{
    public partial class MainMenu : DevComponents.WpfRibbon.ApplicationMenu
    {
        public MainMenu()
        {
            // Loads the XAML that creates mruPanel and buttonNew.
            InitializeComponent();
        }
    }
}
