/*
 * Shows a borderless window next to an owner control and hands it to the shared PopupManager for
 * display and animation. Popup(owner, rect) turns the rectangle into screen coordinates and asks
 * PopupControl.GetPopupLocation for a point based on PopupSide. Popup(owner, point) then keeps the
 * window inside the screen's working area, sets Location and calls PopupImpl. PopupImpl copies the
 * animation and activation settings into a PopupInfo. The Popping property follows the PopupInfo's
 * Popping value through an event handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PowerGui.Utils;

namespace PowerGui.Controls {
    public class PopupForm: Form {
        private PopupSide _popupLocation= PopupSide.BottomRight;
        private AnimationType _animationType;
        private AnimationDirection _animationDirection= AnimationDirection.Downward;
        private bool popping;
        /// <summary>
        /// The duration starts from the system animation time given by PopupInfo; AnimationMillis
        /// then limits it to 0–5000.
        /// </summary>
        private int animationMS= PopupInfo.GetSystemAnimationMillis();
        private bool activate= true;

        public PopupForm() {
            //given look
            this.FormBorderStyle= FormBorderStyle.None;
            //given behavior,
            this.StartPosition= FormStartPosition.Manual;
        }

        public PopupForm( Control content ) : this () {
            // The form takes the content's size before adopting it as a child, so the popup opens
            // exactly as large as the content.
            if( content == null )
                throw new ArgumentNullException();
            this.Size= content.Size;
            content.Parent= this;
        }


        //-------------------
        protected override void SetVisibleCore( bool value ) {
            // The base method is never called, so Show, Hide and setting Visible have no effect
            // through the normal Form path.
            return;
        }

        //-------------------
        protected override CreateParams CreateParams {
            get {
                CreateParams p= base.CreateParams;
                // Style and ExStyle are replaced rather than combined with the base values, so
                // only these popup, tool-window and topmost flags apply.
                p.Style= unchecked( (int)WS.WS_POPUP );
                p.ExStyle= (int)(WS.WS_EX_TOOLWINDOW | WS.WS_EX_LEFT | WS.WS_EX_TOPMOST);

                // If XP && !Win Classic
                if( SystemInformation.IsDropShadowEnabled && Environment.OSVersion.Version >= new Version( 5, 1 ) ) {
                    p.ClassStyle|= (int)CS.CS_DROPSHADOW;
                }
                return p;
            }
        }

        /// <summary>
        /// Specifies the position and alignment of the popup in relation to its owner.
        /// </summary>
        /// <value>The popup side.</value>
        public virtual PopupSide PopupSide {
            get {
                return _popupLocation;
            }
            set {
                if(_popupLocation == value) {
                    return;
                }
                _popupLocation = value;
            }
        }


        /// <value>The animation direction.</value>
        public virtual AnimationDirection AnimationDirection {
            get {
                return _animationDirection;
            }
            set {
                if(_animationDirection == value) {
                    return;
                }
                _animationDirection= value;
            }
        }

        /// <summary>
        /// The transition animation used when the popup appears or closes.
        /// </summary>
        public virtual AnimationType AnimationType {
            get {
                return _animationType;
            }
            set {
                if(_animationType == value) {
                    return;
                }
                _animationType= value;
            }
        }

        /// <summary>
        /// Gets or sets the amount of time that should be spent in
        /// animating the opening and closing of the popup.
        /// </summary>
        public virtual int AnimationMillis {
            get {
                return animationMS;
            }
            set {
                // For example, 0 and 5000 are accepted, while -1 or 6000 throw.
                if( value < 0 || value > 5000)
                    throw new ArgumentOutOfRangeException( "value", "value not in [0 5000]");
                animationMS= value;
            }
        }

        public bool ActivatePopup {
            get { return activate; }
            set { activate= value; }
        }

        public bool Popping {
            get { return popping; }
            // Only code in this assembly can set this, and PoppingChanged fires only when the
            // value actually changes.
            internal set {
                if( popping == value)
                    return;
                popping= value;
                OnPoppingChanged(EventArgs.Empty);
            }
        }

        public event EventHandler PoppingChanged;

        protected virtual void OnPoppingChanged(EventArgs e) {
            if( PoppingChanged != null )
                PoppingChanged( this, e);
        }

        public virtual void Popdown() {
            // Closing is left to the shared manager, which also handles showing.
            PopupManager.Shared.Popdown( this);
        }

        /// <param name="owner">The control related to the popup (position).</param>
        public void Popup( Control owner ) {
            Popup( owner, owner.DisplayRectangle);
        }

        public void Popup( Control owner, Rectangle rect ) {
            //rect is position for the popup according to a corner: see PopupSide
            rect= owner.RectangleToScreen( rect);
            Rectangle work= Screen.FromControl( owner ).WorkingArea;

            Point p= PopupControl.GetPopupLocation( rect, this.PopupSide, this.Size, work);
            Popup( owner, p);
        }

        public virtual void Popup( Control owner, Point location ) {
           Rectangle work = Screen.FromControl(owner).WorkingArea;
            // Example: with a working area from 0 to 1024 wide and a popup 200 wide, X = 900 is
            // moved to 824. The right and bottom edges are checked before the left and top, so a
            // popup larger than the area stays aligned to its top-left corner.
            if (location.X + this.Width > work.Right) {
                location.X = work.Right - this.Width;
            }
            if (location.Y + this.Height > work.Bottom) {
                location.Y = work.Bottom - this.Height;
            }
            if (location.X < work.X) {
                location.X = work.X;
            }
            if (location.Y < work.Y) {
                location.Y = work.Y;
            }

            Location= location;
            PopupImpl( owner);
        }

        protected void PopupImpl( Control owner ) {
            if( owner == null)
                throw new ArgumentNullException("owner");

            // The settings are value types copied at this moment, so changing the form's
            // properties later does not affect a popup that is already showing.
            PopupInfo pi = new PopupInfo( this, owner);
            pi.AnimationType = this.AnimationType;
            pi.AnimationMillis = this.AnimationMillis;
            pi.AnimationDirection = this.AnimationDirection;
            pi.Activate= this.ActivatePopup;
            // Popping follows the PopupInfo's state, and PoppingChanged is raised from there.
            pi.PoppingChanged +=  (sender, e) => this.Popping = pi.Popping;

            PopupManager.Shared.ShowPopup( pi);
        }
    }
}
