/*
 * Bundles the Graphics, target rectangle and selection settings for one paint pass as public
 * fields; the four constructors fill progressively more of them and leave the rest at the defaults
 * given on the field declarations.
 */
using System.Drawing;
using NScribe;

namespace PowerGui.Text
{
    public class PaintUIEventArg
    {
        public Graphics     Graphics;
        public RectangleF         Rectangle;
        public bool         WholeLine;
        public bool         Printing;
        public FontQuality  FontQuality = FontQuality.HintedAntialias;
        /// <summary>
        /// Both selection ends stay at -1 when a constructor takes no selection range.
        /// </summary>
        public int          SelectionStart = -1;
        public int          SelectionEnd = -1;
        /// <summary>
        /// Used as the selection background unless a constructor is passed selBackground.
        /// </summary>
        public Color        SelectionBack = Color.FromArgb(167, 205, 240);

        public PaintUIEventArg(Graphics g, RectangleF rect)
        {
            Graphics = g;
            Rectangle = rect;
        }

        public PaintUIEventArg(Graphics g, RectangleF rect, int selStart, int selEnd)
        {
            Graphics = g;
            Rectangle = rect;
            SelectionStart = selStart;
            SelectionEnd = selEnd;
        }

        public PaintUIEventArg(Graphics g, RectangleF rect, int selStart, int selEnd, Color selBackground)
        {
            Graphics = g;
            Rectangle = rect;
            SelectionStart = selStart;
            SelectionEnd = selEnd;
            SelectionBack = selBackground;
        }

        /// <summary>
        /// Only this constructor sets WholeLine; no constructor sets Printing or FontQuality.
        /// </summary>
        public PaintUIEventArg(Graphics g, RectangleF rect, bool wholeLine, int selStart, int selEnd, Color selBackground)
        {
            Graphics = g;
            Rectangle = rect;
            WholeLine = wholeLine;
            SelectionStart = selStart;
            SelectionEnd = selEnd;
            SelectionBack = selBackground;
        }
    }
}
