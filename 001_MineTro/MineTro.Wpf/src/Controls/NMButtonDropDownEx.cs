using System;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A ribbon button that stands for one choice among its items (a numbering level choosing its
    /// format): a click drops the choices down; the items reach it as their Parent.
    /// </summary>
    public class NMButtonDropDownEx : NMButtonDropDown
    {
    }
}
