using MineTro.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PowerGui.Controls {
	/// <summary>
	/// Manages the popups
	/// </summary>
	public class PopupManager : IDisposable {
		IntPtr topRoot;
		class DontDeactivate : NativeWindow {
			protected override void WndProc(ref Message m) {
				if( Filtering ) {
					// Forcing the "still active" flag on deactivation messages keeps the owner's
					// title bar looking active while a popup holds focus.
					if( m.Msg == 134 && (int)m.WParam == 0 ) {
						m.WParam = (IntPtr)1;
					}
					if( m.Msg == 6 && (int)m.WParam == 0 ) {
						m.WParam = (IntPtr)1;
					}
				}
				base.WndProc(ref m);
			}
			public bool Filtering;
		}

		static PopupManager _shared;
		/// <summary>
		/// Popups are keyed by window handle; windowstack holds the top-level windows in the order
		/// they were shown, and it can also contain windows that are not popups.
		/// </summary>
		Dictionary<IntPtr, PopupInfo> popups = new Dictionary<IntPtr,PopupInfo>();
		List<IntPtr> windowstack = new List<IntPtr>();
		DontDeactivate dontDeactivate = new DontDeactivate();
		WindowHook hookMouse = new WindowHook(WindowHookType.MOUSE);
		WindowHook hookWndProc = new WindowHook(WindowHookType.CALLWNDPROC);

		public PopupManager() {
		}

		/// <summary>
		/// Release resources
		/// </summary>
		public virtual void Dispose() {
			if( IsDisposed )
				return;
			EndPoping();
			hookMouse = null;
			hookWndProc = null;
			dontDeactivate = null;
		}

		/// <summary>
		/// indicates if the object is disposed
		/// </summary>
		public bool IsDisposed {
			get { return hookMouse == null; }
		}

		/// <summary>
		/// Gets an easy to use shared instance
		/// </summary>
		public static PopupManager Shared {
			get {
				if( _shared == null )
					_shared = new PopupManager();
				return _shared;
			}
		}


		/// <summary>
		/// Shows a control as popup
		/// </summary>
		/// <param name="popup">the control to popup</param>
		/// <param name="owner">the owner control</param>
		public virtual void ShowPopup(Control popup, Control owner) {
			ShowPopup(new PopupInfo(popup, owner));
		}
		/// <summary>
		/// Shows a control as popup using the PopupInfo
		/// </summary>
		/// <param name="pi">PopupInfo</param>
		public virtual void ShowPopup(PopupInfo pi) {
			if( IsDisposed )
				throw new ObjectDisposedException(GetType().Name);
			if( pi == null )
				throw new ArgumentNullException("pi");
			// Popups stacked above the new popup's owner window are closed first. If the owner is
			// not in the stack, IndexOf gives -1, so 1+(-1)=0 and every closable popup is closed.
			ClosePopups(1+windowstack.IndexOf(GetDesktopParent(pi.TopOwner.Handle)));
			Show(pi);
		}

		/// <summary>
		/// Close a popup; a call to ShowPopup(control popup) can't be matched with a
		/// Popdown(control popup). Because ShowPopup(control popup) has an target owner
		/// control
		/// </summary>
		/// <param name="popup">control what is popupped</param>
		public void Popdown(Control popup) {
			// Popdown also accepts a child of a popup, because FindWindow matches child windows
			// too.
			int index = FindWindow(popup.Handle);
			if( index > -1 )
				ClosePopups(index);
		}

		void Show(PopupInfo pi) {
			if( IsDisposed )
				throw new ObjectDisposedException(GetType().Name);
			// style : popup, clip siblings & clip children
			NativeFunctions.SetWindowLong(pi.Popup.Handle, -16, (IntPtr)unchecked((int)0x86000000));
			// ex style : tool window, not shown in taskbar
			NativeFunctions.SetWindowLong(pi.Popup.Handle, -20, (IntPtr)0x80);
			// glue to the top owner - to ensure the order in z-axis
			NativeFunctions.SetWindowLong(pi.Popup.Handle, -8, pi.TopOwner.Handle);

			// The hooks start with the first popup. StartPopping resets both collections, so it
			// must run before the popup is registered.
			if( popups.Count == 0 )
				StartPopping(GetDesktopParent(pi.TopOwner.Handle));

			popups[pi.Popup.Handle] = pi;
			switch( pi.UsedAnimationType ) {
				case AnimationType.None:
					// show without animation
					// ShowWindow = 5
					// ShowNoActivate = 4
					const int ShowWindowCmd = 5, ShowNoActivate = 4;
					NativeFunctions.ShowWindow(pi.Popup.Handle, pi.Activate ? ShowWindowCmd : ShowNoActivate);
					break;
				default:
					// show with animation
					int flags = pi.GetAnimateWindowFlags();
					if( pi.Activate )
						flags |= 0x20000; //AW_ACTIVATE
					// I think it's a bug because I fill an semi transparent control on top and
					// there is no repaint of background
					pi.Popup.CreateControl();
					pi.Popup.Invalidate(true);
					NativeFunctions.AnimateWindow(pi.Popup.Handle, pi.AnimationMillis, flags);
					pi.Popup.Invalidate(true);
					break;
			}
			// fire event
			pi.Popping = true;
			if( PopupShown != null )
				PopupShown(this, new GenericEventArgs<PopupInfo>(pi));
		}
		void Hide(PopupInfo pi) {
			// The entry is removed before EndPoping, which clears both collections and unhooks
			// once no popup is left.
			popups.Remove(pi.Popup.Handle);
			if( popups.Count == 0 )
				EndPoping();
			// Hide
			NativeFunctions.ShowWindow(pi.Popup.Handle, 0x0); //Hide
			// fire event
			pi.Popping = false;
			if( PopupHidden != null )
				PopupHidden(this, new GenericEventArgs<PopupInfo>(pi));
		}
		void ClosePopups(int index) {
			if( windowstack.Count == 0 )
				return;
			// Popups are gathered first and hidden afterwards, because Hide can replace the
			// collections that this loop walks.
			List<PopupInfo> pops = new List<PopupInfo>(windowstack.Count);
			// The loop works from the top of the stack down to index. It stops at the first window
			// that fails validation, so windows below it stay open.
			for( int i = windowstack.Count - 1; i >= index && i > -1; i-- ) {
				IntPtr hwnd = windowstack[i];
				if( !CanClose(hwnd) )
					break;
				PopupInfo pi;
				if( popups.TryGetValue(hwnd, out pi) ) {
					windowstack.RemoveAt(i);
					pops.Add(pi);
				}
			}
			foreach( PopupInfo pi in pops )
				Hide(pi);
		}
		void CloseUntilModal() {
			var i = windowstack.Count - 1;
			// This skips down past the popups at the top of the stack to the first window that is
			// not a popup, then closes only what lies above it.
			while( i > -1 && popups.ContainsKey(windowstack[i]) )
				i--;
			ClosePopups(i+1);
		}

		bool CanClose(IntPtr hwnd) {
			Control owner = Control.FromChildHandle(hwnd);
			if( owner == null )
				return true;
			ContainerControl ccontrol = owner as ContainerControl;
			if( ccontrol == null )
				return true;
			// A container whose validation fails blocks closing, so the user keeps the popup open
			// until the input is valid.
			if( !ccontrol.Validate() )
				return false;
			return true;
		}

		PopupInfo FindPopup(IntPtr hwnd) {
			foreach( IntPtr ihwnd in popups.Keys ) {
				if( hwnd == ihwnd || NativeFunctions.IsChild(ihwnd, hwnd) )
					return popups[ihwnd];
			}
			return null;
		}

		int FindWindow(IntPtr hwnd) {
			int i = windowstack.Count;
			while( i-- > 0 ) {
				IntPtr ihwnd = windowstack[i];
				if( ihwnd == hwnd || NativeFunctions.IsChild(ihwnd, hwnd) )
					return i;
			}
			return -1;
		}

		/// <summary>
		/// start catching of windows messages
		/// </summary>
		protected virtual void StartPopping(IntPtr root) {
			if( IsDisposed )
				throw new ObjectDisposedException(GetType().Name);
			AppActive = true;

			hookMouse.EventHook += hookMouse_EventHook;
			hookWndProc.EventHook += hookWndProc_EventHook;

			topRoot = GetDesktopParent(root);
			dontDeactivate.AssignHandle(topRoot);
			dontDeactivate.Filtering = true;

			// New collections are made rather than cleared, so lists already handed out by
			// enumeration are not changed.
			popups = new Dictionary<IntPtr, PopupInfo>();
			windowstack = new List<IntPtr>();
		}
		/// <summary>
		/// End the catching of windows messages
		/// </summary>
		protected virtual void EndPoping() {
			if( IsDisposed )
				throw new ObjectDisposedException(GetType().Name);
			hookMouse.EventHook -= hookMouse_EventHook;
			hookWndProc.EventHook -= hookWndProc_EventHook;

			dontDeactivate.ReleaseHandle();
			dontDeactivate.Filtering = false;
			popups = new Dictionary<IntPtr, PopupInfo>();
			windowstack = new List<IntPtr>();
		}

		/// <summary>
		/// Gets a value that indicates that application is the system foreground or not
		/// </summary>
		public bool AppActive {
			get { return appActive; }
			internal set {
				if( appActive == value )
					return;
				appActive = value;
				OnAppActiveChanged();
			}
		}
		bool appActive = true;

		event EventHandler appChanged;
		/// <summary>
		/// Occurs if the AppActive value changed
		/// </summary>
		public event EventHandler AppActiveChanged {
			add { appChanged += value; }
			remove { appChanged -= value; }
		}
		/// <summary>
		/// Occurs if the AppActive value changed
		/// </summary>
		protected virtual void OnAppActiveChanged() {
			// When the application loses the foreground, the popups above the topmost window that
			// is not a popup are closed.
			if( !AppActive )
				CloseUntilModal();
			if( appChanged != null )
				appChanged(this, EventArgs.Empty);
		}

		#region owned window logic
		/// <summary>
		/// Gets the most high level owner window handle
		/// Uses the owner or parent as relations
		/// </summary>
		/// <param name="p">start window handle</param>
		/// <returns>the most high level owner window</returns>
		protected static IntPtr GetDesktopParent(IntPtr p) {
			// following the owner path until top level
			int style = NativeFunctions.GetWindowLong(p, -16).ToInt32();
			// while p is a child window not a desktop window
			while( (style&0x40000000) != 0 ) {
				IntPtr owner = NativeFunctions.GetParent(p);
				if( owner == IntPtr.Zero )
					return p;
				p = owner;
				style = NativeFunctions.GetWindowLong(p, -16).ToInt32();
			}
			return p;
		}
		#endregion

		protected virtual void WindowShown(IntPtr hwnd) {
			IntPtr owner = NativeFunctions.GetWindowLong(hwnd, -8);
			// A window owned by a popup, or by a window already in the stack, closes everything
			// above its owner. A window with no owner closes popups down to the first window that
			// is not a popup.
			if( FindPopup(owner) != null ) {
				int index = FindWindow(owner);
				ClosePopups(index+1);
			} else if( owner == IntPtr.Zero ) {
				CloseUntilModal();
			} else {
				int index = FindWindow(owner);
				ClosePopups(index+1);
			}
			// Every shown top-level window is pushed, so later windows that are not popups also
			// mark the limit for closing.
			windowstack.Add(hwnd);
		}
		protected virtual void WindowHidden(IntPtr hwnd) {
			int index = windowstack.IndexOf(hwnd);
			if( index == -1 )
				return;
			ClosePopups(index);
			windowstack.Remove(hwnd);
			if( !AppActive )
				CloseUntilModal();
		}
		protected virtual void WindowClicked(IntPtr hwnd) {
			hwnd = GetDesktopParent(hwnd);
			int index = windowstack.IndexOf(hwnd);
			// Clicking a window in the stack keeps it and the windows below it. Clicking a window
			// outside the stack gives an index of -1, so 0 is passed and all closable popups are
			// closed.
			ClosePopups(index+1);
		}

		/// <summary>
		/// Occurs if a popup got visible
		/// </summary>
		public event EventHandler<GenericEventArgs<PopupInfo>> PopupShown;

		/// <summary>
		/// Occurs if a popup hidden
		/// </summary>
		public event EventHandler<GenericEventArgs<PopupInfo>> PopupHidden;

		#region Hook handling
		private void hookWndProc_EventHook(object sender, HookEventArgs e) {
			if( e.Handled || e.Code != HookProc.HC_ACTION )
				return;
			CWPSTRUCT s = CWPSTRUCT.FromHook(e);
			switch( s.WindowMessage ) {
				case WindowMessage.WM_WINDOWPOSCHANGED:
					Message m = s.Message;
					// Only top-level windows are tracked, so changes to child windows are ignored.
					if( m.HWnd == GetDesktopParent(m.HWnd) ) {
						if( IsIgnoreWindow(m.HWnd) )
							return;
						WINDOWPOS wpos = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
						const uint SWP_SHOWWINDOW = 0x0040, SWP_HIDEWINDOW = 0x0080;
						if( ((uint)wpos.flags & SWP_SHOWWINDOW) != 0 ) {
							WindowShown(m.HWnd);
						} else if( ((uint)wpos.flags & SWP_HIDEWINDOW) != 0 ) {
							WindowHidden(m.HWnd);
						}
					}
					break;
				case WindowMessage.WM_ACTIVATEAPP:
					m = s.Message;
					AppActive = m.WParam != IntPtr.Zero;
					break;
			}
		}

		void hookMouse_EventHook(object sender, HookEventArgs e) {
			if( e.Handled == true || e.Code != HookProc.HC_ACTION )	// parameter: nCode
				return;
			const int
				WM_LBUTTONDOWN = 0x0201,
				WM_RBUTTONDOWN = 0x0204,
				WM_MBUTTONDOWN = 0x0207,
				WM_NCLBUTTONDOWN = 0x00A1,
				WM_NCRBUTTONDOWN = 0x00A4,
				WM_NCMBUTTONDOWN = 0x00A7;
			switch( (int)(IntPtr)e.WParam ) {
				case WM_NCLBUTTONDOWN:
				case WM_NCRBUTTONDOWN:
				case WM_NCMBUTTONDOWN:
				case WM_LBUTTONDOWN:
				case WM_RBUTTONDOWN:
				case WM_MBUTTONDOWN:
					MouseHookStruct hookstruct = MouseHookStruct.FromHook(e);
					IntPtr hwnd = hookstruct.HOOKSTRUCT.hwnd;
					if( IsIgnoreWindow(hwnd) )
						return;
					hwnd = GetDesktopParent(hwnd);
					if( IsIgnoreWindow(hwnd) )
						return;
					WindowClicked(hwnd);
					break;
			}
		}
		bool IsIgnoreWindow(IntPtr hwnd) {
			string cname = NativeFunctions.GetClassName(hwnd);
			switch( cname) {
				// Combo box drop-down lists and shadow windows are skipped, so clicking or showing
				// them does not close popups.
				case "ComboLBox":
				case "SysShadow":
					return true;
			}

			// small hack to simple support dotnetbar controls in the popups
			if( popups.ContainsKey(hwnd) )	
				return false;
			// Control.FromChildHandle is slower performance
			Control control = Control.FromChildHandle(hwnd);
			// DotNetBar windows whose root is not a ribbon form are ignored, so their own popup
			// windows do not close ours.
			if( control != null && control.GetType().FullName.Contains("DevComponents.DotNetBar") ) {
				// find root
				Control owner = control;
				while( owner.Parent != null )
					owner = owner.Parent;
				// Form => Popups
				if( owner is DevComponents.DotNetBar.Office2007RibbonForm )
					return false;
				// other something
				if( owner.GetType().FullName.Contains("DevComponents.DotNetBar") )
					return true;
			}
			return false;
		}
		#endregion
	}
}
