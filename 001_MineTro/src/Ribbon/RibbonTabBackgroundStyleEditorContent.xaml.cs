/*
 * A ribbon panel for the background style editor that re-raises its button clicks as
 * ShowFormatBackground and CloseBackgroundEditor, with itself as the sender. Nothing happens if no
 * handler is subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MineTro.GUI;

namespace MineTro.Ribbon
{
    public partial class RibbonTabBackgroundStyleEditorContent : DevComponents.WpfRibbon.RibbonBarPanel
    {
        public RibbonTabBackgroundStyleEditorContent()
		{
			InitializeComponent();
		}
		public event EventHandler ShowFormatBackground;
		private void showFormatBackground(object sender, RoutedEventArgs e)
		{
			if (ShowFormatBackground!=null) ShowFormatBackground(this, EventArgs.Empty);
		}
		public event EventHandler CloseBackgroundEditor;
		private void buttonCloseMapStyle_Click(object sender, RoutedEventArgs e)
		{
			if (CloseBackgroundEditor!=null) CloseBackgroundEditor(this, EventArgs.Empty);
		}
    }
}
