/*
 * A vertical opacity slider: it draws a checkerboard inside a border, overlays a gradient from the
 * selected color at full alpha (top) to transparent (bottom), and marks the current opacity with
 * black triangles on both edges. The checkerboard and gradient are cached in a bitmap that is
 * rebuilt only after the color is set or the size changes. Pressing and dragging the mouse maps
 * the pointer's Y position to a 0–100 opacity, writes it into the color's alpha and raises
 * SelectedOpacityChanged.
 */
#region

using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using MineTro.Utils.Drawing;
using Color = System.Drawing.Color;

#endregion

namespace PowerGui.Controls
{
    public partial class ColorOpacitySlider : UserControl
    {
        #region Properties

        /// <summary>
        /// Cached background and gradient; null means it must be redrawn on the next paint.
        /// </summary>
        private Bitmap _backgroundRenderBitmap;
        private int _borderSize = 8;

        private HsvaColor _color;
        /// <summary>
        /// Opacity as a percentage (0–100) that positions the marker; it is kept as a float, while
        /// the alpha stores a truncated value.
        /// </summary>
        private float _selectedOpacity;
        /// <summary>
        /// True between mouse down and mouse up, so moving the mouse only changes opacity while a
        /// button is held on the control.
        /// </summary>
        private bool _isTracking;

        #endregion

        #region Ctor / Init

        public ColorOpacitySlider()
        {
            InitializeComponent();
            _selectedOpacity = 100;
        }

        #endregion

        #region Custom Painting

        private Rectangle GetInnerRectangle()
        {
            // With the default 34x190 size and border 8 this gives an 18x174 area starting at
            // (8,8).
            return new Rectangle(_borderSize, _borderSize, Width - (_borderSize*2), Height - (_borderSize*2));
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Rebuilt lazily after SetDirtyAndInvalidate clears it, so every paint in between
            // reuses the cached bitmap.
            if (_backgroundRenderBitmap == null)
            {
                _backgroundRenderBitmap = new Bitmap(Size.Width, Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                using (Graphics graphics = Graphics.FromImage(_backgroundRenderBitmap))
                {
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                    DrawBackground(graphics);
                    DrawGradient(graphics);
                }
            }

            e.Graphics.DrawImageUnscaled(_backgroundRenderBitmap, 0, 0);

            DrawSelectionMarker(e.Graphics);


            base.OnPaint(e);
        }

        private void DrawSelectionMarker(Graphics g)
        {
            System.Drawing.Drawing2D.GraphicsContainer container = g.BeginContainer();
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            // Maps 100% opacity to the top: opacity 100 gives posY 0, which is clamped to 1;
            // opacity 0 gives the full inner height.
            float transparency = 100 - _selectedOpacity;
            float percent = transparency / 100;
            float posY = percent * GetInnerRectangle().Height;
            posY = Math.Max(1, posY);
            posY = Math.Min(GetInnerRectangle().Height, posY);

            // With border 8 each triangle is 10 pixels: at posY 1 it spans y 4 to 14, with its tip
            // at x 10.
            int size = _borderSize + 2;

            Point[] points = new Point[] {
		                             new Point(0, (int) posY - size/2 + _borderSize),
		                             new Point(size, (int) posY + _borderSize),
		                             new Point(0, (int)posY + size / 2 + _borderSize)
	                             };
            g.FillPolygon(Brushes.Black, points);

            points = new Point[] {
		                             new Point(Width, (int) posY - size/2 + _borderSize),
		                             new Point(Width - size, (int) posY + _borderSize),
		                             new Point(Width, (int)posY + size / 2 + _borderSize)
	                             };
            g.FillPolygon(Brushes.Black, points);

            g.EndContainer(container);
        }

        private void DrawBackground(Graphics g)
        {
            using (Brush brush = new System.Drawing.Drawing2D.HatchBrush(
                System.Drawing.Drawing2D.HatchStyle.LargeCheckerBoard, Color.White, Color.Black))
            {
                g.FillRectangle(brush, GetInnerRectangle());
            }
        }

        private new void DrawGradient(Graphics g)
        {
            Rectangle rect = this.GetInnerRectangle();

            // Alpha is forced to 255, so the gradient does not depend on the current opacity; this
            // is why changing Opacity only invalidates and keeps the cached bitmap.
            Color col = Color.FromArgb(255, this.SelectedColor);

            // Shifts the fill up one pixel while keeping the same size.
            rect = new Rectangle(rect.Location.X, rect.Location.Y - 1, rect.Width, rect.Height);

            Point p1 = new Point(0, rect.Width / 2);
            Point p2 = new Point(rect.Height, rect.Width / 2);

            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, col, Color.Transparent, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                g.FillRectangle(brush, rect);
            }
        }

        #endregion

        #region Public Properties

        public HsvaColor SelectedColor
        {
            set
            {
                _color = value;
                // Alpha 255 becomes 100 and alpha 0 becomes 0; setting the color does not raise
                // SelectedOpacityChanged.
                _selectedOpacity = ((float)_color.Alpha / 255) * 100;
                SetDirtyAndInvalidate();
            }

            get { return _color; }
        }

        public float Opacity
        {
            get
            {
                return ((float)_color.Alpha / 255) * 100;
            }
            private set
            {
                // The percentage is scaled to 0–255 and truncated, e.g. 50 gives (int)127.5 = 127.
                _color = (HsvaColor)Color.FromArgb((int)((value / 100) * 255), _color);
                FireSelectedOpacityChangedEvent();
                this.Invalidate();
            }
        }
        #endregion


        private void GrabOpacity(Point mouseLocation)
        {
            // Subtracting the border puts the top of the inner area at 0. For example, Y 95 on the
            // default size gives 87, then 87/174*100 = 50, so the opacity is 50.
            float transparency = mouseLocation.Y - _borderSize;// must offset the size of the border to get it right

            transparency = (transparency / this.GetInnerRectangle().Height) * 100;

            transparency = Math.Max(transparency, 0);
                       transparency = Math.Min(transparency, 100);

            // Inverted so that the top of the control means fully opaque, which matches where the
            // marker is drawn.
            transparency = 100 - transparency;
            _selectedOpacity = transparency;
            Opacity = (int)transparency;
        }


        #region Mouse Event Handling

        private void ColorOpacityPicker_MouseDown(object sender, MouseEventArgs e)
        {
            _isTracking = true;
            GrabOpacity(e.Location);
        }


        private void ColorOpacityPicker_MouseUp(object sender, MouseEventArgs e)
        {
            _isTracking = false;
            // Reading the position again on release makes the release point the final value, even
            // for a click without movement.
            GrabOpacity(e.Location);
        }


        private void ColorOpacityPicker_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isTracking)
            {
                GrabOpacity(e.Location);
            }
        }

        #endregion

        #region Misc

        public new void Dispose()
        {
            if (_backgroundRenderBitmap != null)
                _backgroundRenderBitmap.Dispose();

            base.Dispose();
        }


        /// <summary>
        /// Disposes the cached bitmap before dropping it, so the next OnPaint builds one that
        /// matches the current size and color.
        /// </summary>
        private void SetDirtyAndInvalidate()
        {
            if (_backgroundRenderBitmap != null)
            {
                _backgroundRenderBitmap.Dispose();
                _backgroundRenderBitmap = null;
            }

            Invalidate();
        }


        private void ColorOpacityPicker_SizeChanged(object sender, EventArgs e)
        {
            SetDirtyAndInvalidate();
        }

        #endregion

        #region Events

        public event EventHandler<SelectedOpacityChangedEventArgs> SelectedOpacityChanged;

        private void FireSelectedOpacityChangedEvent()
        {
            if (SelectedOpacityChanged != null)
            {
                // Sends the raw alpha (0–255), not the percentage that Opacity returns.
                SelectedOpacityChanged(this, new SelectedOpacityChangedEventArgs(_color.Alpha));
            }
        }
        #endregion
    }
}
