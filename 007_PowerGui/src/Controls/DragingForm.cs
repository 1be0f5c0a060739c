using System.Windows.Forms;
using System.Drawing;
using PowerGui.Utils;

namespace PowerGui.Controls {
    /// <summary>
    /// Special form that paints an user specific image on its surface.
    /// For dragging a control.
    /// </summary>
    public class DragingForm: Form {
        private Size mouseOffset;
        private Image image;

        public DragingForm() {
            //Win32 child (web browser) can get focus, Draw remains valid.
            this.SetStyle( ControlStyles.Opaque, true); //!
            this.SetStyle( ControlStyles.AllPaintingInWmPaint, true); //!
            this.SetStyle( ControlStyles.UserPaint, true); //!

            //this doesnt eat all the input
            this.SetStyle( ControlStyles.ContainerControl, false);
            this.SetStyle( ControlStyles.Selectable, false);
            this.SetStyle( ControlStyles.StandardClick, false);
            this.SetStyle( ControlStyles.StandardDoubleClick, false);
            this.SetStyle( ControlStyles.UserMouse, false);

            //We don't need them for such small form, and better perfs
            this.SetStyle( ControlStyles.SupportsTransparentBackColor, false);
            this.SetStyle( ControlStyles.CacheText, false);


            // A disabled form takes no input, so mouse events during the drag go to the windows
            // underneath.
            this.Enabled= false;

            this.StartPosition= FormStartPosition.Manual;
            this.TopMost= true;
            this.ShowInTaskbar= false;
            this.FormBorderStyle= FormBorderStyle.None;
            // Opacity below 1 makes WinForms use a layered window, which WS_EX_LAYERED also
            // requests.
            this.Opacity= 0.6;
        }

        #region Win 32 code
        protected override CreateParams CreateParams {
            get {
                CreateParams p = base.CreateParams;
                // WS_EX_TRANSPARENT combined with layering lets mouse clicks pass through to the
                // window below the preview.
                p.ExStyle |= unchecked((int)(WS.WS_EX_LAYERED | WS.WS_EX_TRANSPARENT));
                return p;
            }
        }

        protected override bool ShowWithoutActivation {
            get {
                return true;
            }
        }
        #endregion 

        #region Tracking
        /// <summary>
        /// Mouse position relative to the dragged control. So that the window is positionned to keep the mouse
        /// on the same point relative to the control (otherwise the control would "jump" to keep its origin
        /// under the cursor.
        /// </summary>
        public Size MouseOffset {
            get { return this.mouseOffset; }
            set { this.mouseOffset= value; }
        }

        /// <summary>
        /// Image that will be painted.
        /// You may want to update the Window after
        /// </summary>
        public Image Image {
            get{ return this.image; }
            set {
                // Assigning the same image does nothing. Assigning null keeps the current size, so
                // OnPaint draws the crossed-out box.
                if( this.image == value ) return;
                this.image= value;
                if( this.image != null)
                    this.Size= this.image.Size;
                this.Invalidate();
                this.MoveToMouse();
            }
        }

        /// <summary>
        /// Make a snapshot of the portion of the control that is visible and display it under the mouse cursor without actually showing.
        /// </summary>
        public void StartTracking( Control c ) { StartTracking( c, c.ClientRectangle); }
        public virtual void StartTracking( Control c, Rectangle rect ) {
            this.Track( c, rect);
            this.MoveToMouse();
            this.ShowNoActivate();
        }

        public void Track( Control c ) { this.Track( c, c.ClientRectangle); }
        public virtual void Track( Control c, Rectangle rect ) {
            this.Image= Snapshot.GetSnapshot( c, rect);
            Point p= c.PointToScreen( rect.Location);
            Point mouse= Control.MousePosition;
            // The offset is the snapshot corner minus the cursor position. For example, a corner
            // at (100, 50) with the cursor at (130, 70) gives (-30, -20), which keeps the cursor
            // over the same point of the image.
            this.MouseOffset= new Size( p.X - mouse.X, p.Y - mouse.Y);
            this.MoveToMouse();
        }

        /// <summary>
        /// Taking into account the last mouse position since the tracking was started and the mouse offset
        /// </summary>
        public void MoveToMouse() {
            // Point plus Size offsets the point, so the window's corner follows the cursor at a
            // fixed distance.
            this.Location= Control.MousePosition + MouseOffset;
            if( this.Image != null) this.Size= this.Image.Size;
        }

        /// <summary>
        /// Shows the window and ensures it does not become the active window.
        /// </summary>
        public void ShowNoActivate() {
            // This goes through Win32 instead of Show so that the preview never takes focus from
            // the control being dragged.
            Win32.ShowWindow( this, Win32.ShowWindowCmd.SW_SHOWNOACTIVATE);
        }
        #endregion

        protected override void OnPaint( PaintEventArgs e ) {
            //paint background
            e.Graphics.FillRectangle( Brushes.White, e.Graphics.ClipBounds);
            if( image != null)
                e.Graphics.DrawImage( this.image, 0, 0 , this.Width, this.Height);
            else {
                //(Currently, we just paint a rectangle with an X through it)
                Rectangle r= new Rectangle( 2, 2, this.Width - 4, this.Height - 4);
                e.Graphics.DrawLine( Pens.Red, r.Location, new PointF( r.Right, r.Bottom));
                e.Graphics.DrawLine( Pens.Red, new PointF( r.X, r.Bottom), new PointF( r.Right, r.Top));
                e.Graphics.DrawRectangle( Pens.Black, r);
            }
            base.OnPaint (e);
        }
    }
}
