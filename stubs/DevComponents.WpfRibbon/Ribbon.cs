// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// Ribbon: a row of RibbonTabs with the selected tab's content below, the application menu left of the tabs.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevComponents.WpfRibbon
{
	/// <summary>
	/// Selects one of its RibbonTabs and shows that tab's content. Minimized, only the tab row and
	/// the application menu stay.
	/// </summary>
	public class Ribbon : TabControl
	{
		static Ribbon()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
			// Like a toolbar, the ribbon is a focus scope: the commands of its controls go to the
			// element that has the window's focus (the map view), not to the control clicked.
			FocusManager.IsFocusScopeProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(true));
		}

		readonly Collection<ContextGroup> contextGroups = new Collection<ContextGroup>();

		public static readonly DependencyProperty ApplicationMenuProperty =
			DependencyProperty.Register("ApplicationMenu", typeof(ApplicationMenu), typeof(Ribbon),
				new PropertyMetadata(null, OnApplicationMenuChanged));

		/// <summary>The menu shown at the start of the tab row.</summary>
		public ApplicationMenu ApplicationMenu
		{
			get { return (ApplicationMenu)GetValue(ApplicationMenuProperty); }
			set { SetValue(ApplicationMenuProperty, value); }
		}

		static void OnApplicationMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The menu is a logical child, so commands and resources reach it through the ribbon.
			Ribbon ribbon = (Ribbon)d;
			if (e.OldValue != null)
				ribbon.RemoveLogicalChild(e.OldValue);
			if (e.NewValue != null)
				ribbon.AddLogicalChild(e.NewValue);
		}

		public static readonly DependencyProperty IsMinimizedProperty =
			DependencyProperty.Register("IsMinimized", typeof(bool), typeof(Ribbon), new PropertyMetadata(false));

		/// <summary>True hides the selected tab's content.</summary>
		public bool IsMinimized
		{
			get { return (bool)GetValue(IsMinimizedProperty); }
			set { SetValue(IsMinimizedProperty, value); }
		}

		/// <summary>The context groups that tabs may join.</summary>
		public Collection<ContextGroup> ContextGroups
		{
			get { return contextGroups; }
		}
	}
}
