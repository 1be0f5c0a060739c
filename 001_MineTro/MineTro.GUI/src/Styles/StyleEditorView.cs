using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Data.Styles;
using Style = MineTro.Data.Styles.Style;

namespace MineTro.GUI
{
    /// <summary>
    /// The style editors' core: one part of a style in a property grid, beside a preview of a
    /// small sample map drawn by the map view with the style applied. A built-in style is edited
    /// as a custom copy; Save keeps a changed style among the custom styles.
    /// </summary>
    public class StyleEditorView : UserControl
    {
        private readonly PropertyGrid _properties = new PropertyGrid();
        private readonly NovaView _preview = new NovaView();
        private readonly NMMapsDoc _sample;
        private Style _style;
        private bool _changed;

        public StyleEditorView()
        {
            _properties.Dock = DockStyle.Left;
            _properties.Width = 280;
            _properties.PropertyValueChanged += (sender, e) =>
            {
                _changed = true;
                UpdatePreview();
            };
            _preview.Dock = DockStyle.Fill;
            Controls.Add(_preview);
            Controls.Add(_properties);

            _sample = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch root = _sample.Maps[0].Root;
            for (int i = 1; i <= 3; i++)
                root.CreateChild(GRAPHIC_CLASS.RECTANGLE).EnclosedTextArea.Text.String = "Branch " + i;
            _sample.UndoManager.Clear();
            _preview.Map = _sample.Maps[0];
        }

        public Style Style
        {
            get { return _style; }
        }

        /// <summary>
        /// Starts editing the part of that kind of the style.
        /// </summary>
        public void Edit<T>(Style style) where T : StylePart
        {
            _changed = false;
            _style = style;
            if (_style != null && ThemeStyleProvider.IsStyleReadonly(_style.ID))
                _style = ThemeStyleProvider.CreateCustomCopy(_style);
            _properties.SelectedObject = _style != null ? _style.GetPart<T>() : null;
            UpdatePreview();
        }

        /// <summary>
        /// The sample map as it was, then with the style.
        /// </summary>
        private void UpdatePreview()
        {
            while (_sample.UndoManager.CanUndo)
                _sample.UndoManager.Undo();
            _sample.UndoManager.Clear();
            if (_style != null)
            {
                NMMap map = _sample.Maps[0];
                List<object> targets = new List<object> { map };
                targets.AddRange(map.AllBranches());
                ((IApplyable)_style).ApplyStyle(targets);
            }
            _preview.Invalidate();
        }

        /// <summary>
        /// A style changed in the editor is saved among the custom styles.
        /// </summary>
        public void Save()
        {
            if (_style != null && _changed)
                ThemeStyleProvider.SaveStyle(_style);
            _changed = false;
        }
    }
}
