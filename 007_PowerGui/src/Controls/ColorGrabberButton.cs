/*
 * Lets the user pick a screen color through a shared grabber instance. A mouse press subscribes
 * this button to three of the grabber's events and starts grabbing with the button as its
 * argument. While grabbing, each hot-spot color change redraws the button image as an ellipse of
 * that color under the magnifier picture. Selection or cancellation removes the handlers and
 * restores the plain picture, and a selection also passes the color on through
 * SelectedColorChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace PowerGui.Controls
{
    using MineTro.Utils.Win32;
    using ColorGrabberToolMagnifyGlass = MineTro.Utils.Win32.MagnifyGlassColorGrabber;
    using DevComponents.DotNetBar;
    public partial class ColorGrabberButton : ButtonX
    {
        /// <summary>
        /// Plain picture shown whenever no grab is running; each preview image also takes its size
        /// from it and is drawn with it on top.
        /// </summary>
        private System.Drawing.Bitmap _magnifyImage = global::PowerGui.Properties.Resources.WindowsMagnifyingGlass32x32;
        public ColorGrabberButton()
        {
            InitializeComponent();
            // Replaces the 97x50 size set by InitializeComponent so the button matches
            // DefaultSize.
            this.Size = new System.Drawing.Size(35, 35);
            this.Image = _magnifyImage;
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Cancels whatever grab the shared grabber is running when the form closes.
        /// </summary>
        void topLevelForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ColorGrabberToolMagnifyGlass.Instance.CancelGrabbing();
        }

        /// <summary>
        /// Handlers are removed first so later events from the shared grabber no longer reach this
        /// button; then the picture is restored and the color passed on.
        /// </summary>
        void Instance_ColorSelected(object sender, MineTro.Utils.Win32.ColorEventArgs e)
        {
            UnHookColorGrabberToolEvents();
            this.Image = _magnifyImage;
            //
            // Fire an event letting the client know of the new selected color
            //
            FireSelectedColorChangedEvent(e.Color);
        }

        private void UnHookColorGrabberToolEvents()
        {
            ColorGrabberToolMagnifyGlass.Instance.HotSpotColorChanged -= new EventHandler<MineTro.Utils.Win32.ColorEventArgs>(Instance_HotSpotColorChanged);
            ColorGrabberToolMagnifyGlass.Instance.ColorSelected -= new EventHandler<MineTro.Utils.Win32.ColorEventArgs>(Instance_ColorSelected);
            ColorGrabberToolMagnifyGlass.Instance.OperationCanceled -= new EventHandler(Instance_OperationCanceled);
        }

        private void HookUpColorGrabberToolEvents()
        {
            ColorGrabberToolMagnifyGlass.Instance.HotSpotColorChanged += new EventHandler<MineTro.Utils.Win32.ColorEventArgs>(Instance_HotSpotColorChanged);
            ColorGrabberToolMagnifyGlass.Instance.ColorSelected += new EventHandler<MineTro.Utils.Win32.ColorEventArgs>(Instance_ColorSelected);
            ColorGrabberToolMagnifyGlass.Instance.OperationCanceled += new EventHandler(Instance_OperationCanceled);
        }

        /// <summary>
        /// The setter keeps the value in the base control, but the getter always reports an empty
        /// string.
        /// </summary>
        public override string Text
        {
            set
            {
                base.Text = value;
            }
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Builds a fresh ARGB bitmap the size of the picture, fills an ellipse with the hot-spot
        /// color and then paints the picture over it. For a 32x32 picture the ellipse sits at (2,2)
        /// and is 32 - 10.67 - 3, about 18.3 pixels, across.
        /// </summary>
        void Instance_HotSpotColorChanged(object sender, MineTro.Utils.Win32.ColorEventArgs e)
        {
            Bitmap newImage = new Bitmap(_magnifyImage.Width, _magnifyImage.Height,System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(newImage))
            {
                using (System.Drawing.Brush br = new SolidBrush(e.Color))
                {
                    g.FillEllipse(br, 
                        new System.Drawing.RectangleF(2f,2f,newImage.Width
                        - (newImage.Width/3f) -3,newImage.Height-(newImage.Height/3f)-3));
                }
                g.DrawImage(_magnifyImage, 
                    new System.Drawing.RectangleF(0,0,(float)newImage.Width,(float)newImage.Height),
                    new System.Drawing.RectangleF(0,0,(float)(_magnifyImage.Width),(float)(_magnifyImage.Height)),
                    System.Drawing.GraphicsUnit.Pixel);
            }
            this.Image = newImage;
            
            this.Refresh();
        }

        void Instance_OperationCanceled(object sender, EventArgs e)
        {
            UnHookColorGrabberToolEvents();
            this.Image = _magnifyImage;
        }

        protected override Size DefaultSize
        {
            get
            {
                return new System.Drawing.Size(35, 35);
            }
        }

        /// <summary>
        /// The handlers are attached before StartGrabbing so that events raised once grabbing
        /// begins reach this button.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            HookUpColorGrabberToolEvents();
            ColorGrabberToolMagnifyGlass.Instance.StartGrabbing(this);
        }

        public event EventHandler<ColorEventArgs> SelectedColorChanged;

        /// <summary>
        /// Nothing is raised when there are no subscribers or when the color is Color.Empty.
        /// </summary>
        private void FireSelectedColorChangedEvent(Color color)
        {
            if (this.SelectedColorChanged != null && color != System.Drawing.Color.Empty)
            {
                this.SelectedColorChanged(this, new ColorEventArgs(color));
            }
        }


    }
}
