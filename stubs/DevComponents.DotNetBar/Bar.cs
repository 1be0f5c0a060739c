// Stand-in for DevComponents DotNetBar, written for this project from its callers (NRichEdit, MineTro).
// Bar and ItemPanel show their items as a ToolStrip row; DockSite is the plain control bars are placed on.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	/// <summary>A toolbar or menu bar showing its items in a row; clicking an item raises its Click.</summary>
	public class Bar : Control, ISupportInitialize, IItemHost
	{
		readonly ToolStrip strip = new ToolStrip();
		bool initializing, menuBar, stretch;

		public Bar()
		{
			strip.Dock = DockStyle.Fill;
			strip.GripStyle = ToolStripGripStyle.Hidden;
			Controls.Add(strip);
			Items = new SubItemsCollection(this, null);
		}

		public SubItemsCollection Items { get; private set; }
		public eDockSide DockSide { get; set; }
		public int DockLine { get; set; }
		public eDotNetBarStyle Style { get; set; }
		public bool ThemeAware { get; set; }

		/// <summary>A menu bar shows its items as menu headers that drop down their sub-items.</summary>
		public bool MenuBar
		{
			get { return menuBar; }
			set { menuBar = value; Refill(); }
		}

		/// <summary>A stretched bar follows the right edge of its dock site.</summary>
		public bool Stretch
		{
			get { return stretch; }
			set
			{
				stretch = value;
				Anchor = value ? Anchor | AnchorStyles.Right : Anchor & ~AnchorStyles.Right;
			}
		}

		public void BeginInit() { initializing = true; }

		public void EndInit()
		{
			initializing = false;
			Refill();
		}

		void IItemHost.Refill() { Refill(); }

		void Refill()
		{
			if (!initializing) BaseItem.Fill(strip.Items, Items, menuBar);
		}
	}

	public class DocumentDockContainer
	{
	}

	/// <summary>The area along a form edge that holds bars.</summary>
	public class DockSite : Control
	{
		public DocumentDockContainer DocumentDockContainer { get; set; }
	}

	/// <summary>A panel showing its items as a row of buttons; tells when items are added or removed.</summary>
	public class ItemPanel : Control, IItemHost
	{
		readonly ToolStrip strip = new ToolStrip();

		public ItemPanel()
		{
			strip.Dock = DockStyle.Fill;
			strip.GripStyle = ToolStripGripStyle.Hidden;
			Controls.Add(strip);
			Items = new SubItemsCollection(this, delegate (BaseItem item, bool added)
			{
				EventHandler handler = added ? ItemAdded : ItemRemoved;
				if (handler != null) handler(this, EventArgs.Empty);
			});
		}

		public SubItemsCollection Items { get; private set; }

		public event EventHandler ItemAdded;
		public event EventHandler ItemRemoved;

		void IItemHost.Refill()
		{
			BaseItem.Fill(strip.Items, Items, false);
		}
	}
}
