using System;
using System.Drawing;
using System.Xml;
using System.Drawing.Drawing2D;


namespace MineTro.Data.Graphics
{
    /// <summary>
    /// Oval graphic, filled by default. When it is its branch's main graphic, the ellipse leaves
    /// room for the branch text.
    /// </summary>
    [Serializable()]
    public class NMCircle : NMGraphic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NMCircle"/> class.
        /// </summary>
        public NMCircle()
            :this(RectangleF.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NMCircle"/> class.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        public NMCircle(RectangleF bounds) 
            : base(bounds)
        {
            DrawsFill = true;
        }

        /// <summary>
        /// Gets the class of the graphic.
        /// </summary>
        /// <value>The class of the graphic.</value>
        public override GRAPHIC_CLASS GraphicClass
        {
            get { return GRAPHIC_CLASS.OVAL; }
        }

        /// <summary>
        /// Gets the circle bounds.
        /// </summary>
        public RectangleF GetCircleBounds()
        {
            // adjust the rect so that if the circle has text, it is pushed down
            var bounds = Bounds;

            // In every other case the full Bounds are used.
            if (Branch == null || Branch.MainGraphic != this) return bounds;
            RectangleF textRect = Branch.EnclosedTextArea.Bounds;
            switch (Branch.TextRelativePosition)
            {
                // The text band plus a gap of 3 is cut from the top. Bounds 100 high with text 20
                // high move down 23 and shrink to 77.
                case TextRelativePosition.Above:
                    bounds.Y += textRect.Height + 3;
                    bounds.Height -= textRect.Height + 3;
                    break;
                // Text below takes off the text height plus 6 and leaves the top in place, so 100
                // high with text 20 gives 74.
                case TextRelativePosition.Below:
                    bounds.Height -= textRect.Height + 3 + 3;
                    break;

            }

            return bounds;
        }

        /// <summary>
        /// Gets the connection point.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="position">The position.</param>
        public override PointF GetConnectionPoint(RectSide side, float position)
        {
            var r = Bounds;
            switch (side)
            {
                // Only left and right connections use the reduced ellipse. Top and bottom ones use
                // the full Bounds, including the text area.
                case RectSide.Left:
                case RectSide.Right:
                    r = GetCircleBounds();
                    break;
            }
            return GetConnectionPoint(side, position, r);
        }
        /// <summary>
        /// Writes the additional XML data.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
        }

        /// <summary>
        /// Gets the graphics path.
        /// </summary>
        public override GraphicsPath GetGraphicsPath()
        {
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(GetCircleBounds());
            return path;
        }
    }
}
