/*
 * A DotNetBar button that, for container popups, replaces the base expand logic with the shared
 * PopupManager. Expanding creates the container and raises NMPopupContainerLoad so handlers can
 * fill it. It then places the container at the button's bottom-right within the screen working
 * area and shows it. Collapsing pops it down. The PopupInfo is built lazily and rebuilt if its
 * owner was disposed. When popping ends it collapses the button, raises NMPopupContainerUnload,
 * disposes the container's children and repaints the button.
 */
using System;

using System.ComponentModel;
using System.Drawing;

using DevComponents.DotNetBar;
using System.Windows.Forms;

using PowerGui.Controls;
using System.Drawing.Design;

namespace PowerGui.DotNetBar {
	public class NMPopupButtonItem : ButtonItem {
		private PowerGui.Controls.PopupInfo popupInfo;

		protected override void OnExpandChange()
		{
			if(PopupType != ePopupType.Container) {
				base.OnExpandChange();
				return;
			}
			// Reading the property first ensures the container and PopupInfo exist on both
			// branches.
			PowerGui.Controls.PopupInfo pi = this.PopupInfo;
			if(Expanded) {
				this.CreatePopupContainer(true);
				OnNMPopupContainerLoad();
				Control ctl = (ContainerControl as Control);
				Rectangle r =
					ctl.RectangleToScreen(DisplayRectangle);
				Rectangle screenSize = Screen.FromControl(ctl).WorkingArea;
				this.PopupContainerControl.Location = PopupControl.GetPopupLocation(r, PowerGui.Controls.PopupSide.BottomRight, this.PopupContainerControl.Size, screenSize);
				PowerGui.Controls.PopupManager.Shared.ShowPopup(pi);
			} else {
				PowerGui.Controls.PopupManager.Shared.Popdown(pi.Popup);
			}
		}

		protected override void OnClick()
		{
			bool exp = Expanded;
			base.OnClick();
			// If the base click left the button collapsed, a container popup with
			// AutoExpandOnClick is expanded here.
			if(!exp && !Expanded
				&& AutoExpandOnClick && PopupType == ePopupType.Container) {
				Expanded = true;
			}
		}

		#region NMPopupContainerLoad
		public event EventHandler NMPopupContainerLoad;
		protected virtual void OnNMPopupContainerLoad() {
			if(NMPopupContainerLoad != null) NMPopupContainerLoad(this, EventArgs.Empty);
		}
		#endregion
		#region PopupContainerUnload
		public event EventHandler NMPopupContainerUnload;
		protected virtual void OnNMPopupContainerUnload() {
			if(NMPopupContainerUnload != null) NMPopupContainerUnload(this, EventArgs.Empty);
		}
		#endregion
		#region local utilities
		private PowerGui.Controls.PopupInfo PopupInfo {
			get {
				if(popupInfo == null || popupInfo.Owner.IsDisposed) {
					this.CreatePopupContainer(true);
					// WS_EX_TOOLWINDOW keeps the popup window off the taskbar and Alt+Tab. This
					// call replaces the whole extended style with that one flag.
					NativeFunctions.SetWindowLong(
						PopupContainerControl.Handle,
						NativeFunctions.GWL_EXSTYLE,
						(IntPtr)0x80 /* WS_EX_TOOLWINDOW */);
					popupInfo = new PowerGui.Controls.PopupInfo(
						PopupContainerControl,
						ContainerControl as Control
						);
					popupInfo.PoppingChanged +=
						delegate (object sender, EventArgs e) {
							if(!popupInfo.Popping) {
								this.Expanded = false;
								OnNMPopupContainerUnload();
								// Copying first avoids walking the live collection, since
								// disposing a child removes it from Controls.
								Control[] children = new Control[PopupContainerControl.Controls.Count];
								PopupContainerControl.Controls.CopyTo(children, 0);
								foreach(Control ctl in children) {
									ctl.Dispose(); // clean up events
								}
								PopupContainerControl.Controls.Clear();
							}
							// Runs on every popping change, so the button repaints both when the
							// popup opens and when it closes.
							Control containerControl =
								(ContainerControl as Control);
							if(containerControl != null) {
								containerControl.Invalidate(DisplayRectangle);
							}
						};
				}
				return popupInfo;
			}
		}
		#endregion
	}
}
