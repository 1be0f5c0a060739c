using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using MineTro.Data.Utils;
using PowerGui.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// A picture graphic. It never draws stroke or fill, and when asked it resizes by handle while
    /// keeping the picture's natural proportions.
    /// </summary>
    [Serializable]
    public class NMImage : NMGraphic
    {
        public NMImage()
        { }
        public NMImage(RectangleF bounds)
            : base(bounds)
        { }
        public override GRAPHIC_CLASS GraphicClass
        {
            get { return GRAPHIC_CLASS.IMAGE; }
        }

        /// <summary>
        /// Images write no XML beyond what the base class writes.
        /// </summary>
        public override void WriteAdditionalXmlData(System.Xml.XmlWriter writer)
        { }
    
        // get the image size or "natural" size rectangle in pixels
        public SizeF PreferredImageSize
        {
            get
            {
                Image img = Image;
                // Without an image the size is empty (0 x 0). MoveWithKnobImpl falls back to free
                // resizing before using any ratio in that case.
                if (img == null) return new SizeF();

                return ImageUtil.GetPointSize(img);
            }
        }

        public override bool CanHavePicture
        {
            get
            {
                return true;
            }
        }
        #region NMVisual implementation
        public override bool DrawsStroke
        {
            get
            {
                return false;
            }
            set
            {
                // no-op, images cannot draw stroke
            }
        }

        public override bool CanDrawStroke()
        {
            return false;
        }

        public override bool DrawsFill
        {
            get
            {
                return false;
            }
            set
            {
                // no-op, images cannot draw fill
            }
        }

        public override bool CanDrawFill()
        {
            return false;
        }

        /// <summary>
        /// An image that encloses another graphic is never selectable itself, and neither is one
        /// stretched to fit inside its branch.
        /// </summary>
        public override bool CanBeSelected()
        {
            if (EnclosedGraphic != null)
                return false;

            // Images embedded in stretched branches are integral parts of the branches
            // The result is that the images themselves are not directly selectable
            // Special cases could still appear due to edit state persistence
            if ((Branch != null) && ((Branch.EnclosedImage == this) &&
                (Branch.EnclosedImageLayoutMode == EnclosedImageLayoutMode.StretchToFit)))
                return false;
            else
                return true;
        }

        /// <summary>
        /// With natRatio, the new rectangle takes its ratio from PreferredImageSize, not from the
        /// current bounds, so a distorted image returns to its natural shape. Side handles set one
        /// dimension and derive the other. Corner handles keep the opposite corner fixed.
        /// </summary>
        protected override void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio)
        {
            RectangleF r = Bounds;
            RectangleF origRect = r;

            SizeF size = PreferredImageSize;

            Image img = Image;
            // Cannot constrain proportions
            // without natural proportions established first
            if ((natRatio == false) || (img == null))
            {
                base.MoveWithKnobImpl(ref knob, point, natRatio);
                return;
            }

            float scaleWidth;
            float scaleHeight;

            switch (knob)
            {
                // Take a preferred size of 200 x 100 and a new width of 300: the height becomes
                // 150. A rect that was 100 high then moves up 25 so its vertical centre stays put.
                case NMKnob.MiddleLeft:
                    // width changes and height is set to keep proportions
                    // X stays the same
                    r.Width = r.Right - point.X;
                    r.X = point.X;

                    // width and height is keep in proportion, based on preferred size
                    r.Height = (size.Height * r.Width) / size.Width;

                    // the y center is the vertical midpoint of the orig rect
                    r.Y -= (r.Height - origRect.Height) / 2;
                    break;
                case NMKnob.MiddleRight:
                    // width changes and height is set to keep proportions
                    // X stays the same
                    r.Width = point.X - r.X;

                    // width and height is keep in proportion, based on preferred size
                    r.Height = (size.Height * r.Width) / size.Width;

                    // the y center is the vertical midpoint of the orig rect
                    r.Y -= (r.Height - origRect.Height) / 2;
                    break;
                case NMKnob.UpperMiddle:
                    // height changes and width is set to keep proportions
                    // y stays the same
                    r.Height = r.Bottom - point.Y;
                    r.Y = point.Y;

                    // width and height is keep in proportion, based on preferred size
                    r.Width = (size.Width * r.Height) / size.Height;

                    // the x center is the horizontal midpoint of the orig rect
                    r.X -= (r.Width - origRect.Width) / 2;
                    break;
                case NMKnob.LowerMiddle:
                    // height changes and width is set to keep proportions
                    // y stays the same
                    r.Height = point.Y - r.Y;

                    // width and height is keep in proportion, based on preferred size
                    r.Width = (size.Width * r.Height) / size.Height;

                    // the x center is the horizontal midpoint of the orig rect
                    r.X -= (r.Width - origRect.Width) / 2;
                    break;
                // Each scale is the dragged distance divided by the natural size. The smaller one
                // wins so the image fits inside the dragged box. For a natural size of 100 x 50
                // and a box of 200 x 150, the scales are 2 and 3, so 2 is used and the result is
                // 200 x 100. The bottom-right corner stays fixed.
                case NMKnob.UpperLeft:
                    // scale width and height by same amounts to fit in current bounds, 
                    // preserving original data
                    scaleWidth = (r.Right - point.X) / size.Width;
                    scaleHeight = (r.Bottom - point.Y) / size.Height;

                    // Preserve proportional behaviour.  
                    // The scale_height and scale_width values are equal when proportionally scaled.
                    // If scale_width is smaller, the width is going to proportionally shrink more than the height 
                    // If scale_height is smaller, the height is going to proportionally shrink more than the width.  
                    // Selecting the smaller will ensure that the image maintains it's desired aspect ratio and does not "skew".
                    if (scaleWidth < scaleHeight)
                    {
                        // proceed as normal
                        r.Width = r.Right - point.X;
                        r.X = point.X;

                        // width and height is keep in proportion, based on preferred size
                        r.Height = (size.Height * scaleWidth);

                        // the y center is the vertical midpoint of the orig rect
                        r.Y = origRect.Bottom - r.Height;
                    }
                    else
                    {
                        // invert width/height new values
                        // height
                        r.Height = r.Bottom - point.Y;
                        r.Y = origRect.Bottom - r.Height;

                        // width and height is keep in proportion, based on preferred size
                        r.Width = (size.Width * scaleHeight);

                        // the x center is the horizontal midpoint of the orig rect
                        r.X = origRect.Right - r.Width;
                    }
                    break;
                // The bottom-left corner stays fixed.
                case NMKnob.UpperRight:
                    // scale width and height by same amounts to fit in current bounds, 
                    // preserving original data
                    scaleWidth = (point.X - r.X) / size.Width;
                    scaleHeight = (r.Bottom - point.Y) / size.Height;

                    // Preserve proportional behaviour.  See MoveWithKnobImpl for UpperLeft
                    if (scaleWidth < scaleHeight)
                    {
                        // proceed as normal
                        // the width is set to the difference between the desired right edge and the x position
                        r.Width = point.X - r.X;

                        // width and height is keep in proportion, based on preferred size
                        r.Height = (size.Height * scaleWidth);

                        // the y center is the vertical midpoint of the orig rect
                        r.Y = origRect.Bottom - r.Height;
                    }
                    else
                    {
                        // heights proceed as normal
                        r.Height = r.Bottom - point.Y;
                        r.Y = origRect.Bottom - r.Height;

                        // width and height is keep in proportion, based on preferred size
                        r.Width = (size.Width * scaleHeight);

                    }
                    break;
                // The top-right corner stays fixed.
                case NMKnob.LowerLeft:
                    // scale width and height by same amounts to fit in current bounds, 
                    // preserving original data
                    scaleWidth = (r.Right - point.X) / size.Width;
                    scaleHeight = (point.Y - r.Y) / size.Height;

                    // Preserve proportional behaviour.  See MoveWithKnobImpl for UpperLeft
                    if (scaleWidth < scaleHeight)
                    {
                        // proceed as normal
                        // x follows the point provided, and the width grows to fill the distance between the two
                        r.Width = r.Right - point.X;
                        r.X = point.X;

                        // width and height is keep in proportion, based on preferred size
                        r.Height = (size.Height * scaleWidth);
                    }
                    else
                    {
                        // height and x scale now
                        // height proceeds as normal
                        r.Height = point.Y - r.Y;

                        // width and height is keep in proportion, based on preferred size
                        r.Width = (size.Width * scaleHeight);

                        // the x center is the horizontal midpoint of the orig rect
                        r.X = origRect.Right - r.Width;

                    }
                    break;
                // The top-left corner stays fixed.
                case NMKnob.LowerRight:
                    // scale width and height by same amounts to fit in current bounds, 
                    // preserving original data
                    scaleWidth = (point.X - r.X) / size.Width;
                    scaleHeight = (point.Y - r.Y) / size.Height;

                    // Preserve proportional behaviour.  See MoveWithKnobImpl for UpperLeft
                    if (scaleWidth < scaleHeight)
                    {
                        // Proceed as normal
                        // width and height grow as destination point farther away
                        r.Width = point.X - r.X;

                        r.Height = (size.Height * scaleWidth);
                    }
                    else
                    {
                        // height and width handled in reverse
                        r.Height = point.Y - r.Y;
                        r.Width = (size.Width * scaleHeight);
                    }
                    break;
            }

            // This code deals with positive/negative scaling
            // Negative scaling is not allowed, so it is detected
            // and used to update the Flipped properties
            if (r.Width < 0)
            {
                // Dragging past the opposite edge gives a negative width. It is mirrored into a
                // positive rectangle over the same span, so X 100 with width -30 becomes X 70 with
                // width 30. The knob is swapped to its mirror so the rest of the drag moves the
                // right side, and the flag toggles so the picture is drawn mirrored.
                knob = FlipKnob(knob, true);
                r.Width = -r.Width;
                r.X -= r.Width;
                FlippedHorizontally = !FlippedHorizontally;
            }
            if (r.Height < 0)
            {
                // The same is done on the vertical axis. Both axes can flip in one move.
                knob = FlipKnob(knob, false);
                r.Height = -r.Height;
                r.Y -= r.Height;
                FlippedVertically = !FlippedVertically;
            }

            // Bounds is assigned once, after the proportions and flips are settled.
            Bounds = r;
        }
        #endregion
    }
}
