using System.Windows.Forms;
using MineTro.Utils.Drawing;
using MineTro.Utils;

namespace PowerGui.Controls
{
    /// <summary>
    /// Control for editing a color through its numeric and hex values.
    /// </summary>
    public partial class NumericColorEditor : UserControl
    {

    }
}
