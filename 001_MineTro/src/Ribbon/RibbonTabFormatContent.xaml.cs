/*
 * A ribbon panel for the format tab that re-raises its button clicks as the
 * ShowChildNumberingFormatPanel and ShowShapeStyleDialog events. A click with no subscriber does
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DevComponents.WpfRibbon;

using MineTro.Wpf;

namespace MineTro.Ribbon
{
    public partial class RibbonTabFormatContent : RibbonBarPanel
    {
        public RibbonTabFormatContent()
		{
			InitializeComponent();
		}
		public event EventHandler ShowChildNumberingFormatPanel;
		public event EventHandler ShowShapeStyleDialog;
		private void showChildNumberingFormatPanel(object sender, RoutedEventArgs e)
		{
			if (ShowChildNumberingFormatPanel!=null) ShowChildNumberingFormatPanel(this, EventArgs.Empty);
		}
		private void shapeStyleDialog(object sender, RoutedEventArgs e)
		{
			if (ShowShapeStyleDialog!=null) ShowShapeStyleDialog(this, EventArgs.Empty);
		}
    }
}
