using System;
using System.Windows.Controls;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// The text box of the find window's search term.
    /// </summary>
    public class InfoTextBox : TextBox
    {
    }
}
