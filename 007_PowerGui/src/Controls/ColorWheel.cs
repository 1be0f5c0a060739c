/*
 * Renders an HSV color picker as a hue ring around a triangle shaded from the selected hue toward
 * white and black, and turns mouse drags into changes of the selected color. OnPaint lays two
 * cached bitmaps, the ring and the triangle, onto a fresh per-paint bitmap, adds outlines and a
 * hue pointer, then draws the saturation/value dot straight onto the screen. Mouse down chooses
 * hue or triangle tracking, mouse move feeds GrabHue or GrabSv, and mouse up ends tracking. Size
 * and ring-width changes discard both cached bitmaps, while hue changes discard only the triangle;
 * each is rebuilt on the next paint. The triangle bitmap also serves as a color lookup surface,
 * read by GrabSv and scanned to place the dot.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MineTro.Utils.Drawing;
using Color = System.Drawing.Color;

namespace PowerGui.Controls
{
    /// <summary>
    /// Interactive Control that allows the 
    /// user to select a color from the HSV color wheel
    /// </summary>
    public class ColorWheel : UserControl
    {
        #region Private instance memebers
        /// <summary>
        /// Cached drawing of the hue ring, control-sized; rebuilt in OnPaint only after
        /// SetDirtyAndInvalidate has nulled it.
        /// </summary>
        private Bitmap _hueRingRenderBitmap;
        /// <summary>
        /// Composite target recreated on every paint at the current control size, then copied to
        /// the screen.
        /// </summary>
        private Bitmap _renderBitmap;
        /// <summary>
        /// Cached triangle fill, control-sized. Besides being drawn, its pixels are read back to
        /// map mouse positions to colors and colors to marker positions, so it must match the
        /// current hue.
        /// </summary>
        private Bitmap _triangleBitmap;
        /// <summary>
        /// Area the wheel is laid out in: the client area minus a 10 px margin on each side.
        /// </summary>
        private Rectangle _wheelBoundary;
        /// <summary>
        /// Size of _wheelBoundary as last seen by RecalculateWheelSize; compared there so the auto
        /// ring width is recomputed only on a real change.
        /// </summary>
        private Size _wheelSize;
        /// <summary>
        /// Difference between the outer and inner circle diameters, so the visible ring band is
        /// half this value thick.
        /// </summary>
        private float _ringWidth;
        private bool _autoRingwidth;
        /// <summary>
        /// Accessed directly by GrabHue and GrabSv, which skips the SelectedColor setter and its
        /// triangle disposal.
        /// </summary>
        private HsvaColor _selectedColor;
        /// <summary>
        /// When true the triangle rotates so its first vertex points at the selected hue; when
        /// false it stays at 360.
        /// </summary>
        private bool _animateSvTriangle = true;
        #endregion
        #region Constructor/Destructor
        /// <summary>
        /// Creates a new Color Wheel
        /// </summary>
        public ColorWheel()
        {
            // Size is assigned in InitializeComponent before SizeChanged is hooked, so no resize
            // handler runs here and the layout is computed explicitly below.
            InitializeComponent();

            // Goes through the setter, so the event fires, but no handler can be attached yet.
            SelectedColor = new HsvaColor(360, 100, 100);
            // Set before RecalculateWheelSize: at this point _wheelSize is still empty and the
            // computed ring width is 0; the size change detected next recomputes it. With the
            // default 90x75 control the boundary is 70x55, the diameter 55 and the ring width
            // 13.75.
            AutoRingwidth = true;
            RecalculateWheelSize();            

            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
        #endregion
        #region Rendering
        protected override void OnPaint( PaintEventArgs e )
        {
            if (_renderBitmap != null)
                _renderBitmap.Dispose();
            // Recreated each paint so it always matches the control's current size.
            _renderBitmap = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using ( Graphics g = Graphics.FromImage( _renderBitmap ) )
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                // Draw hue ring
                if (_hueRingRenderBitmap == null)
                {
                    // Same size as the control so it can be drawn unscaled at the origin.
                    _hueRingRenderBitmap = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using ( Graphics innerGraphic = Graphics.FromImage( _hueRingRenderBitmap ) )
                    {
                        innerGraphic.CompositingQuality = CompositingQuality.HighQuality;
                        innerGraphic.SmoothingMode = SmoothingMode.AntiAlias;
                        DrawColorWheel( innerGraphic );
                    }
                }
                
                // Draw SV triangle
                if (_triangleBitmap == null)
                {
                    // Created without antialiasing; DrawSvTriangle sets its own modes inside a
                    // container.
                    _triangleBitmap = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using ( Graphics gTemp = Graphics.FromImage( _triangleBitmap ) )
                    {
                        DrawSvTriangle( gTemp );
                    }
                }
                
                g.DrawImageUnscaled( _hueRingRenderBitmap, new Point( 0, 0 ) );
                g.DrawImageUnscaled( _triangleBitmap, new Point( 0, 0 ) );
                
                // The outline uses the live triangle geometry rather than the cached bitmap.
                PointF[] trianglePoints = GetSvTrianglePoints();
                using ( GraphicsPath trianglePath = new GraphicsPath() )
                {
                    trianglePath.AddPolygon( trianglePoints );
                    using ( Pen outlinePen = new Pen( Color.Black, 2 ) )
                    {
                        g.DrawPath( outlinePen, trianglePath );
                    }
                }
                
                // Draw marker on color wheel
                DrawSelectionMarker( g );
            }

            // Draw to screen
            e.Graphics.DrawImageUnscaled(_renderBitmap, new Point(0, 0));

            // The saturation/value dot is drawn on top of the copied composite, directly on the
            // paint surface.
            Point mousePos = PointToClient(Control.MousePosition);
            // While dragging in the triangle the dot follows the cursor, pulled inside the
            // triangle, instead of searching the bitmap for the selected color.
            if (_isSvTracking)
            {
                Point newPos = mousePos;
                if (!IsPointInTriangle(mousePos))
                    newPos = GetNearestLocationWithinSvTriangle(mousePos);

                DrawSvSelectionMarkerAtPosition(e.Graphics, newPos);
            }
            else
                DrawSvSelectionMarker(e.Graphics);
                
            // Raises the Paint event after the control's own drawing.
            base.OnPaint( e );
        }

        /// <summary>
        /// Locates the selected color in the triangle bitmap and draws the dot there; needs
        /// _triangleBitmap to exist, which OnPaint ensures before calling.
        /// </summary>
        private void DrawSvSelectionMarker(Graphics g)
        {
            PointF markerPosition = GetSvSelectionMarkerPosition();
            markerPosition = DrawSvSelectionMarkerAtPosition(g, markerPosition);
        }

        /// <summary>
        /// Draws a 5 px white dot with a black outline centered on the given point and returns that
        /// point unchanged.
        /// </summary>
        private static PointF DrawSvSelectionMarkerAtPosition(Graphics g, PointF markerPosition)
        {
            float width = 5;
            using (Brush markerFillBrush = new SolidBrush(Color.White))
                g.FillEllipse(markerFillBrush, markerPosition.X - width /2, markerPosition.Y - width /2, width, width);

            g.DrawEllipse(Pens.Black, markerPosition.X - width / 2, markerPosition.Y - width / 2, width, width);
            return markerPosition;
        }

        /// <summary>
        /// Fills the ring with 360 one-degree pie slices clipped to everything outside the inner
        /// circle, then outlines both circles. Nothing is drawn if either rectangle has no positive
        /// width and height, as happens when the control is 20 px or less in one dimension.
        /// </summary>
        private void DrawColorWheel(Graphics g)
        {
            RectangleF outsideRect = GetOuterColorWheelRectangle();
            RectangleF insideRect = GetInnerColorWheelRectangle();

            if (outsideRect.Height > 0 && outsideRect.Width > 0 && insideRect.Height > 0 && insideRect.Width > 0)
            {
                // The container scopes the clip and the disabled smoothing, which EndContainer
                // undoes so the outlines below use the caller's antialiasing.
                GraphicsContainer container = g.BeginContainer();

                g.SmoothingMode = SmoothingMode.None;
                using ( GraphicsPath p = new GraphicsPath() )
                {
                    p.AddEllipse( GetInnerColorWheelRectangle() );
                    // A default Region covers the whole plane; excluding the inner ellipse leaves
                    // only the area outside it, so the pies show just as a ring.
                    using ( Region r = new Region() )
                    {
                        r.Exclude( p );
                        g.Clip = r;
                    }
                }

                // Slice i covers i to i+1 degrees, clockwise from the positive x axis since y
                // grows downward, and is filled with hue i+1, so the hues used run 1 through 360.
                for( int i = 0; i < 360; i++ )
                {
                    using ( Brush temp = new SolidBrush( new HsvaColor( i + 1, 100, 100 ) ) )
                    {
                        g.FillPie( temp, outsideRect.X, outsideRect.Y, outsideRect.Width, outsideRect.Height, i, 1 );
                    }
                }

                g.EndContainer( container );

                g.DrawEllipse( Pens.Black, outsideRect );
                g.DrawEllipse( Pens.Black, insideRect );
            }
        }

        bool _isHueTracking = false;
        bool _isSvTracking = false;
        /// <summary>
        /// Draws the hue pointer: a triangle filled with the pure selected hue whose tip sits 5 px
        /// inside the outer edge and whose base straddles the hue angle by 5 degrees on each side,
        /// just outside the wheel.
        /// </summary>
        private void DrawSelectionMarker(Graphics g)
        {
            int angle = (int)SelectedColor.Hue;

            // Negative offset, so the tip radius is the wheel radius minus 5.
            int largeSize = 0 -5;
            // The base points sit this far outside the outer circle; 13.75 / 6 is about 2.3 px for
            // the default ring.
            float margin = Ringwidth / 6;

            float radius = ComputeRadius();
            radius = radius +largeSize;

            //Intentionally flipped
            PointF a = GetCirclePointAtAngle( radius, angle );
            // GetCirclePointAtAngle measures from a square of side 2 * radius, so shifting by
            // location minus the radius offset puts the circle center at location plus the wheel
            // radius. For radius 27.5 - 5 = 22.5 the shift is location + 5, and 5 + 22.5 = 27.5.
            a.X = a.X + (_wheelBoundary.Location.X - largeSize);
            a.Y = a.Y + (_wheelBoundary.Location.Y - largeSize);

            radius = ComputeRadius();
            radius = radius +margin;
            PointF b = GetCirclePointAtAngle(radius, angle -5);
            // Same centering as above, using the enlarged radius radius + margin.
            b.X = b.X + (_wheelBoundary.Location.X - margin);
            b.Y = b.Y + (_wheelBoundary.Location.Y - margin);
            PointF c = GetCirclePointAtAngle(radius, angle +5);
            c.X = c.X + (_wheelBoundary.Location.X - margin);
            c.Y = c.Y + (_wheelBoundary.Location.Y - margin);

            PointF[] markerPoints = { a, b, c };
            using ( Brush markerFillBrush = new SolidBrush( new HsvaColor( angle, 100, 100 ) ) )
            {
                g.FillPolygon( markerFillBrush, markerPoints );
                using ( Pen outlinePen = new Pen( Color.Black, 2 ) )
                {
                    g.DrawPolygon( outlinePen, markerPoints );
                }
            }
        }

        /// <summary>
        /// Fills the triangle with a path gradient: its first vertex gets the pure selected hue,
        /// and the other two get the hue with the second or the third HSV component zeroed. The
        /// center point is the hue vertex, so color spreads from that corner.
        /// </summary>
        private void DrawSvTriangle(Graphics g)
        {
            int angle = (int) _selectedColor.Hue;

            GraphicsContainer container = g.BeginContainer();

            g.SmoothingMode = SmoothingMode.None;
            g.CompositingQuality = CompositingQuality.HighQuality;

            RectangleF svTriangleBounds = GetSvTriangleBounds();
            if (svTriangleBounds.Width > 0 && svTriangleBounds.Height > 0)
            {
                PointF[] svPoints = GetSvTrianglePoints();

                using ( GraphicsPath trianglePath = new GraphicsPath() )
                {
                    trianglePath.AddPolygon( svPoints );
                    using ( PathGradientBrush pageGradientBrush = new PathGradientBrush( trianglePath ) )
                    {
                        // SurroundColors are matched to the polygon points in order: angle, angle
                        // + 120, angle + 240 as produced by GetTrianglePoints.
                        pageGradientBrush.CenterColor = new HsvaColor( angle, 100, 100 );
                        pageGradientBrush.CenterPoint = svPoints[0];
                        pageGradientBrush.SurroundColors = new Color[]
                                          {
                                              new HsvaColor( angle, 100, 100 ),
                                              new HsvaColor( angle, 0, 100 ),
                                              new HsvaColor( angle, 100, 0 )
                                          };

                        g.FillPath( pageGradientBrush, trianglePath );
                    }
                }
            }

            g.EndContainer( container );
        }

        /// <summary>
        /// Finds where the selected color appears in the triangle bitmap. It returns the first
        /// opaque pixel whose RGB matches exactly; otherwise it returns the opaque pixel with the
        /// smallest sum of absolute channel differences, or (0,0) if no pixel is opaque. Every call
        /// scans the whole bitmap, column by column, and needs unsafe code.
        /// </summary>
        private unsafe PointF GetSvSelectionMarkerPosition()
        {
            byte red = ((HsvaColor)SelectedColor).ToColor().R;
            byte green = ((HsvaColor)SelectedColor).ToColor().G;
            byte blue = ((HsvaColor)SelectedColor).ToColor().B;

            int width = _triangleBitmap.Width;
            int height = _triangleBitmap.Height;

            System.Drawing.Imaging.BitmapData bitmapData = _triangleBitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Point best = new Point();
            // Any opaque pixel beats this start value, since the largest possible distance is 3 *
            // 255 = 765.
            int delta = 1000;
            try
            {
                // Format32bppArgb is stored in memory as blue, green, red, alpha, which is the
                // byte order read below.
                byte* pointer = (byte*)(void*)bitmapData.Scan0;
                for (int ix = 0; ix < width; ix++)
                {
                    for (int iy = 0; iy < height; iy++)
                    {
                        byte* pixel = pointer + iy * bitmapData.Stride + ix * 4;

                        byte cb = pixel[0], cg = pixel[1], cr = pixel[2], alpha = pixel[3];
                        // Only fully opaque pixels count, which excludes the transparent area
                        // outside the triangle and the antialiased edges.
                        if ( alpha == 255 )
                        {
                            //Is this the right one?
                            if (cb == blue &&
                                cg == green &&
                                cr == red)
                                return new PointF(ix, iy);

                            //Find color with lowest delta
                            int temp = Math.Abs(cr - red) + Math.Abs(cg - green) + Math.Abs(cb - blue);
                            if (temp < delta)
                            {
                                delta = temp;
                                best = new Point(ix, iy);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on the early return too, so the bitmap is never left locked.
                _triangleBitmap.UnlockBits(bitmapData);
            }

            Debug.Assert(best.X > 0);
            return best;
        }
        #endregion
        #region Math
        /// <summary>
        /// Triangle vertices inscribed in the inner circle, rotated by the selected hue when
        /// AnimateSvTriangle is set.
        /// </summary>
        private PointF[] GetSvTrianglePoints()
        {
            RectangleF bounds = GetSvTriangleBounds();

            int angle = 0;
            angle = _animateSvTriangle ? (int) SelectedColor.Hue : 360;

            return GetTrianglePoints( bounds, angle );
        }

        private RectangleF GetSvTriangleBounds()
        {
            RectangleF rectangle = GetInnerColorWheelRectangle();

            return rectangle;
        }

        /// <summary>
        /// Places three vertices 120 degrees apart on the circle inscribed in bounds, starting at
        /// angle. For a 40x40 square at (10,10) and angle 0, the first vertex is at (50, 30), the
        /// right edge at mid height.
        /// </summary>
        private PointF[] GetTrianglePoints( RectangleF bounds, int angle )
        {
            float radius = Math.Min( bounds.Width, bounds.Height ) / 2f;

            PointF point = GetCirclePointAtAngle( radius, angle );
            point.X += bounds.X;
            point.Y += bounds.Y;

            PointF point2 = GetCirclePointAtAngle( radius, angle + 120 );
            point2.X += bounds.X;
            point2.Y += bounds.Y;

            PointF point3 = GetCirclePointAtAngle( radius, angle + 240 );
            point3.X += bounds.X;
            point3.Y += bounds.Y;
            return new PointF[] { point, point2, point3 };
        }

        /// <summary>
        /// Returns a point on a circle of the given radius whose center is at (radius, radius), so
        /// the result is relative to the circle's bounding square. Angles are in degrees; with y
        /// pointing down they advance clockwise on screen, matching FillPie.
        /// </summary>
        private static PointF GetCirclePointAtAngle( float radius, float angle )
        {
            float radians = angle / 360f * 2f * 3.1415927f;

            float tableSize = 1;

            float x = tableSize * radius * (float)Math.Cos(radians) + radius;
            float y = tableSize * radius * (float)Math.Sin(radians) + radius;
            PointF point = new PointF( x, y );
            return point;
        }

        /// <summary>
        /// The smaller side of the wheel size, so the wheel stays circular in a non-square control.
        /// </summary>
        private float ComputeDiameter()
        {
            int width = _wheelSize.Width;
            int height = _wheelSize.Height;

            return Math.Min(width, height);
        }

        private float ComputeRadius()
        {
            return ComputeDiameter() / 2f;            
        }

        /// <summary>
        /// A quarter of the diameter, giving a ring band one eighth of the diameter thick.
        /// </summary>
        private float ComputeAutoRingwidth()
        {
            return ComputeDiameter() / 4f;
        }

        private RectangleF GetInnerColorWheelRectangle()
        {
            float diameter = ComputeDiameter();
            // Inset by half the ring width and shrunk by the full ring width, so it stays
            // concentric with the outer circle: for a diameter of 55 and width 13.75 it is 41.25
            // across.
            return new RectangleF( _wheelBoundary.Location.X + Ringwidth / 2f, _wheelBoundary.Location.Y + Ringwidth / 2f, diameter - Ringwidth, diameter - Ringwidth );
        }

        private RectangleF GetOuterColorWheelRectangle()
        {
            float diameter = ComputeDiameter();

            return new RectangleF( _wheelBoundary.Location, new SizeF( diameter, diameter ) );
        }

        #endregion
        #region Control events
        /// <summary>
        /// Discards both cached bitmaps so the next paint rebuilds them against the current size
        /// and ring width.
        /// </summary>
        private void SetDirtyAndInvalidate()
        {
            if (_hueRingRenderBitmap != null)
                _hueRingRenderBitmap.Dispose();
            _hueRingRenderBitmap = null;

            if (_triangleBitmap != null)
                _triangleBitmap.Dispose();
            _triangleBitmap = null;
            
            Invalidate();
        }

        private void RecalcWheelBoundary()
        {
            // A control of 20 px or less in either dimension yields zero or negative size here.
            _wheelBoundary = new Rectangle(10, 10, Width - 20, Height - 20);
        }

        private void RecalculateWheelSize()
        {
            RecalcWheelBoundary();

            Size newSize = new Size(_wheelBoundary.Width, _wheelBoundary.Height);

            // Leaves a manually set ring width untouched; with auto mode it is recomputed only
            // when the size changed.
            if (_wheelSize != newSize)
            {
                _wheelSize = newSize;

                if (AutoRingwidth)
                    _ringWidth = ComputeAutoRingwidth();
            }
        }

        private void ColorWheel_SizeChanged( object sender, EventArgs e )
        {
            RecalculateWheelSize();
            SetDirtyAndInvalidate();
        }

        /// <summary>
        /// Maps a triangle press or drag to a color. A point outside the triangle is pulled inward,
        /// then the pixel under it in the cached triangle bitmap supplies saturation and value; the
        /// hue is kept. Nothing happens before the first paint has built the bitmaps.
        /// </summary>
        private void GrabSv(Point mouseLocation)
        {
            if ( _renderBitmap != null && _triangleBitmap != null )
            {
                Point location = mouseLocation;
                if (!IsPointInTriangle(mouseLocation))
                    location = GetNearestLocationWithinSvTriangle(mouseLocation);
                

                if (location.X > 0 && location.Y > 0)
                {
                    // Reading the rendered bitmap means the picked color is exactly what is shown,
                    // gradient rounding included.
                    HsvaColor color = (HsvaColor)_triangleBitmap.GetPixel(location.X, location.Y);

                    // Transparent or antialiased edge pixels are ignored, so the color only
                    // changes over the solid fill.
                    if (color.Alpha == 255)
                    {
                        // Written to the field rather than through SelectedColor, so the unchanged
                        // triangle bitmap is kept; the event and repaint are triggered by hand.
                        _selectedColor.Saturation = color.Saturation;
                        _selectedColor.Value = color.Value;
                        FireSelectedColorChangedEvent();
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Walks from the point toward the center of the triangle's bounds in steps of about one
        /// pixel and returns the first whole-pixel point inside the triangle. A point 30 px from
        /// the center takes up to 30 steps. If no step lands inside, the last point reached, near
        /// the center, is returned; a point exactly at the center is returned unchanged.
        /// </summary>
        private Point GetNearestLocationWithinSvTriangle(Point location)
        {
            RectangleF svTriangleBounds = GetSvTriangleBounds();
            PointF middle = new PointF(svTriangleBounds.Location.X + svTriangleBounds.Width / 2, svTriangleBounds.Y + svTriangleBounds.Height / 2);
            PointF delta = new PointF(location.X - middle.X, location.Y - middle.Y);
            PointF adjust = location;
            float numberOfIterations = (float)Math.Sqrt( Math.Pow( Math.Abs( delta.X ), 2 ) +Math.Pow( Math.Abs( delta.Y ), 2 ));
            Point newPoint = new Point((int) adjust.X, (int) adjust.Y);

            for (int i = 0; i < numberOfIterations; i++)
            {
                adjust = new PointF(adjust.X -delta.X/ numberOfIterations, adjust.Y -delta.Y / numberOfIterations);
                newPoint = new Point((int) adjust.X, (int) adjust.Y);
                if (IsPointInTriangle(newPoint))
                    return newPoint;
            }

            return newPoint;
        }

        /// <summary>
        /// Turns a mouse position into a hue from its angle around the wheel center. The position
        /// is clamped to the outer rectangle first, and the triangle bitmap is discarded because
        /// its colors depend on the hue.
        /// </summary>
        private void GrabHue(Point mouseLocation)
        {
            RectangleF radius = GetOuterColorWheelRectangle();

            // Clamps the mouse to the outer rectangle of the color wheel. This allows the user to be inaccurate with the mouse
            // when they are adjusting the hue of the colorwheel.
            mouseLocation.X = Math.Min( mouseLocation.X, (int)radius.Right );
            mouseLocation.Y = Math.Min( mouseLocation.Y, (int)radius.Bottom );

            mouseLocation.X = Math.Max( mouseLocation.X, (int)radius.Left );
            mouseLocation.Y = Math.Max( mouseLocation.Y, (int)radius.Top );

            int deltaX = mouseLocation.X - (_wheelBoundary.Location.X + (int)radius.Width / 2);
            int deltaY = mouseLocation.Y - (_wheelBoundary.Location.Y + (int)radius.Height / 2);

            // Screen y grows downward, so Atan2 here runs clockwise like the ring's pie slices;
            // negative results are shifted into 0 to 2π.
            double angleRadians = Math.Atan2(deltaY, deltaX);
            if ( angleRadians < 0 )
                angleRadians += Math.PI * 2;

            float hue = (float)(angleRadians / (2.0 * Math.PI) * 360);
            // Angles up to half a degree become 360, so a point straight right of center gives hue
            // 360 rather than 0.
            if ( hue <= 0.5f )
                hue = 360;

            if (hue >= 0 && hue <= 360)
            {
                // Truncated to whole degrees: 45.7 becomes 45.
                _selectedColor.Hue = (float)((int)hue);

                if (_triangleBitmap != null)
                {
                    _triangleBitmap.Dispose();
                    _triangleBitmap = null;
                }

                FireSelectedColorChangedEvent();
                Invalidate();
            }
        }
        #endregion
        #region Public members
        /// <summary>
        /// Gets or sets the width of the hue ring
        /// </summary>
        public float Ringwidth
        {
            get { return _ringWidth; }
            set
            {
                // While AutoRingwidth is on, assignments are ignored.
                if ( !_autoRingwidth )
                {
                    _ringWidth = value;
                    SetDirtyAndInvalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not the hue ring width is auto computed
        /// </summary>
        public bool AutoRingwidth
        {
            get { return _autoRingwidth; }
            set
            {
                // Turning auto on recomputes the width from the diameter; turning it off keeps the
                // current value as the manual width.
                if ( _autoRingwidth != value )
                {
                    _autoRingwidth = value;

                    if ( _autoRingwidth )
                        _ringWidth = ComputeAutoRingwidth();

                    SetDirtyAndInvalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected color
        /// </summary>
        public HsvaColor SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                // Assigning an equal color does nothing, so no event and no repaint.
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    // Handlers run before the triangle is discarded and the control invalidated.
                    FireSelectedColorChangedEvent();

                    // The triangle is discarded because the new color's hue may differ.
                    if (_triangleBitmap != null)
                    {
                        _triangleBitmap.Dispose();
                        _triangleBitmap = null;
                    }

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The setter only stores the flag; the triangle's geometry reads it each time
        /// GetSvTrianglePoints is called.
        /// </summary>
        public bool AnimateSvTriangle
        {
            get
            {
                return _animateSvTriangle;
            }
            set
            {
                _animateSvTriangle = value;
            }
        }

        /// <summary>
        /// Event that we a new color has been selected
        /// </summary>
        public event EventHandler<SelectedColorChangedEventArgs> SelectedColorChanged;

        /// <summary>
        /// Release memory before GC'ing
        /// </summary>
        public void Dispose()
        {
            // Releases the three cached bitmaps, then the base Dispose, which runs Dispose(bool).
            if (_hueRingRenderBitmap != null)
                _hueRingRenderBitmap.Dispose();
            if (_renderBitmap != null)
                _renderBitmap.Dispose();
            if (_triangleBitmap != null)
                _triangleBitmap.Dispose();
            base.Dispose();
        }
        #endregion
        #region Private members
        /// <summary>
        /// Sends the current SelectedColor; with no subscribers nothing is raised.
        /// </summary>
        private void FireSelectedColorChangedEvent()
        {
            if (SelectedColorChanged != null)
                SelectedColorChanged( this, new SelectedColorChangedEventArgs( SelectedColor ) );
        }

        /// <summary>
        /// Hit-tests against a path rebuilt from the current triangle geometry on every call.
        /// </summary>
        private bool IsPointInTriangle(Point mouseLocation)
        {
            using ( GraphicsPath path = new GraphicsPath() )
            {
                path.AddPolygon( GetSvTrianglePoints() );
                return path.IsVisible( mouseLocation );
            }
        }

        /// <summary>
        /// Returns true for any point not inside the inner circle, including points beyond the
        /// outer circle; GrabHue clamps those.
        /// </summary>
        private bool IsPointInWheel(Point mouseLocation)
        {
            using( GraphicsPath path = new GraphicsPath() )
            {
                path.AddEllipse( GetInnerColorWheelRectangle() );
                if (path.IsVisible( mouseLocation ))
                    return false;
            }
            return true;
        }

        private void ColorWheel_MouseMove(object sender, MouseEventArgs e)
        {
            // Hue tracking takes priority; MouseDown only ever sets one of the two flags.
            if ( _isHueTracking )
                GrabHue( e.Location );
            else
            {
                if (_isSvTracking)
                    GrabSv( e.Location );
            }
        }

        /// <summary>
        /// Releasing any button ends either kind of drag.
        /// </summary>
        private void ColorWheel_MouseUp( object sender, MouseEventArgs e )
        {
            _isHueTracking = false;
            _isSvTracking = false;
        }

        private void ColorWheel_MouseDown( object sender, MouseEventArgs e )
        {
            // The triangle is tested first because it lies inside the inner circle; any other
            // point outside the inner circle starts hue tracking.
            if ( IsPointInTriangle( e.Location ) )
            {
                _isSvTracking = true;
                GrabSv( e.Location );                
            }
            else if ( IsPointInWheel( e.Location ) )
            {
                _isHueTracking = true;
                GrabHue( new Point( e.X, e.Y ) );
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer container, when one exists, before the base control.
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
        /// Designer-style setup: transparent, double-buffered, 90x75, with the mouse and resize
        /// handlers attached after the size is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ColorWheel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ColorWheel";
            this.Size = new System.Drawing.Size(90, 75);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ColorWheel_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ColorWheel_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColorWheel_MouseUp);
            this.SizeChanged += new System.EventHandler(this.ColorWheel_SizeChanged);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer component container; only disposed when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }
}
