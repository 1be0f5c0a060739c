/*
 * A drop-down button whose content comes entirely from the markup that InitializeComponent loads.
 */
using System.Windows;
using System.Windows.Controls;
using MineTro.Wpf.Controls;


namespace MineTro.Ribbon
{
    public partial class ShapeEffectsDropDown : NMButtonDropDown
    {
        public ShapeEffectsDropDown()
        {
            InitializeComponent();
        }
    }
}
