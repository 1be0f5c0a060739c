#region using
using System;
using System.Collections.Generic;

using DevComponents.DotNetBar;
#endregion

namespace NRichEdit
{
	/// <summary>
	/// Binds the items on a DotNetBarManager's bars to the H… handlers a derived class overrides,
	/// and copies items and bars into other menus.
	/// </summary>
	public class BarManager
	{
		#region Properties
		public DotNetBarManager DotBar
		{
			get { return dotBar; }
		}//DotBar
		#endregion

		#region Constructor
		public BarManager(DotNetBarManager mngr)
		{
			dotBar = mngr;
			foreach (Bar bar in dotBar.Bars)
				foreach (BaseItem item in bar.Items)
					Attach(item);
		}//ctor
		#endregion

		#region Handlers
		/// <summary>
		/// Hooks the item and its sub-items, at any depth, to the handlers.
		/// </summary>
		void Attach(BaseItem item)
		{
			item.Click += new EventHandler(HItemClicked);
			item.ExpandChange += new EventHandler(HExpandedChange);
			ControlContainerItem container = item as ControlContainerItem;
			if (container != null)
				container.ContainerLoadControl += new EventHandler(HLoadDockItem);
			PopupItem popup = item as PopupItem;
			if (popup != null)
			{
				popup.PopupContainerLoad += new EventHandler(HLoadPopup);
				popup.PopupContainerUnload += new EventHandler(HUnloadPopup);
			}
			foreach (BaseItem sub in item.SubItems)
				Attach(sub);
		}//Attach

		/// <summary>An item was clicked, or a combo item's entry chosen.</summary>
		protected virtual void HItemClicked(object sender, EventArgs e) { }

		/// <summary>A ControlContainerItem is about to show and has no control yet.</summary>
		protected virtual void HLoadDockItem(object sender, EventArgs e) { }

		/// <summary>An item's popup opened or closed.</summary>
		protected virtual void HExpandedChange(object sender, EventArgs e) { }

		/// <summary>A container popup is about to show; its PopupContainerControl is to be filled.</summary>
		protected virtual void HLoadPopup(object sender, EventArgs e) { }

		/// <summary>A container popup has closed.</summary>
		protected virtual void HUnloadPopup(object sender, EventArgs e) { }
		#endregion

		#region Copy
		/// <summary>
		/// Adds copies of src's sub-items, with their own sub-items, to dst. Names are kept, so
		/// an EditManager on dst's manager finds them.
		/// </summary>
		public static void Copy(BaseItem src, BaseItem dst)
		{
			foreach (BaseItem item in new List<BaseItem>(src.SubItems))
				dst.SubItems.Add(CopyItem(item));
		}//Copy

		/// <summary>
		/// Adds copies of src's items to dst.
		/// </summary>
		public static void Copy(Bar src, Bar dst)
		{
			foreach (BaseItem item in new List<BaseItem>(src.Items))
				dst.Items.Add(CopyItem(item));
		}//Copy

		static BaseItem CopyItem(BaseItem item)
		{
			BaseItem copy = (BaseItem)Activator.CreateInstance(item.GetType());
			copy.Name = item.Name;
			copy.GlobalName = item.GlobalName;
			copy.Category = item.Category;
			copy.Text = item.Text;
			copy.Tooltip = item.Tooltip;
			copy.BeginGroup = item.BeginGroup;
			copy.Enabled = item.Enabled;
			copy.ThemeAware = item.ThemeAware;
			copy.Style = item.Style;
			ButtonItem button = item as ButtonItem;
			if (button != null)
			{
				ButtonItem b = (ButtonItem)copy;
				b.Image = button.Image;
				b.Checked = button.Checked;
				b.AlternateShortCutText = button.AlternateShortCutText;
				foreach (eShortcut key in button.Shortcuts)
					b.Shortcuts.Add(key);
				b.PopupType = button.PopupType;
				b.PopupSide = button.PopupSide;
			}
			ComboBoxItem combo = item as ComboBoxItem;
			if (combo != null)
			{
				ComboBoxItem c = (ComboBoxItem)copy;
				c.ComboWidth = combo.ComboWidth;
				c.ItemHeight = combo.ItemHeight;
				c.DropDownStyle = combo.DropDownStyle;
			}
			ControlContainerItem container = item as ControlContainerItem;
			if (container != null)
			{
				ControlContainerItem c = (ControlContainerItem)copy;
				c.AllowItemResize = container.AllowItemResize;
				c.MenuVisibility = container.MenuVisibility;
			}
			Copy(item, copy);
			return copy;
		}//CopyItem
		#endregion

		DotNetBarManager dotBar;
	}//BarManager
}//namespace NRichEdit
