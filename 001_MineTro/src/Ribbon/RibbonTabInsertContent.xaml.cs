using DevComponents.WpfRibbon;

namespace MineTro.Ribbon
{
    /// <summary>
    /// The Insert tab: the insert bar for branches, and new maps in the document.
    /// </summary>
    public partial class RibbonTabInsertContent : RibbonBarPanel
    {
        public RibbonTabInsertContent()
        {
            InitializeComponent();
        }
    }
}
