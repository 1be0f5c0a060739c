/*
 * Shows a borderless popup window beside an owner control and reports while it is open. A caller
 * sets Size first, because positioning reads the popup's current size. Popup converts an owner
 * rectangle to screen coordinates, GetPopupLocation picks a point on the chosen side, and the
 * point is clamped to the owner screen's working area. PopupImpl then copies the animation and
 * activation settings into a PopupInfo and hands it to PopupManager.Shared. The PopupInfo's
 * PoppingChanged event updates Popping, which raises this control's own PoppingChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class PopupControl : UserControl
	{
		#region Fields

		private AnimationType _animationType;
		private PopupSide _popupLocation = PopupSide.BottomRight;
		private AnimationDirection _animationDirection = AnimationDirection.Downward;
		private bool popping;
		/// <summary>
		/// Starts at PopupInfo.GetSystemAnimationMillis(); the AnimationMillis setter accepts only
		/// 0 to 5000.
		/// </summary>
		private int animationMS = PopupInfo.GetSystemAnimationMillis();
		private bool activate = true;

		#endregion

		public PopupControl()
		{
		}

		public PopupControl(Control content)
		{
			if (content == null)
			{
				throw new ArgumentNullException();
			}
			// The popup takes the content's size before adopting it, so positioning uses that
			// size.
			this.Size = content.Size;
			content.Parent = this;
		}


		#region Public Attributes

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// Style and ExStyle replace the base values rather than adding to them; the shadow
				// class style is added only when system drop shadows are on and the version check
				// passes.
				cp.Style = unchecked((int)(0x80000000));
				cp.ExStyle = 136;
				if (SystemInformation.IsDropShadowEnabled
					&& Environment.OSVersion.Version.Major >= 5 && Environment.OSVersion.Version.Minor >= 1)
				{
					cp.ClassStyle = cp.ClassStyle | 0x20000; // CS_DROPSHADOW
				}
				return cp;
			}
		}

		public virtual PopupSide PopupSide
		{
			get
			{
				return _popupLocation;
			}
			set
			{
				if (_popupLocation == value)
					return;
				_popupLocation = value;
			}
		}
		public virtual AnimationDirection AnimationDirection
		{
			get
			{
				return _animationDirection;
			}
			set
			{
				if (_animationDirection == value)
					return;
				_animationDirection = value;
			}
		}
		public virtual AnimationType AnimationType
		{
			get
			{
				return _animationType;
			}
			set
			{
				if (_animationType == value)
					return;
				_animationType = value;
			}
		}
		public virtual int AnimationMillis
		{
			get
			{
				return animationMS;
			}
			set
			{
				if (value < 0 || value > 5000)
				{
					throw new ArgumentOutOfRangeException("value", "value not in [0 5000]");
				}
				animationMS = value;
			}
		}
		public bool ActivatePopup
		{
			get
			{
				return activate;
			}
			set
			{
				activate = value;
			}
		}

		#endregion

		#region Popping state

		public bool Popping
		{
			get
			{
				return popping;
			}
			// Only PopupImpl's handler sets this; an unchanged value raises no event.
			internal set
			{
				if (popping == value)
					return;
				popping = value;
				OnPoppingChanged(EventArgs.Empty);
			}
		}
		public event EventHandler PoppingChanged;
		protected virtual void OnPoppingChanged(EventArgs e)
		{
			if (PoppingChanged != null)
				PoppingChanged(this, e);
		}

		public virtual void Popdown()
		{
			PopupManager.Shared.Popdown(this);
		}

		public void Popup(Control owner)
		{
			Popup(owner, owner.DisplayRectangle);
		}
		public void Popup(Control owner, Rectangle rect)
		{
			// rect is in the owner's client coordinates and becomes a screen rectangle, so
			// placement and clamping work in screen space.
			rect = owner.RectangleToScreen(rect);
			Rectangle workingArea = Screen.FromControl(owner).WorkingArea;
			Point pt = GetPopupLocation(rect, this.PopupSide, this.Size, workingArea);
			Popup(owner, pt);
		}
		public virtual void Popup(Control owner, Point location)
		{
			Rectangle workingArea = Screen.FromControl(owner).WorkingArea;
			// Right and bottom are clamped before left and top, so a popup larger than the working
			// area keeps its top-left corner visible. For example, with a working area 0 to 1024
			// wide and a popup 1200 wide at X=100, 1300 > 1024 moves X to -176, and then -176 < 0
			// sets X=0.
			if (location.X + this.Width > workingArea.Right)
			{
				location.X = (workingArea.Right - this.Width);
			}
			if (location.Y + this.Height > workingArea.Bottom)
			{
				location.Y = (workingArea.Bottom - this.Height);
			}
			if (location.X < workingArea.X)
			{
				location.X = workingArea.X;
			}
			if (location.Y < workingArea.Y)
			{
				location.Y = workingArea.Y;
			}

			Location = location;
			PopupImpl(owner);
		}

		protected void PopupImpl(Control owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			// The settings are copied when the popup is shown, so changing them later affects only
			// the next Popup call.
			PopupInfo pi = new PopupInfo(this, owner);
			pi.AnimationType = this.AnimationType;
			pi.AnimationMillis = AnimationMillis;
			pi.AnimationDirection = this.AnimationDirection;
			pi.Activate = ActivatePopup;

			// Each call attaches a handler to a new PopupInfo, so Popping follows the most
			// recently shown instance.
			pi.PoppingChanged +=
				delegate
				{
					Popping = pi.Popping;
				};
			PopupManager.Shared.ShowPopup(pi);
		}

		public static Point GetPopupLocation(Rectangle ownerRect,
			PopupSide side, Size popupSize, Rectangle workingArea)
		{
			// y and x are chosen independently, each with its own fallback for the working area.
			int x, y;

			// determine "y" value
			switch (side)
			{
				// Any other side value falls into the bottom and right branches, so it behaves
				// like BottomRight.
				default:	// "default-work" follows
				case PopupSide.BottomLeft:
				case PopupSide.BottomRight:
					y = ownerRect.Bottom;
					// The popup moves above the owner only when it overflows below and fits above:
					// with Top=700, Bottom=720, height 100 and a working bottom of 768, 820 > 768
					// and 600 fits, so y=600.
					if (y + popupSize.Height > workingArea.Bottom &&
						ownerRect.Top - popupSize.Height >= workingArea.Top)
					{
						y = ownerRect.Top - popupSize.Height;
					}
					break;
				case PopupSide.TopLeft:
				case PopupSide.TopRight:
					y = ownerRect.Top - popupSize.Height;
					if (y < workingArea.Y &&
						ownerRect.Bottom + popupSize.Height <= workingArea.Bottom)
					{
						y = ownerRect.Bottom;
					}
					break;
				case PopupSide.RightUp:
				case PopupSide.LeftUp:
					//at Bottom of Orign
					y = ownerRect.Bottom - popupSize.Height;
					if (y < workingArea.Y)
					{
						y = workingArea.Y;
					}
					break;
				case PopupSide.RightDown:
				case PopupSide.LeftDown:
					//at Top of Origin
					y = ownerRect.Top;
					if (y + popupSize.Height > workingArea.Bottom)
					{
						y = workingArea.Bottom - popupSize.Height;
					}
					break;
			}

			// determine "x" value
			switch (side)
			{
				default:	// "default-work" follows;
				case PopupSide.BottomRight:
				case PopupSide.TopRight:
					x = ownerRect.Left;
					if (x + popupSize.Width > workingArea.Right)
					{
						x = (workingArea.Right - popupSize.Width);
					}
					break;
				case PopupSide.BottomLeft:
				case PopupSide.TopLeft:
					// Left-of-owner placement is clamped to the left edge instead of flipping to
					// the right.
					x = ownerRect.Left - popupSize.Width;
					if (x < workingArea.Left)
					{
						x = workingArea.Left;
					}
					break;
				case PopupSide.RightUp:
				case PopupSide.RightDown:
					x = ownerRect.Right;
					// The popup moves to the owner's left only when the right side overflows and
					// the left side fits.
					if (x + popupSize.Width > workingArea.Right &&
						ownerRect.Left - popupSize.Width >= workingArea.Left)
					{
						x = ownerRect.Left - popupSize.Width;
					}
					break;
				case PopupSide.LeftUp:
				case PopupSide.LeftDown:
					x = ownerRect.Left - popupSize.Width;
					if (x < workingArea.Left &&
						ownerRect.Right + popupSize.Width <= workingArea.Right)
					{
						x = ownerRect.Right;
					}
					break;
			}
			return new Point(x, y);
		}
		#endregion
	}
}
