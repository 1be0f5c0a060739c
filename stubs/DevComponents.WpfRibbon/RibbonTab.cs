// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// RibbonTab: one tab of the ribbon; as a TabItem it raises Selector.Selected when it is selected.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
	/// <summary>A ribbon tab: a header in the tab row and the content shown while it is selected.</summary>
	public class RibbonTab : TabItem
	{
		/// <summary>The context group the tab belongs to; the tab then follows the group's TabsVisibility.</summary>
		public static readonly DependencyProperty ContextGroupProperty =
			DependencyProperty.Register("ContextGroup", typeof(ContextGroup), typeof(RibbonTab),
				new PropertyMetadata(null, OnContextGroupChanged));

		public ContextGroup ContextGroup
		{
			get { return (ContextGroup)GetValue(ContextGroupProperty); }
			set { SetValue(ContextGroupProperty, value); }
		}

		static void OnContextGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RibbonTab tab = (RibbonTab)d;
			ContextGroup oldGroup = e.OldValue as ContextGroup;
			ContextGroup newGroup = e.NewValue as ContextGroup;
			if (oldGroup != null)
				oldGroup.Unlink(tab);
			if (newGroup != null)
				newGroup.Link(tab);
		}
	}
}
