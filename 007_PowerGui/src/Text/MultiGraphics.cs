using System;
using NScribe;
using System.Drawing;

namespace PowerGui.Text
{
    /// <summary>
    /// Provides access to a System.Drawing.Graphics and to GDI text drawing on the same surface.
    /// </summary>
    public class MultiGraphics : IDisposable
    {
        /// <summary>
        /// The caller owns this Graphics; Dispose only releases the GdiGraphics built on top of it,
        /// never this object.
        /// </summary>
        private Graphics graphics;
        /// <summary>
        /// Created lazily by the GdiGraphics getter and discarded whenever Graphics is requested or
        /// FontQuality changes, so the two surfaces are never both in use.
        /// </summary>
        private GdiGraphics gdigraphics;
        /// <summary>
        /// Font, brush and colour are remembered here so that a rebuilt GdiGraphics can be given
        /// the same selections again.
        /// </summary>
        private GdiFont selectedFont;
        private Color textColor;
        private GdiBrush brush;
        private FontQuality fQuality = FontQuality.ClearTypeNaturalQuality;
        
        /// <summary>
        /// Initializes a new instance of the MultiGraphics class.
        /// </summary>
        public MultiGraphics(Graphics g)
        {
            if (g == null)
            {
                throw new ArgumentNullException();
            }

            graphics = g;
        }

        #region IDisposable Members

        /// <summary>
        /// Safe to call more than once, since the field is cleared after disposal.
        /// </summary>
        public void Dispose()
        {
            if (gdigraphics != null)
            {
                gdigraphics.Dispose();
                gdigraphics = null;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the quality of the font, whether antialiasing is enabled, for example.  Changing it
        /// discards the current GdiGraphics object, so the new value applies when the next one is constructed.
        /// </summary>
        public FontQuality FontQuality
        {
            get
            {
                return this.fQuality;
            }
            set
            {
                if (this.fQuality != value)
                {
                    this.fQuality = value;
                    if (gdigraphics != null)
                    {
                        gdigraphics.Dispose();
                        gdigraphics = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the System.Drawing.Graphics associated with this MultiGraphics.
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                // Handing out the managed Graphics ends any GDI session first, so callers can
                // switch back and forth without drawing through both at once.
                if (gdigraphics != null)
                {
                    gdigraphics.Dispose();
                    gdigraphics = null;
                }
                return graphics;
            }
        }

        /// <summary>
        /// Gets the GdiGraphics associated with this MultiGraphics.
        /// </summary>
        public GdiGraphics GdiGraphics
        {
            get
            {
                if (gdigraphics == null)
                {
                    GdiUnit gdiunit = GdiUnit.Pixel;
                    // Only units with a GDI equivalent are mapped; Display is the pixel of the
                    // screen, and Millimeter and World throw.
                    switch (graphics.PageUnit)
                    {
                        case GraphicsUnit.Inch:
                            gdiunit = GdiUnit.Inch;
                            break;
                        case GraphicsUnit.Document:
                            gdiunit = GdiUnit.Document;
                            break;
                        case GraphicsUnit.Display:
                        case GraphicsUnit.Pixel:
                            gdiunit = GdiUnit.Pixel;
                            break;
                        case GraphicsUnit.Point:
                            gdiunit = GdiUnit.Point;
                            break;
                        default:
                            throw new InvalidOperationException("Unit not supported");
                    }
                    gdigraphics = new GdiGraphics(gdiunit, this.FontQuality, graphics);
                    // A font or brush disposed since it was selected is skipped rather than
                    // selected into the new surface.
                    if (selectedFont != null && !selectedFont.Disposed)
                    {
                        gdigraphics.Select(selectedFont);
                    }
                    if (brush != null && !brush.Disposed)
                    {
                        gdigraphics.Select(brush);
                    }

                    // Always applied, so a colour that was never selected comes through as the
                    // default Color value.
                    gdigraphics.Select(textColor);
                }
                return gdigraphics;
            }
        }

        /// <summary>
        /// Selects a font to draw with.
        /// </summary>
        /// <param name="font">The font to select.</param>
        public void Select(GdiFont font)
        {
            this.selectedFont = font;
            // Applied immediately only while a GdiGraphics exists; otherwise the getter picks it
            // up on creation.
            if (gdigraphics != null)
            {
                gdigraphics.Select(font);
            }
        }

        /// <summary>
        /// Selects a text color.
        /// </summary>
        /// <param name="textColor">The text color to select.</param>
        public void Select(Color textColor)
        {
            this.textColor = textColor;
            if (gdigraphics != null)
            {
                gdigraphics.Select(textColor);
            }
        }

        /// <summary>
        /// Selects a brush to draw lines and outlines with.
        /// </summary>
        /// <param name="brush">The brush to select.</param>
        public void Select(GdiBrush brush)
        {
            this.brush = brush;
            if (gdigraphics != null)
            {
                gdigraphics.Select(brush);
            }
        }
    }
}
