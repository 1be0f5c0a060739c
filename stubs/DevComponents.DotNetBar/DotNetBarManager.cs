// Stand-in for DevComponents DotNetBar, written for this project from its callers (NRichEdit).
// DotNetBarManager knows the bars on its dock sites and registered popups, finds items by name
// and clicks the item whose shortcut is pressed on its form.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class DotNetBarManager : Component
	{
		readonly List<PopupItem> popups = new List<PopupItem>();
		Form parentForm;

		public DotNetBarManager()
		{
			AutoDispatchShortcuts = new ShortcutsCollection();
		}

		public DotNetBarManager(IContainer container) : this()
		{
			if (container != null) container.Add(this);
		}

		/// <summary>Shortcuts left to the focused control even when an item has them.</summary>
		public ShortcutsCollection AutoDispatchShortcuts { get; private set; }

		public DockSite TopDockSite { get; set; }
		public DockSite BottomDockSite { get; set; }
		public DockSite LeftDockSite { get; set; }
		public DockSite RightDockSite { get; set; }
		public DockSite ToolbarTopDockSite { get; set; }
		public DockSite ToolbarBottomDockSite { get; set; }
		public DockSite ToolbarLeftDockSite { get; set; }
		public DockSite ToolbarRightDockSite { get; set; }

		public string DefinitionName { get; set; }

		/// <summary>Kept as given; it unlocks nothing.</summary>
		public string LicenseKey { get; set; }

		public eDotNetBarStyle Style { get; set; }
		public bool ThemeAware { get; set; }

		/// <summary>The control popups registered here are shown for.</summary>
		public Control ParentUserControl { get; set; }

		/// <summary>The form whose key presses fire item shortcuts.</summary>
		public Form ParentForm
		{
			get { return parentForm; }
			set
			{
				if (parentForm != null) parentForm.KeyDown -= HKeyDown;
				parentForm = value;
				if (parentForm != null)
				{
					parentForm.KeyPreview = true;
					parentForm.KeyDown += HKeyDown;
				}
			}
		}

		/// <summary>The bars on the dock sites, in dock-site order.</summary>
		public BarsCollection Bars
		{
			get
			{
				List<Bar> bars = new List<Bar>();
				DockSite[] sites = { TopDockSite, BottomDockSite, LeftDockSite, RightDockSite,
					ToolbarTopDockSite, ToolbarBottomDockSite, ToolbarLeftDockSite, ToolbarRightDockSite };
				List<DockSite> seen = new List<DockSite>();
				foreach (DockSite site in sites)
				{
					if (site == null || seen.Contains(site)) continue;
					seen.Add(site);
					foreach (Control c in site.Controls)
						if (c is Bar) bars.Add((Bar)c);
				}
				return new BarsCollection(bars);
			}
		}

		public void RegisterPopup(PopupItem popup)
		{
			if (!popups.Contains(popup)) popups.Add(popup);
		}

		/// <summary>The first item with that Name on the bars or registered popups, at any depth; null if none.</summary>
		public BaseItem GetItem(string name)
		{
			foreach (BaseItem item in AllItems())
				if (item.Name == name) return item;
			return null;
		}

		IEnumerable<BaseItem> AllItems()
		{
			List<BaseItem> roots = new List<BaseItem>();
			foreach (Bar bar in Bars) roots.AddRange(bar.Items);
			roots.AddRange(popups.ToArray());
			Stack<BaseItem> stack = new Stack<BaseItem>();
			for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i]);
			while (stack.Count > 0)
			{
				BaseItem item = stack.Pop();
				yield return item;
				for (int i = item.SubItems.Count - 1; i >= 0; i--) stack.Push(item.SubItems[i]);
			}
		}

		void HKeyDown(object sender, KeyEventArgs e)
		{
			eShortcut key = (eShortcut)e.KeyData;
			if (AutoDispatchShortcuts.Contains(key)) return;
			foreach (BaseItem item in AllItems())
			{
				ButtonItem button = item as ButtonItem;
				if (button != null && button.Enabled && button.Shortcuts.Contains(key))
				{
					button.PerformClick();
					e.Handled = true;
					e.SuppressKeyPress = true;
					return;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) ParentForm = null;
			base.Dispose(disposing);
		}
	}

	/// <summary>Bars, also found by name.</summary>
	public class BarsCollection : ReadOnlyCollection<Bar>
	{
		internal BarsCollection(IList<Bar> bars) : base(bars) { }

		public Bar this[string name]
		{
			get
			{
				foreach (Bar bar in this)
					if (bar.Name == name) return bar;
				return null;
			}
		}
	}
}
