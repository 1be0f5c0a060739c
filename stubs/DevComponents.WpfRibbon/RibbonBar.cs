// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// RibbonBar: a titled group of controls on a tab, with a dialog launcher button beside its title.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WpfRibbon
{
	/// <summary>
	/// Shows its items in a row above its Header. The launcher button (template part
	/// PART_LaunchDialog) raises LaunchDialog, which asks for the bar's full dialog.
	/// </summary>
	[TemplatePart(Name = "PART_LaunchDialog", Type = typeof(ButtonBase))]
	public class RibbonBar : HeaderedItemsControl
	{
		static RibbonBar()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonBar), new FrameworkPropertyMetadata(typeof(RibbonBar)));
		}

		public static readonly RoutedEvent LaunchDialogEvent =
			EventManager.RegisterRoutedEvent("LaunchDialog", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RibbonBar));

		public event RoutedEventHandler LaunchDialog
		{
			add { AddHandler(LaunchDialogEvent, value); }
			remove { RemoveHandler(LaunchDialogEvent, value); }
		}

		ButtonBase launcher;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (launcher != null)
				launcher.Click -= launcher_Click;
			launcher = GetTemplateChild("PART_LaunchDialog") as ButtonBase;
			if (launcher != null)
				launcher.Click += launcher_Click;
		}

		void launcher_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			RaiseEvent(new RoutedEventArgs(LaunchDialogEvent, this));
		}
	}
}
