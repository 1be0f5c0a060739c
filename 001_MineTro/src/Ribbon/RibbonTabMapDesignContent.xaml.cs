/*
 * Turns three ribbon clicks into public EventHandler events for the host to act on. Each private
 * handler takes the routed click and raises its matching event, passing this panel as sender and
 * empty arguments, so subscribers never see the routed event details.
 */
using System;
using System.Windows;
using DevComponents.WpfRibbon;
using MineTro.Utils;

namespace MineTro.Ribbon
{
	/// <summary>
	/// Interaction logic for RibbonTabMapDesignContent.xaml
	/// </summary>
	public partial class RibbonTabMapDesignContent : RibbonBarPanel
	{
		public RibbonTabMapDesignContent()
		{
			this.InitializeComponent();
		}

		public event EventHandler ShowFormatBackground;
		private void showFormatBackground(object sender, RoutedEventArgs e)
		{
			// The null check skips raising when nothing has subscribed; invoking a null delegate
			// would throw NullReferenceException.
			if (ShowFormatBackground != null)
				ShowFormatBackground(this, EventArgs.Empty);
		}

		public event EventHandler ShowColorModeDialog;
		private void colorModeDialog(object sender, RoutedEventArgs e)
		{
			if (ShowColorModeDialog != null)
				ShowColorModeDialog(this, EventArgs.Empty);
		}

		public event EventHandler ConfigureLayout;
		private void configureLayout(object sender, RoutedEventArgs e)
		{
			if (ConfigureLayout != null)
				ConfigureLayout(this, EventArgs.Empty);
		}
	}



}
