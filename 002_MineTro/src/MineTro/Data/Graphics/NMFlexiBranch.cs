using System.Drawing;
using System.Drawing.Drawing2D;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// A branch drawn as a band along the bottom of its bounds, tapering from the left end to the
    /// right end. Like a line, its text sits above the band, and the graphics at its ends stand on
    /// the band.
    /// </summary>
    public class NMFlexiBranch : NMGraphic
    {
        private const float Thickness = 6f;

        public NMFlexiBranch() : this(RectangleF.Empty)
        {
        }

        public NMFlexiBranch(RectangleF bounds) : base(bounds)
        {
            DrawsFill = true;
        }

        public override GRAPHIC_CLASS GraphicClass
        {
            get { return GRAPHIC_CLASS.FLEXIBRANCH; }
        }

        public override TEXT_POSITION TextPosition
        {
            get { return TEXT_POSITION.ON_TOP; }
        }

        /// <summary>Where the graphics at the left end stand (their bottom edge).</summary>
        public float YPositionForLeftEndGraphics
        {
            get { return Bounds.Bottom - Thickness - 3f; }
        }

        /// <summary>Where the graphics at the right end stand (their bottom edge).</summary>
        public float YPositionForRightEndGraphics
        {
            get { return Bounds.Bottom - Thickness / 2f - 3f; }
        }

        public override GraphicsPath GetGraphicsPath()
        {
            RectangleF r = Bounds;
            GraphicsPath path = new GraphicsPath();
            path.AddPolygon(new PointF[] {
                new PointF(r.Left, r.Bottom - Thickness), new PointF(r.Right, r.Bottom - Thickness / 2f),
                new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) });
            return path;
        }

        public override NMKnobMasks KnobMask()
        {
            return NMKnobMasks.MiddleLeft | NMKnobMasks.MiddleRight;
        }

        public override PointF GetConnectionPoint(RectSide side, float position)
        {
            RectangleF r = Bounds;
            return GetConnectionPoint(side, position, new RectangleF(r.X, r.Bottom - Thickness, r.Width, Thickness));
        }
    }
}
