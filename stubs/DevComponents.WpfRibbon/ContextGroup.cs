// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// ContextGroup: a set of ribbon tabs shown or hidden together (tabs join it through RibbonTab.ContextGroup).
using System.Collections.Generic;
using System.Windows;

namespace DevComponents.WpfRibbon
{
	/// <summary>
	/// Tabs that belong to one context (for example the selected drawing). Setting TabsVisibility
	/// shows or hides every linked tab; a tab may still be shown or hidden on its own afterwards.
	/// </summary>
	public class ContextGroup
	{
		readonly List<RibbonTab> linkedTabs = new List<RibbonTab>();
		Visibility tabsVisibility = Visibility.Visible;

		public object Header { get; set; }

		/// <summary>The tabs whose ContextGroup is this group, in the order they joined.</summary>
		public IList<RibbonTab> LinkedTabs
		{
			get { return linkedTabs; }
		}

		public Visibility TabsVisibility
		{
			get { return tabsVisibility; }
			set
			{
				tabsVisibility = value;
				foreach (RibbonTab tab in linkedTabs)
					tab.Visibility = value;
			}
		}

		internal void Link(RibbonTab tab)
		{
			if (!linkedTabs.Contains(tab))
				linkedTabs.Add(tab);
			tab.Visibility = tabsVisibility;
		}

		internal void Unlink(RibbonTab tab)
		{
			linkedTabs.Remove(tab);
		}
	}
}
