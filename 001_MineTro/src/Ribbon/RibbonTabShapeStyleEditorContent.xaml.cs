/*
 * A ribbon panel that turns three button clicks into plain events: closing the shape style editor,
 * showing the child numbering format panel and opening the shape style dialog. Each handler raises
 * its event with the panel as sender and empty arguments, and does nothing when no handler is
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using DevComponents.WpfRibbon;

namespace MineTro.Ribbon
{
    public partial class RibbonTabShapeStyleEditorContent : RibbonBarPanel
    {
        public RibbonTabShapeStyleEditorContent()
        {
            InitializeComponent();
        }

        public event EventHandler CloseShapeStyleEditor;
        private void buttonCloseShapeStyle_Click(object sender, RoutedEventArgs e)
        {
            if (CloseShapeStyleEditor != null)
                CloseShapeStyleEditor(this, EventArgs.Empty);
        }

        public event EventHandler ShowChildNumberingFormatPanel;
        private void showChildNumberingFormatPanel(object sender, RoutedEventArgs e)
        {
            if (ShowChildNumberingFormatPanel != null)
                ShowChildNumberingFormatPanel(this, EventArgs.Empty);
        }

        public event EventHandler ShapeStyleDialog;
        private void shapeStyleDialog(object sender, RoutedEventArgs e)
        {
            if (ShapeStyleDialog != null)
                ShapeStyleDialog(this, EventArgs.Empty);
        }
    }
}
