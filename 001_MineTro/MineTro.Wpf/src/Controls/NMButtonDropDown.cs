using System;
using DevComponents.WpfRibbon;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// The application's ribbon button: Header, Click, Checked and IsChecked, its items dropped
    /// down in a popup, as the ribbon's ButtonDropDown has them.
    /// </summary>
    public class NMButtonDropDown : ButtonDropDown
    {
    }
}
