using System.Windows;
using System.Windows.Forms.Integration;
using MineTro.Data.Styles;
using Style = MineTro.Data.Styles.Style;

namespace MineTro.GUI
{
    /// <summary>
    /// The shape style editor in WPF: a WindowsFormsHost over a StyleEditorView on the shape part
    /// of a new shape style each time the window shows it; when it is hidden again a changed style
    /// is saved among the custom styles.
    /// </summary>
    public class ShapeStyleEditor : WindowsFormsHost
    {
        private readonly StyleEditorView _view = new StyleEditorView();

        public ShapeStyleEditor()
        {
            Child = _view;
            IsVisibleChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                    _view.Edit<GraphicStylePart>(new Style { ID = System.Guid.NewGuid(), Name = "Shape Style" });
                else
                    _view.Save();
            };
        }
    }
}
