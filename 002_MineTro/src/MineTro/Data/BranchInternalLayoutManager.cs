using System;
using System.Drawing;
using MineTro.Data.Graphics;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Lays out the text and the enclosed image inside a branch's main graphic. The main graphic
    /// spans the enclosed graphics on the left, the content and the suffix images on the right.
    /// Closed shapes hold text and image inside; lines and flexi branches carry the text above
    /// the line, and an image inside.
    /// </summary>
    public class BranchInternalLayoutManager
    {
        private const float Pad = 4f;
        private const float Gap = 3f;

        /// <summary>The text's size: unwrapped up to the branch's maximum width, or wrapped to its current width.</summary>
        private static SizeF TextSize(NMMapBranch b, bool honorTextWidth)
        {
            NMTextArea ta = b.EnclosedTextArea;
            if (honorTextWidth && ta.Bounds.Width > 0) return ta.RequiredSize(Math.Min(ta.Bounds.Width, b.TextMaxWidth));
            SizeF natural = ta.GetSizeForText();
            return natural.Width > b.TextMaxWidth ? ta.RequiredSize(b.TextMaxWidth) : natural;
        }

        private static SizeF ImageSize(NMMapBranch b)
        {
            return b.EnclosedImage != null ? b.EnclosedImage.Size : SizeF.Empty;
        }

        public void MakeNaturalSize(NMMapBranch b, bool honorTextWidth, bool honorImgHeight)
        {
            Fit(b, TextSize(b, honorTextWidth), ImageSize(b));
        }

        public RectangleF GetBoundsForEnclosedText(NMMapBranch b, bool horizontallyResizable)
        {
            return new RectangleF(b.EnclosedTextArea.Location, TextSize(b, !horizontallyResizable));
        }

        public void EnclosedTextAreaUpdated(NMMapBranch b, RectangleF oldBounds, bool horizontallyResizable)
        {
            Fit(b, b.EnclosedTextArea.Size, ImageSize(b));
        }

        public void EnclosedImageChanged(NMMapBranch b, SizeF oldSize, SizeF newSize)
        {
            Fit(b, TextSize(b, false), newSize);
        }

        public void BranchTextPositionChanged(NMMapBranch b)
        {
            MakeNaturalSize(b, false, true);
        }

        public void MainGraphicTypeChanged(NMMapBranch b, NMGraphic oldGraphic, PointF oldTextPosition)
        {
            MakeNaturalSize(b, false, true);
        }

        /// <summary>The main graphic was resized by hand: the text is wrapped to the room left and placed again.</summary>
        public void MainGraphic_BoundsResized(NMMapBranch b, RectangleF oldBounds)
        {
            RectangleF bounds = b.MainGraphic.Bounds;
            float room = bounds.Width - b.TotalWidthToAllowForOtherEnclosedGraphics() - b.TotalWidthForSuffixImages();
            b.BeginMovingGraphics();
            try
            {
                Place(b, b.EnclosedTextArea.RequiredSize(Math.Max(room, 1f)), ImageSize(b));
            }
            finally
            {
                b.EndMovingGraphics();
            }
        }

        /// <summary>
        /// Sizes the main graphic around the content and places the content. The branch keeps the
        /// edge that faces its parent (the root keeps its centre), and a line keeps its bottom.
        /// </summary>
        private static void Fit(NMMapBranch b, SizeF text, SizeF img)
        {
            if (b.IsUndoingOrRedoing || b.IsLoading) return;
            NMGraphic mg = b.MainGraphic;
            bool onTop = mg.TextPosition == TEXT_POSITION.ON_TOP;
            float width = b.TotalWidthToAllowForOtherEnclosedGraphics() + Math.Max(text.Width, img.Width) + b.TotalWidthForSuffixImages();
            float height;
            if (onTop)
                height = img.IsEmpty ? 2f : img.Height + text.Height + Gap + 2 * Pad;
            else
                height = text.Height + (img.IsEmpty ? 0 : img.Height + Gap) + 2 * Pad;
            if (mg is NMCircle && b.TextRelativePosition == TextRelativePosition.Centered)
            {
                width *= 1.25f;
                height *= 1.25f;
            }
            RectangleF old = mg.Bounds;
            float x = b.IsRoot ? old.Left + (old.Width - width) / 2 : b.IsLeftOfRoot ? old.Right - width : old.Left;
            float y = onTop ? old.Bottom - height : old.Top + (old.Height - height) / 2;
            b.BeginMovingGraphics();
            try
            {
                mg.Bounds = new RectangleF(x, y, width, height);
                Place(b, text, img);
            }
            finally
            {
                b.EndMovingGraphics();
            }
        }

        private static void Place(NMMapBranch b, SizeF text, SizeF img)
        {
            NMGraphic mg = b.MainGraphic;
            RectangleF r = mg.Bounds;
            float left = r.Left + b.TotalWidthToAllowForOtherEnclosedGraphics();
            float room = r.Width - b.TotalWidthToAllowForOtherEnclosedGraphics() - b.TotalWidthForSuffixImages();
            bool textFirst = b.TextRelativePosition == TextRelativePosition.Above;
            float blockHeight = text.Height + (img.IsEmpty ? 0 : img.Height + Gap);
            float top;
            if (mg.TextPosition == TEXT_POSITION.ON_TOP && img.IsEmpty)
                top = r.Top - text.Height;
            else if (mg.TextPosition == TEXT_POSITION.ON_TOP || b.TextRelativePosition == TextRelativePosition.Centered)
                top = r.Top + (r.Height - blockHeight) / 2;
            else if (textFirst)
                top = r.Top + Pad;
            else
                top = r.Bottom - Pad - blockHeight;
            float textTop = textFirst || img.IsEmpty ? top : top + img.Height + Gap;
            float imgTop = textFirst ? top + text.Height + Gap : top;
            b.EnclosedTextArea.Bounds = new RectangleF(left + (room - text.Width) / 2, textTop, text.Width, text.Height);
            if (b.EnclosedImage != null)
                b.EnclosedImage.Bounds = new RectangleF(left + (room - img.Width) / 2, imgTop, img.Width, img.Height);
        }
    }
}
