/*
 * A user control whose content and behavior come entirely from its markup; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace MineTro.Panels
{
    public partial class ShapeFormat : UserControl
    {
        public ShapeFormat()
        {
            InitializeComponent();
        }
    }
}
