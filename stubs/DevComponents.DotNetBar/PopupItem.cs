// Stand-in for DevComponents DotNetBar, written for this project from its callers (PowerGui, NRichEdit, MineTro).
// PopupItem drops down its sub-items as a menu or its PopupContainerControl; ButtonItem is the button form of it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	/// <summary>The control a Container-type popup shows; handlers of PopupContainerLoad fill and size it.</summary>
	public class PopupContainerControl : Control
	{
	}

	public class PopupItem : BaseItem
	{
		ToolStripDropDown popup;
		ToolStripControlHost containerHost;
		ePopupType popupType;
		ePopupSide popupSide;
		bool autoExpandOnClick;

		public ePopupType PopupType
		{
			get { return popupType; }
			set
			{
				if (popupType == value) return;
				popupType = value;
				ReplaceView();
			}
		}

		public ePopupSide PopupSide
		{
			get { return popupSide; }
			set { popupSide = value; UpdateView(); }
		}

		/// <summary>With sub-items or a container, a click on the item opens its popup.</summary>
		public bool AutoExpandOnClick
		{
			get { return autoExpandOnClick; }
			set
			{
				autoExpandOnClick = value;
				ReplaceView();
			}
		}

		public PopupContainerControl PopupContainerControl { get; private set; }

		/// <summary>Raised when the container is about to show; handlers put their controls in it.</summary>
		public event EventHandler PopupContainerLoad;

		/// <summary>Raised when the container has closed.</summary>
		public event EventHandler PopupContainerUnload;

		internal bool HasPopup
		{
			get { return PopupType == ePopupType.Container || SubItems.Count > 0; }
		}

		/// <summary>Makes the container if there is none (or it was disposed), then raises PopupContainerLoad if asked.</summary>
		protected void CreatePopupContainer(bool fireLoadEvents)
		{
			if (PopupContainerControl == null || PopupContainerControl.IsDisposed)
				PopupContainerControl = new PopupContainerControl();
			if (fireLoadEvents && PopupContainerLoad != null)
				PopupContainerLoad(this, EventArgs.Empty);
		}

		/// <summary>Shows the sub-items as a menu at a screen point.</summary>
		public void PopupMenu(Point screenLocation)
		{
			GetPopup().Show(screenLocation);
		}

		/// <summary>The item's drop-down: a menu of its sub-items, or one holding its container.</summary>
		internal ToolStripDropDown GetPopup()
		{
			bool container = PopupType == ePopupType.Container;
			if (popup != null && !popup.IsDisposed && (popup is ToolStripDropDownMenu) != container)
				return popup;
			Drop(popup);
			if (container)
			{
				popup = new ToolStripDropDown();
				popup.Padding = Padding.Empty;
				CreatePopupContainer(false);
				HostContainer();
			}
			else
			{
				popup = new ToolStripDropDownMenu();
				Fill(popup.Items, SubItems, true);
			}
			popup.Opening += HPopupOpening;
			popup.Closed += HPopupClosed;
			return popup;
		}

		void HostContainer()
		{
			Drop(containerHost);
			popup.Items.Clear();
			containerHost = new ToolStripControlHost(PopupContainerControl);
			containerHost.AutoSize = false;
			containerHost.Margin = Padding.Empty;
			containerHost.Padding = Padding.Empty;
			popup.Items.Add(containerHost);
		}

		internal override void RefillPopup()
		{
			if (popup is ToolStripDropDownMenu && !popup.IsDisposed)
				Fill(popup.Items, SubItems, true);
		}

		void HPopupOpening(object sender, CancelEventArgs e)
		{
			if (sender != popup) return;
			if (PopupType == ePopupType.Container)
			{
				CreatePopupContainer(true);
				if (containerHost.Control != PopupContainerControl) HostContainer();
				containerHost.Size = PopupContainerControl.Size;
			}
			else
				Fill(popup.Items, SubItems, true);
			if (!Expanded)
			{
				SetExpanded(true);
				RaiseExpandChange();
			}
		}

		void HPopupClosed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			if (sender != popup) return;
			if (PopupType == ePopupType.Container && PopupContainerUnload != null)
				PopupContainerUnload(this, EventArgs.Empty);
			if (Expanded)
			{
				SetExpanded(false);
				RaiseExpandChange();
			}
		}

		/// <summary>Opens or closes the popup next to the item (below it, or at its right for ePopupSide.Right).</summary>
		protected override void OnExpandChange()
		{
			ToolStripDropDown p = GetPopup();
			if (Expanded && !p.Visible)
			{
				ToolStripDropDownItem owner = View as ToolStripDropDownItem;
				Control c = ContainerControl as Control;
				if (owner != null && owner.DropDown == p && c != null && c.Visible)
					owner.ShowDropDown();
				else if (c != null)
				{
					Rectangle r = c.RectangleToScreen(DisplayRectangle);
					p.Show(PopupSide == ePopupSide.Right ? new Point(r.Right, r.Top) : new Point(r.Left, r.Bottom));
				}
				else
					p.Show(Cursor.Position);
			}
			else if (!Expanded && p.Visible)
				p.Close();
			base.OnExpandChange();
		}

		internal override bool ViewFits(ToolStripItem v, bool inMenu)
		{
			if (!HasPopup) return base.ViewFits(v, inMenu);
			Type t = inMenu ? typeof(ToolStripMenuItem) : AutoExpandOnClick ? typeof(ToolStripDropDownButton) : typeof(ToolStripSplitButton);
			return v.GetType() == t && ((ToolStripDropDownItem)v).DropDown == GetPopup();
		}

		internal override ToolStripItem CreateView(bool inMenu)
		{
			if (!HasPopup) return base.CreateView(inMenu);
			ToolStripDropDownItem v;
			if (inMenu)
			{
				v = new ToolStripMenuItem();
				v.Click += delegate { PerformClick(); };
			}
			else if (AutoExpandOnClick)
			{
				v = new ToolStripDropDownButton();
				v.Click += delegate { PerformClick(); };
			}
			else
			{
				ToolStripSplitButton split = new ToolStripSplitButton();
				split.ButtonClick += delegate { PerformClick(); };
				v = split;
			}
			v.DropDown = GetPopup();
			return v;
		}

		internal override void UpdateView()
		{
			base.UpdateView();
			ToolStripDropDownItem v = View as ToolStripDropDownItem;
			if (v != null && PopupSide == ePopupSide.Right)
				v.DropDownDirection = ToolStripDropDownDirection.Right;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && popup != null) popup.Dispose();
			base.Dispose(disposing);
		}
	}

	public class ButtonItem : PopupItem
	{
		Image image;
		bool isChecked;
		string alternateShortCutText = "";

		public ButtonItem()
		{
			Shortcuts = new ShortcutsCollection();
		}

		public Image Image
		{
			get { return image; }
			set { image = value; UpdateView(); }
		}

		public bool Checked
		{
			get { return isChecked; }
			set { isChecked = value; UpdateView(); }
		}

		/// <summary>Shortcut text shown in menus in place of the one made from Shortcuts.</summary>
		public string AlternateShortCutText
		{
			get { return alternateShortCutText; }
			set { alternateShortCutText = value ?? ""; UpdateView(); }
		}

		/// <summary>Keys that click the item when its DotNetBarManager's form has the focus.</summary>
		public ShortcutsCollection Shortcuts { get; private set; }

		/// <summary>Raises Click; with AutoExpandOnClick it also opens the popup.</summary>
		protected override void OnClick()
		{
			base.OnClick();
			if (AutoExpandOnClick && HasPopup && !Expanded)
				Expanded = true;
		}

		internal override void UpdateView()
		{
			base.UpdateView();
			if (View == null) return;
			View.Image = image;
			if (!ViewInMenu)
				View.DisplayStyle = image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
			ToolStripMenuItem menuItem = View as ToolStripMenuItem;
			if (menuItem != null)
			{
				menuItem.Checked = isChecked;
				string keys = alternateShortCutText;
				if (keys.Length == 0 && Shortcuts.Count > 0)
					keys = new KeysConverter().ConvertToString((Keys)Shortcuts[0]);
				menuItem.ShortcutKeyDisplayString = keys;
			}
			ToolStripButton button = View as ToolStripButton;
			if (button != null) button.Checked = isChecked;
		}
	}
}
