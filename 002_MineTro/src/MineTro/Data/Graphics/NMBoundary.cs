using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

using MineTro.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// Boundary Graphic.
    /// Does not have an accompanying DomBoundary/MapBoundary.
    /// </summary>
    public class NMBoundary : NMGraphic
    {
        /// <summary>
        /// Get's this graphic's type
        /// </summary>
		public override GRAPHIC_CLASS GraphicClass{get{return GRAPHIC_CLASS.BOUNDARY;}}

        /// <summary>
        /// <para>Prepares the boundary for removal.</para>
        /// </summary>
        /// <remarks>
        /// <para>Because the NMBoundary cannot exist without a branch we know
        /// that Branch is valid.</para>
        /// </remarks>
        public override void Detach()
        {
            // After this, Bounds reports empty because HasBoundary is false.
            this.Branch.HasBoundary = false;
        }

        /// <summary>
        /// <para>Determines whether this graphic can be selected.</para>
        /// </summary>
        /// <returns>true.</returns>
        public override bool CanBeSelected()
        {
        	return true;
        }

        /// <summary>
        /// <para>Gets the path of the graphic.</para>
        /// </summary>
        /// <returns>The path of the graphic.</returns>
        /// <remarks>This path has no relation to the Bounds property.</remarks>
        public override GraphicsPath GetGraphicsPath()
        {
            // The branch builds the path on each call from its current layout, so Bounds follows
            // the branch without being stored.
            return this.Branch.BoundaryPath();
        }

        /// <summary>
        /// <para>Gets whether the z-order can be adjusted.</para>
        /// </summary>
        /// <remarks>
        /// <para>Because all of the NMGraphic's Xml serialization code is
        /// keyed on the NMGraphicElements.QUEUED_ORDER constant and that
        /// constant cannot be dynamically changed, we cannot be allowed to
        /// change the z-order of the boundary.</para>
        /// <para>If we are dragged with the mouse, we might crash due to
        /// incorrectly saved z-order ordering.</para>
        /// </remarks>
        public override bool CanAdjustZOrder
        {
			get{ return false; }
		}

        /// <summary>
        /// <para>Gets the boundary, in Dom space, of the graphic.</para>
        /// </summary>
        /// <remarks>If the branch of this boundary doesn't exist then we
        /// return an empty rectangle.  If the path of the boundary is a
        /// empty then we return an empty rectangle.  This object could
        /// still be part of the root tree, but the DOM contains a structure
        /// that forced a rectangle around the branch's children into a
        /// zero-width path.  For this reason actually checking the bounds
        /// of the boundary is more reliable.</remarks>
        public override RectangleF Bounds
        {
        	get
        	{
            	// Empty when there is no branch, the boundary is switched off, or the path has no
            	// points.
            	if (this.Branch == null || this.Branch.HasBoundary == false ||
                	this.GetGraphicsPath().PointCount == 0)
            		return RectangleF.Empty;
            	return Geometry.GetBounds(this.GetGraphicsPath().PathPoints);
            }
            set
            {
                // The setter never moves the boundary. It only turns a vertical shift of the
                // centre into a margin change, and has no effect while the bounds are empty.
                if (this.Branch != null)
                {
                    // Figure out how to expand the margin
                    if ( !this.Bounds.IsEmpty )
                    {
                        PointF p1 = Geometry.Middle(this.Bounds);
                        PointF p2 = Geometry.Middle(value);
                        // Moving the centre up by 5 units grows the margin by 1. For example, a
                        // centre Y going from 200 to 150 gives dy = +10, so a margin of 8 becomes
                        // 18.
                        float dy  = (p2.Y - p1.Y) * - 1.0f / 5.0f;

                        float margin = this.Branch.BoundarySettings.Margin;
                        margin += dy;
                        // The margin is kept within 0 to 50.
                        if ( margin > 50.0f )
                        {
                            margin = 50.0f;
                        }
                        else if ( margin < 0.0f )
                        {
                            margin = 0.0f;
                        }
                        
                        this.Branch.BoundarySettings.Margin = margin;
                    }
                }
            }
        }

        /// <summary>
        /// <para>Get's this graphic's knob mask.</para>
        /// </summary>
        /// <returns>Always returns NoneMask.</returns>
        public override NMKnobMasks KnobMask()
        {
            return NMKnobMasks.NoneMask;
        }

        /// <summary>
        /// <para>Gets the internal order of the graphic</para>
        /// </summary>
        /// <value>Always returns int.MinValue</value>
        /// <remarks>This is used as an ordering mechanism to sort this
        /// graphic into the bottom most position in the queue.</remarks>
        public override int InternalOrdering
        {
            // int.MinValue sorts the boundary below every other graphic. The setter discards any
            // value.
            get { return int.MinValue; }
            set { }
        }

        /// <summary>
        /// <para>Write this element out to Xml.</para>
        /// </summary>
        /// <param name="writer">The Xml writer.</param>
        /// <param name="elementName">The name of the element to write as.</param>
        /// <remarks>Because this graphic cannot be serialized independently
        /// this method does nothing.</remarks>
        public override void WriteXml(System.Xml.XmlWriter writer, string elementName)
        {
        }

        /// <summary>
        /// <para>Get or set whether the fill of the boundary is drawn.</para>
        /// </summary>
        public override bool DrawsFill
        {
            // Every style property reads and writes the branch's BoundarySettings, so each one
            // needs a branch.
            get { return this.Branch.BoundarySettings.DrawsFill; }
            set { this.Branch.BoundarySettings.DrawsFill = value; }
        }

        /// <summary>
        /// <para>Get or set whether the outline of the boundary is drawn.</para>
        /// </summary>
        public override bool DrawsStroke
        {
            get { return this.Branch.BoundarySettings.DrawsLine; }
            set { this.Branch.BoundarySettings.DrawsLine = value; }
        }

        /// <summary>
        /// <para>Get or set the fill color of the boundary.</para>
        /// </summary>
        public override Color FillColor
        {
            get { return this.Branch.BoundarySettings.FillColor; }
            set
            {
                // Setting a different fill colour also switches the fill on. Setting the same
                // colour changes nothing.
                if (this.Branch.BoundarySettings.FillColor != value)
                {
                    this.Branch.BoundarySettings.FillColor = value;
                    // set the drawsfill as well.
                    this.DrawsFill = true;
                }
            }
        }

        /// <summary>
        /// <para>Get or set the stroke color of the boundary.</para>
        /// </summary>
        public override Color StrokeColor
        {
            get { return this.Branch.BoundarySettings.LineColor; }
            set
            {
                if (this.Branch.BoundarySettings.LineColor != value)
                {
                    this.Branch.BoundarySettings.LineColor = value;
                    // set the drawsstroke as well.
                    this.DrawsStroke = true;
                    // An explicit stroke colour switches off colour inheritance. Turning
                    // inheritance off does not change DrawsStroke.
                    this.InheritsStroke = false;
                }
            }
        }

        /// <summary>
        /// <para>Get or set the stroke style of the boundary.</para>
        /// </summary>
        public override LineStyle StrokeStyle
        {
            get { return this.Branch.BoundarySettings.LineStyle; }
            set
            {
                if (this.Branch.BoundarySettings.LineStyle != value)
                {
                    this.Branch.BoundarySettings.LineStyle = value;
                }
            }
        }

        /// <summary>
        /// <para>Get or set the stroke width of the boundary.</para>
        /// </summary>
        public override float StrokeWidth
        {
            get { return this.Branch.BoundarySettings.LineWidth; }
            set
            {
                if (this.Branch.BoundarySettings.LineWidth != value)
                {
                    this.Branch.BoundarySettings.LineWidth = value;
                }
            }
        }

        /// <summary>
        /// <para>Get or set the corner style of a boundary.</para>
        /// </summary>
        public override CornerStyle CornerMode
        {
            // Casting between CornerStyle and BoundaryCornerStyle depends on their values
            // matching.
            get { return (CornerStyle)this.Branch.BoundarySettings.CornerStyle; }
            set
            {
                if (this.Branch.BoundarySettings.CornerStyle 
                    != (BoundaryCornerStyle)value)
                {
                    this.Branch.BoundarySettings.CornerStyle =
                        (BoundaryCornerStyle)value;
                }
            }
        }

        /// <summary>
        /// <para>Get or set the fill amount of the boundary.</para>
        /// </summary>
        /// <value>A value from 0 to 1.</value>
        public override float CornerAmount
        {
            get { return this.Branch.BoundarySettings.CurveRadius; }
            set
            {
                if (this.Branch.BoundarySettings.CurveRadius != value)
                {
                    this.Branch.BoundarySettings.CurveRadius = value;
                }
            }
        }

        /// <summary>
        /// <para>Determines whether the boundary inherits it's stroke color
        /// from the parent branch.</para>
        /// </summary>
        public override bool InheritsStroke
        {
            get
            {
                return this.Branch.BoundarySettings.InheritsLineColor;
            }
            set
            {
                this.Branch.BoundarySettings.InheritsLineColor = value;
                // Turning inheritance on also switches the stroke on. Turning it off leaves
                // DrawsStroke as it was.
                if (value)
                {
                    this.DrawsStroke = true;
                }
            }
        }

        /// <summary>
        /// <para>Determines whether the boundary inherits it's fill color
        /// from the parent branch.</para>
        /// </summary>
        public override bool InheritsFill
        {
            // The fill is never reported as inherited. Setting true only switches the fill off,
            // and false does nothing.
            get { return false; }
            set
            {
                if (value)
                {
                    this.DrawsFill = false;
                }
            }
        }
    }
}
