/*
 * A drop-down button whose content is defined in markup; the code-behind only loads that markup.
 */
using System.Windows;
using System.Windows.Resources;
using MineTro.Wpf.Controls;

namespace MineTro.Ribbon
{
    public partial class ShapeOutlineDropDown : NMButtonDropDown
    {
        public ShapeOutlineDropDown()
        {
            InitializeComponent();
        }
    }
}
