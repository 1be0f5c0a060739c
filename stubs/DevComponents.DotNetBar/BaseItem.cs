// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui, NRichEdit, MineTro).
// BaseItem: an item that holds sub-items, raises Click and expands; shown in a ToolStrip by whatever hosts it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	/// <summary>Something that shows a list of items in a ToolStrip and rebuilds it when the list changes.</summary>
	internal interface IItemHost
	{
		void Refill();
	}

	public class BaseItem : Component, IItemHost
	{
		[ThreadStatic] static int fillDepth;

		string name, text = "", tooltip = "";
		bool enabled = true, beginGroup, expanded;
		internal IItemHost Host;
		/// <summary>The ToolStripItem that shows this item at present; null while it is not shown.</summary>
		internal ToolStripItem View;
		internal bool ViewInMenu;

		public BaseItem()
		{
			SubItems = new SubItemsCollection(this, null);
		}

		public string Name
		{
			get { return string.IsNullOrEmpty(name) && Site != null ? Site.Name : name; }
			set { name = value; UpdateView(); }
		}

		public virtual string Text
		{
			get { return text; }
			set { text = value ?? ""; UpdateView(); }
		}

		public string GlobalName { get; set; }
		public string Category { get; set; }
		public bool ThemeAware { get; set; }
		public eDotNetBarStyle Style { get; set; }
		public object Tag { get; set; }

		public string Tooltip
		{
			get { return tooltip; }
			set { tooltip = value ?? ""; UpdateView(); }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; UpdateView(); }
		}

		/// <summary>Puts a separator before the item.</summary>
		public bool BeginGroup
		{
			get { return beginGroup; }
			set
			{
				if (beginGroup == value) return;
				beginGroup = value;
				if (Host != null && fillDepth == 0) Host.Refill();
			}
		}

		public SubItemsCollection SubItems { get; private set; }

		public event EventHandler Click;

		/// <summary>Raised when the item's popup opens or closes.</summary>
		public event EventHandler ExpandChange;

		public bool Expanded
		{
			get { return expanded; }
			set
			{
				if (expanded == value) return;
				expanded = value;
				OnExpandChange();
			}
		}

		/// <summary>The item's bounds in ContainerControl's client coordinates.</summary>
		public Rectangle DisplayRectangle
		{
			get { return View != null ? View.Bounds : Rectangle.Empty; }
		}

		/// <summary>The control (ToolStrip or drop-down) the item is shown in, or null.</summary>
		public object ContainerControl
		{
			get { return View != null ? View.Owner : null; }
		}

		protected virtual void OnClick()
		{
			if (Click != null) Click(this, EventArgs.Empty);
		}

		protected virtual void OnExpandChange()
		{
			RaiseExpandChange();
		}

		internal void RaiseExpandChange()
		{
			if (ExpandChange != null) ExpandChange(this, EventArgs.Empty);
		}

		/// <summary>Sets the state without acting on it, for popups the ToolStrip opened or closed itself.</summary>
		internal void SetExpanded(bool value)
		{
			expanded = value;
		}

		internal void PerformClick()
		{
			if (Enabled) OnClick();
		}

		void IItemHost.Refill()
		{
			if (fillDepth > 0) return;
			RefillPopup();
			ReplaceView();
		}

		internal virtual void RefillPopup() { }

		/// <summary>Called right before a view of the item is made.</summary>
		internal virtual void BeforeShow() { }

		/// <summary>Whether the present view v can go on showing the item.</summary>
		internal virtual bool ViewFits(ToolStripItem v, bool inMenu)
		{
			return v.GetType() == (inMenu ? typeof(ToolStripMenuItem) : typeof(ToolStripButton));
		}

		internal virtual ToolStripItem CreateView(bool inMenu)
		{
			ToolStripItem v = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			v.Click += delegate { PerformClick(); };
			return v;
		}

		/// <summary>Copies the item's state onto its view.</summary>
		internal virtual void UpdateView()
		{
			if (View == null) return;
			if (!(View is ToolStripControlHost)) View.Text = Text;
			View.Name = Name;
			View.ToolTipText = string.IsNullOrEmpty(Tooltip) ? null : Tooltip;
			View.Enabled = Enabled;
		}

		/// <summary>Puts a new view in place of the present one if that no longer fits the item.</summary>
		internal void ReplaceView()
		{
			ToolStripItem old = View;
			ToolStrip owner = old != null ? old.Owner : null;
			if (owner == null || fillDepth > 0) return;
			int i = owner.Items.IndexOf(old);
			if (i < 0) return;
			fillDepth++;
			try
			{
				BeforeShow();
				if (ViewFits(old, ViewInMenu))
				{
					UpdateView();
					return;
				}
				owner.Items.Remove(old);
				owner.Items.Insert(i, MakeView(ViewInMenu));
			}
			finally { fillDepth--; }
		}

		/// <summary>
		/// The item's view, kept as long as it fits, as views are shown again each time a menu opens.
		/// A control host is made anew each time: Mono does not show the control of a host added a second time.
		/// </summary>
		ToolStripItem MakeView(bool inMenu)
		{
			if (View == null || View.IsDisposed || View is ToolStripControlHost || ViewInMenu != inMenu || !ViewFits(View, inMenu))
			{
				Drop(View);
				View = CreateView(inMenu);
				ViewInMenu = inMenu;
			}
			UpdateView();
			return View;
		}

		/// <summary>A dropped view or drop-down must not, when collected, dispose the controls it showed (Mono does so).</summary>
		internal static void Drop(Component c)
		{
			if (c != null) GC.SuppressFinalize(c);
		}

		/// <summary>Shows items in a ToolStrip's item list, as menu entries or as toolbar buttons.</summary>
		internal static void Fill(ToolStripItemCollection target, IEnumerable<BaseItem> items, bool inMenu)
		{
			fillDepth++;
			try
			{
				target.Clear();
				foreach (BaseItem item in new List<BaseItem>(items))
				{
					if (item.BeginGroup && target.Count > 0)
						target.Add(new ToolStripSeparator());
					item.BeforeShow();
					target.Add(item.MakeView(inMenu));
				}
			}
			finally { fillDepth--; }
		}
	}

	/// <summary>An item's sub-items, or a bar's or panel's items. Tells its owner when it changes.</summary>
	public class SubItemsCollection : Collection<BaseItem>
	{
		readonly IItemHost owner;
		readonly Action<BaseItem, bool> changed;

		internal SubItemsCollection(IItemHost owner, Action<BaseItem, bool> changed)
		{
			this.owner = owner;
			this.changed = changed;
		}

		public void AddRange(BaseItem[] items)
		{
			foreach (BaseItem item in items) Add(item);
		}

		protected override void InsertItem(int index, BaseItem item)
		{
			base.InsertItem(index, item);
			item.Host = owner;
			owner.Refill();
			if (changed != null) changed(item, true);
		}

		protected override void RemoveItem(int index)
		{
			BaseItem item = this[index];
			base.RemoveItem(index);
			if (item.Host == owner) item.Host = null;
			owner.Refill();
			if (changed != null) changed(item, false);
		}

		protected override void SetItem(int index, BaseItem item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (Count > 0) RemoveItem(Count - 1);
		}
	}

	/// <summary>Keyboard shortcuts of an item, or those a DotNetBarManager leaves to the focused control.</summary>
	public class ShortcutsCollection : Collection<eShortcut>
	{
	}
}
