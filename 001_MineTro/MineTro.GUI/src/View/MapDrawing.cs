/*
 * Paints a map in map coordinates onto a System.Drawing Graphics, so the caller sets up any
 * scaling and translation first, as ToBitmap does. Draw works in a fixed order so that later
 * passes cover earlier ones: the background colour and image, then boundaries, then connections to
 * parents, then the map's graphic list, and finally selection highlights. DrawGraphic handles each
 * graphic. It builds the graphic's path and skips the graphic when it lies outside the clip.
 * Otherwise it layers shadow, fill, picture, stroke and then text. The one text area passed as
 * editing is left unpainted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using MineTro.Data;
using MineTro.Data.Graphics;
using GNUstep.AppKit;
using PowerGui.Text;
using LineStyle = MineTro.Data.LineStyle;

namespace MineTro.GUI
{
    /// <summary>
    /// Draws a map in map coordinates: its background, the boundaries, the connections to the
    /// parents and then every graphic in z order (link lines, then each visible branch's graphics
    /// from back to front), each from its path with its own colours and line settings, the
    /// branch text through PowerGui's text layout. NovaView, MapPreview and Map2Image all draw
    /// through here.
    /// </summary>
    public static class MapDrawing
    {
        /// <summary>
        /// Shared by the highlight outline and the knob squares in DrawSelection.
        /// </summary>
        static readonly Color SelectionColor = Color.FromArgb(51, 153, 255);

        /// <summary>The area the map's graphics cover, in map coordinates.</summary>
        public static RectangleF DrawingBounds(NMMap map)
        {
            // A null map gives an empty rectangle, which MapPreview widens to a 1 by 1 area before
            // drawing.
            return map == null ? RectangleF.Empty : map.GetDrawingBoundsForAllGraphics(true);
        }

        /// <summary>Draws the part of the map inside clip; nothing is selected or edited.</summary>
        public static void Draw(Graphics g, NMMap map, RectangleF clip)
        {
            Draw(g, map, clip, null, null);
        }

        /// <summary>
        /// Draws the part of the map inside clip. Selected graphics get a highlight with their
        /// knobs; the text area being edited in place is left to the editor. Without background the
        /// map's colour and image are left out.
        /// </summary>
        public static void Draw(Graphics g, NMMap map, RectangleF clip, ICollection<NMGraphic> selected, NMTextArea editing, bool background = true)
        {
            if (map == null) return;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (background) DrawBackground(g, map, clip);
            // The background is painted before this check, so a map without a root still shows its
            // colour and image.
            if (map.Root == null) return;
            // Read once and passed down. Boundaries never get shadows, while connections and the
            // other graphics get them when the map shows shadows.
            bool shadows = map.ShowingShadows.Value;
            // Copied once so that the boundary pass and the connection pass walk the same
            // branches.
            List<NMMapBranch> branches = new List<NMMapBranch>(map.AllBranches(true));
            // Boundaries go first so everything else is painted over them. The map's
            // DisplayingBoundaries switch is checked for each branch.
            foreach (NMMapBranch branch in branches)
                if (branch.HasBoundary && map.DisplayingBoundaries.Value)
                    DrawGraphic(g, branch.Boundary, clip, false, null);
            // Connections come next. A branch without a parent gets none drawn.
            foreach (NMMapBranch branch in branches)
                if (branch.Parent != null && branch.ConnectionGraphic != null)
                    DrawGraphic(g, branch.ConnectionGraphic, clip, shadows, null);
            // Only this pass hands on editing, so a text area is skipped for the in-place editor
            // only when it is reached here.
            foreach (NMGraphic gr in map.AllGraphics(true))
                DrawGraphic(g, gr, clip, shadows, editing);
            // Highlights come last so they sit above every graphic. They are drawn without any
            // clip test.
            if (selected != null)
                foreach (NMGraphic gr in selected)
                    DrawSelection(g, gr);
        }

        /// <summary>
        /// The part of the map inside area drawn into a new bitmap at the given scale, on the map's
        /// background, or on white without it.
        /// </summary>
        public static Bitmap ToBitmap(NMMap map, RectangleF area, float scale, bool background = true)
        {
            // The pixel size rounds up and is at least 1. For example, a width of 250.2 at scale 2
            // gives 501 pixels, and a zero-width area still gives 1.
            int width = Math.Max(1, (int)Math.Ceiling(area.Width * scale));
            int height = Math.Max(1, (int)Math.Ceiling(area.Height * scale));
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // This fills the whole bitmap, including any sliver beyond the scaled area left by
                // rounding up. With background off, Draw paints no background, so the white stays.
                g.Clear(background ? OpaqueBackground(map) : Color.White);
                // In GDI+ the later transform is applied to points first, so a map point p lands
                // at (p - area.Location) * scale. For example, with area.X 100 and scale 0.5, map
                // x 300 falls at pixel 100.
                g.ScaleTransform(scale, scale);
                g.TranslateTransform(-area.X, -area.Y);
                // The area doubles as the clip, so graphics wholly outside it are skipped.
                Draw(g, map, area, null, null, background);
            }
            return bitmap;
        }

        static Color OpaqueBackground(NMMap map)
        {
            return map == null ? Color.White : map.BackgroundSettings.Value.OpaqueColor;
        }

        #region Background

        static void DrawBackground(Graphics g, NMMap map, RectangleF clip)
        {
            NMBackgroundSettings settings = map.BackgroundSettings.Value;
            // The opaque colour fills only the clip, not the whole canvas.
            using (SolidBrush brush = new SolidBrush(settings.OpaqueColor))
                g.FillRectangle(brush, clip);
            Image image = settings.Image;
            if (image == null) return;
            // The canvas starts at the origin and has the map's canvas size. The image modes below
            // stretch over it or tile across it.
            RectangleF canvas = new RectangleF(PointF.Empty, map.CanvasSize);
            // An empty ImageSize means the image's own pixel size. BackgroundImage_CanExecute uses
            // the same rule for the value it reports.
            SizeF size = settings.ImageSize.IsEmpty ? (SizeF)image.Size : settings.ImageSize;
            // The centred tile sits on the middle of the root branch's bounds when there is a
            // root, else on the canvas middle, and is then shifted by the stored offset.
            PointF centre = map.Root != null ? Middle(map.Root.BranchBounds) : Middle(canvas);
            centre += new SizeF(settings.ImageOffset);
            // For example, a centre of (500, 300) and a size of 200 by 100 put the tile at (400,
            // 250).
            RectangleF tile = new RectangleF(centre.X - size.Width / 2, centre.Y - size.Height / 2, size.Width, size.Height);
            using (ImageAttributes attributes = new ImageAttributes())
            {
                ColorMatrix matrix = new ColorMatrix();
                // This is an identity matrix except for Matrix33, the alpha scale. It takes the
                // opacity clamped to 0..1, so 1.5 draws fully opaque and a negative value draws
                // nothing.
                matrix.Matrix33 = Math.Max(0f, Math.Min(1f, settings.ImageOpacity));
                attributes.SetColorMatrix(matrix);
                switch (settings.ImageTileMode)
                {
                    case ImageTileMode.ImageBackground:
                        DrawImage(g, image, canvas, attributes);
                        break;
                    case ImageTileMode.CenterTile:
                        DrawImage(g, image, tile, attributes);
                        break;
                    default:
                        // Tiles laid from the centred one over the whole canvas.
                        if (size.Width < 1 || size.Height < 1) break;
                        // Each start steps back from the centred tile by whole tiles until it
                        // reaches or passes the canvas edge, which keeps the grid aligned with the
                        // centred tile. For example, tile.X 400 and width 150 give ceil(400 / 150)
                        // = 3 steps, so x0 = -50.
                        float x0 = tile.X - (float)Math.Ceiling((tile.X - canvas.X) / size.Width) * size.Width;
                        float y0 = tile.Y - (float)Math.Ceiling((tile.Y - canvas.Y) / size.Height) * size.Height;
                        // The check above rules out sizes under one unit, which would make a vast
                        // number of tiles. Each tile is drawn only when it meets the clip.
                        for (float y = y0; y < canvas.Bottom; y += size.Height)
                            for (float x = x0; x < canvas.Right; x += size.Width)
                            {
                                RectangleF r = new RectangleF(x, y, size.Width, size.Height);
                                if (r.IntersectsWith(clip)) DrawImage(g, image, r, attributes);
                            }
                        break;
                }
            }
        }

        static void DrawImage(Graphics g, Image image, RectangleF r, ImageAttributes attributes)
        {
            // The upper-left, upper-right and lower-left corners give the parallelogram overload,
            // which takes a float destination and ImageAttributes. The whole image, measured in
            // pixels, is the source.
            PointF[] corners = { r.Location, new PointF(r.Right, r.Top), new PointF(r.Left, r.Bottom) };
            g.DrawImage(image, corners, new RectangleF(PointF.Empty, image.Size), GraphicsUnit.Pixel, attributes);
        }

        static PointF Middle(RectangleF r)
        {
            return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        #endregion

        #region Graphics

        static void DrawGraphic(Graphics g, NMGraphic gr, RectangleF clip, bool shadows, NMTextArea editing)
        {
            RectangleF bounds = gr.DrawingBounds();
            // A graphic with zero-width or zero-height bounds is not culled here and goes on to
            // the path check.
            if (bounds.Width > 0 && bounds.Height > 0 && !bounds.IntersectsWith(clip)) return;
            using (GraphicsPath path = gr.GetGraphicsPath())
            {
                // A missing or empty path ends the call before the text step, so such a text area
                // shows no text.
                if (path == null || path.PointCount == 0) return;
                // A fill needs both the graphic's flag and its capability. A stroke needs both as
                // well, plus a line style other than None.
                bool fill = gr.DrawsFill && gr.CanDrawFill();
                bool stroke = gr.DrawsStroke && gr.CanDrawStroke() && gr.StrokeStyle != LineStyle.None;
                // The shadow goes under the fill and stroke, and only when one of them will be
                // drawn.
                if (shadows && gr.DrawsShadow && (fill || stroke)) DrawShadow(g, gr, path, fill);
                if (fill)
                    using (SolidBrush brush = new SolidBrush(gr.InheritedFillColor()))
                        g.FillPath(brush, path);
                // The picture lies between fill and stroke, stretched to the graphic's bounds,
                // with no opacity attributes.
                Image image = gr.CanHavePicture ? gr.Image : null;
                if (image != null) DrawImage(g, image, gr.Bounds, null);
                if (stroke)
                    using (Pen pen = CreatePen(gr.InheritedStrokeColor(), gr.StrokeWidth, gr.StrokeStyle))
                        g.DrawPath(pen, path);
            }
            // Text is painted after the shapes, once the path is disposed, and never for the area
            // being edited.
            NMTextArea text = gr as NMTextArea;
            if (text != null && text != editing) DrawText(g, text);
        }

        static void DrawShadow(Graphics g, NMGraphic gr, GraphicsPath path, bool fill)
        {
            NSShadow shadow = gr.InheritedShadow();
            // An empty offset falls back to 3 by 3, and an empty colour falls back to black with
            // alpha 80 of 255.
            SizeF offset = shadow.Offset.IsEmpty ? new SizeF(3, 3) : shadow.Offset;
            Color color = shadow.Color.IsEmpty ? Color.FromArgb(80, Color.Black) : shadow.Color;
            // The state is saved and restored so the shadow's translation doesn't shift later
            // drawing. The shadow is filled when the graphic is filled, else stroked at least 1
            // wide.
            GraphicsState state = g.Save();
            g.TranslateTransform(offset.Width, offset.Height);
            if (fill)
                using (SolidBrush brush = new SolidBrush(color)) g.FillPath(brush, path);
            else
                using (Pen pen = new Pen(color, Math.Max(1f, gr.StrokeWidth))) g.DrawPath(pen, path);
            g.Restore(state);
        }

        internal static Pen CreatePen(Color color, float width, LineStyle style)
        {
            // Widths under 0.5 are raised to 0.5. Solid and any unlisted style keep the solid
            // line. Custom DashPattern entries scale with the width, so ShortDash at width 2 draws
            // 6 on and 4 off.
            Pen pen = new Pen(color, Math.Max(0.5f, width));
            switch (style)
            {
                case LineStyle.Dots: pen.DashStyle = DashStyle.Dot; break;
                case LineStyle.ShortDash: pen.DashPattern = new float[] { 3, 2 }; break;
                case LineStyle.ShortDashDot: pen.DashStyle = DashStyle.DashDot; break;
                case LineStyle.LongDash: pen.DashStyle = DashStyle.Dash; break;
                case LineStyle.LongDashDot: pen.DashPattern = new float[] { 6, 2, 1, 2 }; break;
                case LineStyle.LongDashDotDot: pen.DashStyle = DashStyle.DashDotDot; break;
            }
            return pen;
        }

        /// <summary>
        /// The text laid out and painted by PowerGui's DocumentUI at the text area's place,
        /// wrapped to its width where the text is wider than the branch allows.
        /// </summary>
        static void DrawText(Graphics g, NMTextArea area)
        {
            Document doc = area.Text.Text;
            if (doc.Length == 0) return;
            RectangleF bounds = area.Bounds;
            GraphicsState state = g.Save();
            try
            {
                // Layout works from 0,0, so the origin moves to the area's top-left, one unit in.
                // The finally block restores the state even if layout throws.
                g.TranslateTransform(bounds.X + 1, bounds.Y);
                using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(g)))
                {
                    ui.Document = doc;
                    // Areas that can't grow sideways wrap to their width less 2, with 1 at the
                    // least. Areas that can grow keep each line whole.
                    if (!area.IsHorizontallyResizable())
                    {
                        ui.LineWidth = Math.Max(1f, bounds.Width - 2);
                        ui.WordWrap = true;
                    }
                    else ui.WordWrap = false;
                    // The paint rectangle is the larger of the area and the laid-out text, so text
                    // overflowing the area is still painted.
                    ui.Paint(new PaintUIEventArg(g, new RectangleF(0, 0, Math.Max(bounds.Width, ui.DocumentSize.Width), Math.Max(bounds.Height, ui.DocumentSize.Height))));
                    ui.DrawCache.Dispose();
                }
            }
            finally
            {
                g.Restore(state);
            }
        }

        /// <summary>A highlight round the selected graphic, with the knobs it can be dragged by.</summary>
        static void DrawSelection(Graphics g, NMGraphic gr)
        {
            // Boundaries, link lines and connections are outlined by their own bounds, and every
            // other graphic by its branch bounds.
            RectangleF r = gr is NMBoundary || gr is NMLinkLine || gr is NMConnectionGraphic ? gr.Bounds
                : gr.GetBranchBounds();
            if (r.IsEmpty) return;
            // Grown by 2 on each side so the 2-wide outline rings the graphic rather than covering
            // its edge.
            r.Inflate(2, 2);
            using (Pen pen = new Pen(SelectionColor, 2f))
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            NMKnobMasks mask = gr.KnobMask();
            using (SolidBrush brush = new SolidBrush(SelectionColor))
                for (NMKnob knob = NMKnob.UpperLeft; knob <= NMKnob.LowerRight; knob++)
                {
                    // A knob is drawn only when the mask has the bit at the knob's enum value set.
                    // Each knob is a 6 by 6 square centred on its point.
                    if ((mask & (NMKnobMasks)(1u << (int)knob)) == 0) continue;
                    PointF p = gr.KnobPoint(knob);
                    g.FillRectangle(brush, p.X - 3, p.Y - 3, 6, 6);
                }
        }

        #endregion
    }
}
