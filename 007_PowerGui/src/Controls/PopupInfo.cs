/*
 * Holds the settings and live state for showing one control as a popup beside an owner: the popup,
 * its owner, the owner's outermost ancestor, the animation kind, duration and direction, and
 * whether showing should activate it. Popping raises PoppingChanged only when its value actually
 * changes. UsedAnimationType turns unknown kinds into the system menu animation setting, and
 * GetAnimateWindowFlags turns that into a flag value.
 */
using MineTro.Utils;
using System;
using System.Windows.Forms;

namespace PowerGui.Controls {
	public class PopupInfo {
		readonly Control popup;
		readonly Control owner;
		readonly Control topOwner;
		AnimationType animation;
		int animationMS = GetSystemAnimationMillis();
		AnimationDirection side = AnimationDirection.Downward;
		bool activate = true;

		public PopupInfo(Control popup, Control owner) {
			if( popup == null )
				throw new ArgumentNullException("popup");
			if( owner == null )
				throw new ArgumentNullException("owner");
			this.popup = popup;
			this.owner = owner;
			this.topOwner = owner;
			// Walks Parent links so TopOwner is the outermost ancestor; an owner without a parent
			// is its own TopOwner.
			while( topOwner.Parent != null )
				topOwner = topOwner.Parent;
		}

		public Control Popup {
			get { return popup; }
		}
		public Control Owner {
			get { return owner; }
		}
		public Control TopOwner {
			get { return topOwner; }
		}
		public AnimationType AnimationType {
			get { return animation; }
			set { animation = value; }
		}
		public int AnimationMillis {
			get { return animationMS; }
			set {
				// Both bounds are inclusive, so 0 and 5000 are accepted.
				if( value < 0 || value > 5000 )
					throw new ArgumentOutOfRangeException("value", "value not in [0 5000]");
				animationMS = value;
			}
		}
		public AnimationDirection AnimationDirection {
			get { return side; }
			set { side = value; }
		}
		public bool Activate {
			get { return activate; }
			set { activate = value; }
		}

		event EventHandler popChanged;
		public event EventHandler PoppingChanged {
			add { popChanged += value; }
			remove { popChanged -= value; }
		}

		bool popping;
		public bool Popping {
			get { return popping; }
			internal set {
				// Returning on an equal value keeps handlers from firing when nothing changed.
				if( popping == value )
					return;
				popping = value;
				if( popChanged != null )
					popChanged(this, EventArgs.Empty);
			}
		}
		public bool Contains(Control ctrl) {
			// True when ctrl is the popup itself or any control nested inside it; a null ctrl
			// gives false.
			while( ctrl != null ) {
				if( ctrl == Popup )
					return true;
				ctrl = ctrl.Parent;
			}
			return false;
		}

		public AnimationType UsedAnimationType {
			get {
				switch( AnimationType ) {
					case AnimationType.None:
					case AnimationType.Fade:
					case AnimationType.Slide:
						return AnimationType;
					default:
						// Any other value gives Fade when menu animation and fading are on, Slide
						// when only animation is on, and None otherwise.
						return GetSystemAnimationType();
				}
			}
		}

		/// <summary>
		/// Gets the flags used for animate this PopupInfo
		/// </summary>
		public int GetAnimateWindowFlags() {
			// None falls through to the final return and gets the same blend flag as Fade.
			switch( UsedAnimationType ) {
				case AnimationType.Fade:
					// AW_BLEND
					return 0x00080000;
				case AnimationType.Slide:
					// AW_SLIDE | side
					return 0x00040000 | (int)AnimationDirection;
			}
			// AW_BLEND
			return 0x00080000;
		}

		public static AnimationType GetSystemAnimationType() {
			if( SystemInformation.IsMenuAnimationEnabled )
				if( SystemInformation.IsMenuFadeEnabled )
					return AnimationType.Fade;
				else
					return AnimationType.Slide;
			else
				return AnimationType.None;
		}
		/// <summary>
		/// A fixed 200 ms, which is also the default for animationMS.
		/// </summary>
		public static int GetSystemAnimationMillis() {
			return 200;
		}
	}
}
