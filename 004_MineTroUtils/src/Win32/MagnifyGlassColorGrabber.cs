/*
 * A borderless 64x64 topmost window that follows the mouse and shows a 4x magnified view of the
 * screen around the cursor, so the user can pick a colour. Show starts a global mouse/keyboard
 * hook, hides the cursor and captures the whole virtual screen once. Each mouse move repositions
 * the window and repaints it, and OnPaint merges the magnified capture into an overlay bitmap and
 * reports the hotspot pixel's colour. A left click raises ColorSelected with the last hotspot
 * colour and closes the window, Escape raises OperationCanceled, and a timer refreshes the cached
 * capture every five seconds on a background worker.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
namespace MineTro.Utils.Win32
{
    public class MagnifyGlassColorGrabber : Form
    {

        /// <summary>
        /// Win32 values for SetWindowPos (topmost, no activation), ShowWindow (show without
        /// activating) and SetWindowLong (owner window index), used in Show and in the Location
        /// setter.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int GWL_HWNDPARENT = -8;

        #region MagnifierEnums
        /// <summary>
        /// Win32 window style bits; composite members are ORs of single bits, and some names share
        /// a value (WS_GROUP with WS_MINIMIZEBOX, WS_TABSTOP with WS_MAXIMIZEBOX).
        /// </summary>
        public enum WindowStyle : int
        {
            WS_OVERLAPPED = 0x00000000,
            WS_POPUP = unchecked((int)0x80000000),
            WS_CHILD = 0x40000000,
            WS_MINIMIZE = 0x20000000,
            WS_VISIBLE = 0x10000000,
            WS_DISABLED = 0x08000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_CLIPCHILDREN = 0x02000000,
            WS_MAXIMIZE = 0x01000000,
            WS_CAPTION = 0x00C00000,     /* WS_BORDER | WS_DLGFRAME  */
            WS_BORDER = 0x00800000,
            WS_DLGFRAME = 0x00400000,
            WS_VSCROLL = 0x00200000,
            WS_HSCROLL = 0x00100000,
            WS_SYSMENU = 0x00080000,
            WS_THICKFRAME = 0x00040000,
            WS_GROUP = 0x00020000,
            WS_TABSTOP = 0x00010000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_MAXIMIZEBOX = 0x00010000,
            WS_TILED = WS_OVERLAPPED,
            WS_ICONIC = WS_MINIMIZE,
            WS_SIZEBOX = WS_THICKFRAME,
            WS_TILEDWINDOW = WS_OVERLAPPEDWINDOW,
            WS_OVERLAPPEDWINDOW = (WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX),
            WS_POPUPWINDOW = (WS_POPUP | WS_BORDER | WS_SYSMENU),
            WS_CHILDWINDOW = (WS_CHILD)
        }

        public enum WindowStyleEx : int
        {
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_NOPARENTNOTIFY = 0x00000004,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_ACCEPTFILES = 0x00000010,
            WS_EX_TRANSPARENT = 0x00000020,
            WS_EX_MDICHILD = 0x00000040,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_CONTEXTHELP = 0x00000400,
            WS_EX_RIGHT = 0x00001000,
            WS_EX_LEFT = 0x00000000,
            WS_EX_RTLREADING = 0x00002000,
            WS_EX_LTRREADING = 0x00000000,
            WS_EX_LEFTSCROLLBAR = 0x00004000,
            WS_EX_RIGHTSCROLLBAR = 0x00000000,
            WS_EX_CONTROLPARENT = 0x00010000,
            WS_EX_STATICEDGE = 0x00020000,
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_OVERLAPPEDWINDOW = (WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE),
            WS_EX_PALETTEWINDOW = (WS_EX_WINDOWEDGE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST),
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOINHERITLAYOUT = 0x00100000,
            WS_EX_LAYOUTRTL = 0x00400000,
            WS_EX_COMPOSITED = 0x02000000,
            WS_EX_NOACTIVATE = 0x08000000
        }
        #endregion

        /// <summary>
        /// Offset of the cursor inside the window: with the cursor at (500,300) the window's
        /// top-left sits at (478,278), so the cursor lands on pixel (22,22), the same pixel OnPaint
        /// reads as the hotspot.
        /// </summary>
        Point _relativeMouseCursorPoint = new Point(22, 22);
        MouseKeyboardHook _systemHook;
        /// <summary>
        /// Last hotspot colour seen in OnPaint; a left click selects this value.
        /// </summary>
        Color _previousColor;
        /// <summary>
        /// Cached capture of the whole virtual screen that the magnifier reads from instead of the
        /// live screen; RefreshScreenShot updates it.
        /// </summary>
        Bitmap _pseudoScreenshot;
        /// <summary>
        /// Latest capture from the background worker, merged into the cache on the UI thread.
        /// </summary>
        Bitmap _newScreenshot;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.BackgroundWorker backgroundWorkerScreenshotTaker;

        /// <summary>
        /// UserPaint with AllPaintingInWmPaint leaves all drawing to OnPaint, and the window is
        /// placed so the cursor falls on the hotspot. The hook is built here but started only in
        /// Show. InitializeComponent has to run first because it creates the background worker
        /// whose events are wired at the end.
        /// </summary>
        public MagnifyGlassColorGrabber()
        {
            InitializeComponent();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            Location = new Point(MousePosition.X - _relativeMouseCursorPoint.X, MousePosition.Y - _relativeMouseCursorPoint.Y);
            this.DoubleBuffered = false;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;

            _systemHook = new MouseKeyboardHook(false, false);
            _systemHook.SupressMouseClicks = true;
            _systemHook.OnMouseActivity += new MouseEventHandler(_systemHook_OnMouseActivity);
            _systemHook.KeyUp += new KeyEventHandler(_systemHook_KeyUp);

            backgroundWorkerScreenshotTaker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorkerScreenshotTaker_DoWork);
            backgroundWorkerScreenshotTaker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorkerScreenshotTaker_RunWorkerCompleted);
        }


        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
        /// <summary>
        /// Every paint forces the size back to 64x64 and, once a capture exists, builds the frame
        /// off-screen: the magnified screen is drawn into a temporary bitmap, merged pixel by pixel
        /// into a fresh copy of the overlay resource, and the result is drawn at the origin.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.Width = 64;
            this.Height = 64;
            if (_pseudoScreenshot != null)
            {
                using (Bitmap magnifyingOverlay = new Bitmap(MineTro.Utils.Properties.Resources.WindowsMagnifyingGlassData64x64))
                {
                    using (Bitmap screenshot = new Bitmap(Width, Height))
                    {
                        using (Graphics g = Graphics.FromImage(screenshot))
                        {
                            DrawMagnifiedBackground(g);
                        }


                        int height = magnifyingOverlay.Height;
                        int width = magnifyingOverlay.Width;

                        // Both bitmaps are locked as 32bpp ARGB, so each pixel is four bytes in
                        // memory order blue, green, red, alpha, and each row starts Stride bytes
                        // after the one before.
                        BitmapData overlayData = magnifyingOverlay.LockBits(
                               new Rectangle(0, 0, width, height),
                               ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                        BitmapData screenShowData = screenshot.LockBits(
                               new Rectangle(0, 0, screenshot.Width, screenshot.Height),
                               ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                        unsafe
                        {
                            byte* imOverlayPtr = (byte*)overlayData.Scan0;
                            byte* imSSPtr = (byte*)screenShowData.Scan0;
                            for (int x = 0; x < width; x++)
                            {
                                for (int y = 0; y < height; y++)
                                {
                                    byte* currentPixel = (imOverlayPtr + (y * overlayData.Stride) + (x * 4));
                                    byte blue = *currentPixel;
                                    byte green = *(currentPixel + 1);
                                    byte red = *(currentPixel + 2);
                                    byte alpha = *(currentPixel + 3);
                                    // Overlay pixels that are pure green or pure red act as a
                                    // mask: they take the magnified screenshot pixel at the same
                                    // position, while every other pixel keeps the overlay's
                                    // colour.
                                    if ((red == 0 && green == 255 && blue == 0)
                                        || (red == 255 && green == 0 && blue == 0))
                                    {
                                        byte* resultPixel = (imSSPtr + (y * screenShowData.Stride) + (x * 4));
                                        *currentPixel = *resultPixel;
                                        *(currentPixel + 1) = *(resultPixel + 1);
                                        *(currentPixel + 2) = *(resultPixel + 2);
                                        *(currentPixel + 3) = *(resultPixel + 3);
                                    }
                                    // This is read after the mask step, so at (22,22) the reported
                                    // colour is the screenshot's if the overlay is masked there
                                    // and the overlay's own otherwise; the event fires only when
                                    // the colour differs from the last one.
                                    if (x == _relativeMouseCursorPoint.X && y == _relativeMouseCursorPoint.Y)
                                    {
                                        Color c = Color.FromArgb(*(currentPixel + 3), *(currentPixel + 2), *(currentPixel + 1), *currentPixel);
                                        if (_previousColor != c)
                                        {
                                            this.FireHotSpotColorChangedEvent(c);
                                            _previousColor = c;
                                        }
                                    }
                                }
                            }
                        }
                        // Unlocking the ReadWrite lock writes the merged pixels back into the
                        // overlay before it is drawn.
                        magnifyingOverlay.UnlockBits(overlayData);
                        screenshot.UnlockBits(screenShowData);

                        e.Graphics.DrawImageUnscaled(magnifyingOverlay, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Fills g with a 4x enlargement: a small bitmap is filled from the cached capture and then
        /// stretched over the whole window. Subtracting the VirtualScreen origin turns the window's
        /// screen coordinates into offsets within the virtual-screen capture.
        /// </summary>
        private void DrawMagnifiedBackground(Graphics g)
        {
            using (Region reg = new Region())
            {
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                // The area is Width/4 by Height/4, which is 16x16. It is taken from the cached
                // capture, in virtual-screen coordinates, starting 17 pixels right of and below the
                // window's top-left corner, so that once scaled by 4 the hotspot shows the cursor pixel.
                int scaleFactor = 4;
                using (Bitmap magnifiedArea = new Bitmap(Width / scaleFactor, Height / scaleFactor))
                {
                    using (Graphics mg = Graphics.FromImage(magnifiedArea))
                    {
                        mg.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        mg.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        Rectangle targetBounds = new Rectangle(0, 0, magnifiedArea.Width, magnifiedArea.Height);
                        RectangleF sourceBounds = new RectangleF(Bounds.X - SystemInformation.VirtualScreen.X + _relativeMouseCursorPoint.X - _relativeMouseCursorPoint.X / scaleFactor,
                            Bounds.Y - SystemInformation.VirtualScreen.Y + _relativeMouseCursorPoint.Y - _relativeMouseCursorPoint.Y / scaleFactor,
                            magnifiedArea.Width,
                                                         magnifiedArea.Height);
                        mg.DrawImage(_pseudoScreenshot, targetBounds, sourceBounds, GraphicsUnit.Pixel);
                    }
                    // Nearest-neighbour scaling with a half-pixel offset turns each captured pixel
                    // into an even 4x4 block, so the hotspot shows one exact screen colour rather
                    // than a blend.
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    g.DrawImage(magnifiedArea, new Rectangle(0, 0, Width, Height));
                }

            }
        }

        /// <summary>
        /// Called for each hooked mouse event. The window moves so the cursor stays on the hotspot,
        /// and Refresh repaints synchronously, so _previousColor already reflects the new position
        /// when a left click selects it.
        /// </summary>
        void _systemHook_OnMouseActivity(object sender, MouseEventArgs e)
        {
            Location = new Point(e.Location.X - _relativeMouseCursorPoint.X, e.Location.Y - _relativeMouseCursorPoint.Y);
            this.Refresh();
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.FireColorSelectedEvent(_previousColor);
                this.Close();
            }

        }
        /// <summary>
        /// The global hook reports Escape even though the glass is shown without activation and so
        /// never gets keyboard input itself.
        /// </summary>
        private void _systemHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                this.FireOperationCanceledEvent();
                this.Close();
            }
        }
        static MagnifyGlassColorGrabber instance;

        /// <summary>
        /// The glass shared by all callers. It closes after each grab, so a new one is made once
        /// the last one is disposed.
        /// </summary>
        public static MagnifyGlassColorGrabber Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                    instance = new MagnifyGlassColorGrabber();
                return instance;
            }
        }

        /// <summary>
        /// Shows the glass over owner's screen until a colour is picked or the grab is cancelled.
        /// </summary>
        public void StartGrabbing(Control owner)
        {
            // Resolves to the Show(Control) overload below rather than the base Form.Show, so the
            // hook, the capture and the owner setup all run.
            Show(owner);
        }

        /// <summary>
        /// Ends a running grab as Escape does; does nothing when the glass is not shown.
        /// </summary>
        public void CancelGrabbing()
        {
            if (!Visible)
                return;
            this.FireOperationCanceledEvent();
            this.Close();
        }

        /// <summary>
        /// Order matters here: the hook starts and the cursor is hidden, then the screen is
        /// captured before the window is shown, so the capture holds no glass. The owner is set
        /// through SetWindowLong and the window is shown without activation, so the owner keeps
        /// focus.
        /// </summary>
        public void Show(Control owner)
        {
            _systemHook.Start(true, true);
            Cursor.Hide();
            _pseudoScreenshot = MineTro.Utils.Windows.Forms.Screen.CaptureScreen(MineTro.Utils.Windows.Forms.CaptureType.VirtualScreen);
            this.Opacity = 0;

            User32.SetWindowLong(this.Handle,
                                 GWL_HWNDPARENT,
                                 (int)owner.Handle);

            User32.ShowWindow(this.Handle, SW_SHOWNOACTIVATE);

            // A short-lived thread waits a millisecond and then marshals the opacity change to the
            // UI thread with BeginInvoke, because the form may only be touched from the thread
            // that owns its handle.
            Thread fadingThread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(1);
                this.BeginInvoke((MethodInvoker)(() => { this.Opacity = 100; }));

            }));
            fadingThread.Name = "Magnifying Glass";
            fadingThread.Start();
        }
        /// <summary>
        /// Hides Form.Location so that every move also re-asserts HWND_TOPMOST through SetWindowPos
        /// without activating the window. Only code using this class's type reaches it; calls
        /// through a Form or Control reference use the base property.
        /// </summary>
        public new Point Location
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
                User32.SetWindowPos(this.Handle,
                                   (IntPtr)HWND_TOPMOST,
                                   this.Location.X, this.Location.Y, this.Width, this.Height, SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Undoes Show: the hook stops and the cursor is shown again, whether the close came from a
        /// click, Escape or CancelGrabbing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _systemHook.Stop();
            Cursor.Show();
            base.OnClosing(e);

        }

        //Screen Shot Refreshing

        private void RefreshScreenShot()
        {
            // Copies the latest capture over the cache with a clip that leaves out the glass's own
            // desktop rectangle, so the glass does not end up magnifying itself.
            Rectangle formArea = this.DesktopBounds;
            if (_pseudoScreenshot != null)
            {
                lock (_pseudoScreenshot)
                {
                    using (Region r = new Region(new Rectangle(0, 0, _pseudoScreenshot.Width, _pseudoScreenshot.Height)))
                    {
                        r.Exclude(formArea);
                        using (Graphics g = Graphics.FromImage(_pseudoScreenshot))
                        {
                            g.Clip = r;
                            g.DrawImageUnscaled(_newScreenshot, 0, 0);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Runs on a worker thread, so only the capture happens here; the merge waits for
        /// RunWorkerCompleted, which WinForms raises back on the UI thread.
        /// </summary>
        private void backgroundWorkerScreenshotTaker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            _newScreenshot = MineTro.Utils.Windows.Forms.Screen.CaptureScreen(MineTro.Utils.Windows.Forms.CaptureType.VirtualScreen);
        }

        private void backgroundWorkerScreenshotTaker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.RefreshScreenShot();
        }

        /// <summary>
        /// InitializeComponent enables the timer, so from construction on it fires every five
        /// seconds and starts a fresh background capture.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            backgroundWorkerScreenshotTaker.RunWorkerAsync();
        }

        public event EventHandler<ColorEventArgs> HotSpotColorChanged;

        /// <summary>
        /// Raised from OnPaint each time the hotspot colour changes, so subscribers can preview the
        /// colour under the cursor.
        /// </summary>
        private void FireHotSpotColorChangedEvent(Color color)
        {
            if (HotSpotColorChanged != null)
            {
                HotSpotColorChanged(this, new ColorEventArgs(color));
            }
        }

        public event EventHandler<ColorEventArgs> ColorSelected;

        /// <summary>
        /// Raised once on a left click, just before the glass closes.
        /// </summary>
        private void FireColorSelectedEvent(Color color)
        {
            if (ColorSelected != null)
            {
                ColorSelected(this, new ColorEventArgs(color));
            }
        }

        public event EventHandler OperationCanceled;

        /// <summary>
        /// Raised on Escape or CancelGrabbing, just before the glass closes.
        /// </summary>
        private void FireOperationCanceledEvent()
        {
            if (OperationCanceled != null)
            {
                OperationCanceled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// components owns the timer, so disposing it stops the periodic captures.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer starts enabled with a 5000 ms interval, the client area and the maximum size
        /// are 64x64, and areas painted in SystemColors.Control become transparent through
        /// TransparencyKey.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorkerScreenshotTaker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 5000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MagnifyGlassColorGrabber
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(64, 64);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(64, 64);
            this.Name = "MagnifyGlassColorGrabber";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form1";
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.ResumeLayout(false);
        }

    }
}
