using System.Windows;
using System.Windows.Forms.Integration;
using MineTro.Data.Styles;
using Style = MineTro.Data.Styles.Style;

namespace MineTro.GUI
{
    /// <summary>
    /// The map style editor in WPF: a WindowsFormsHost over a StyleEditorView on the map part of
    /// NMStyle. The window shows it in place of the map viewer; when it is hidden again the edited
    /// style is saved.
    /// </summary>
    public class MapStyleEditor : WindowsFormsHost
    {
        private readonly StyleEditorView _view = new StyleEditorView();

        public MapStyleEditor()
        {
            Child = _view;
            IsVisibleChanged += (sender, e) =>
            {
                if (!(bool)e.NewValue)
                    _view.Save();
            };
        }

        public Style NMStyle
        {
            get { return _view.Style; }
            set { _view.Edit<MapStylePart>(value ?? new Style { ID = System.Guid.NewGuid(), Name = "Map Style" }); }
        }
    }
}
