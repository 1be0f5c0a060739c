using System.Windows.Controls;

namespace MineTro.Panels
{
    /// <summary>
    /// The child numbering format dialog's content: the outline format editor, whose levels are
    /// those of the selected branch's children (Commands.SetupOutlineNumbering with the levels,
    /// which the format dialog hands on to the map viewer).
    /// </summary>
    public partial class OutlineNumberingFormat : UserControl
    {
        public OutlineNumberingFormat()
        {
            InitializeComponent();
        }
    }
}
