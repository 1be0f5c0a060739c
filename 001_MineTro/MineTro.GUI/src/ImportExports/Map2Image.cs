using System.Drawing;
using MineTro.Data;

namespace MineTro.GUI.ImportExports
{
    /// <summary>The PNG and JPEG export: a whole map drawn into a bitmap by the view's drawing.</summary>
    public static class Map2Image
    {
        /// <summary>Margin round the map's drawing, in map units.</summary>
        const float Margin = 10f;

        /// <summary>The map's drawing bounds (with a margin) drawn at full size on its background.</summary>
        public static Bitmap ToBitmap(NMMap map)
        {
            return ToBitmap(map, 1f, true);
        }

        /// <summary>
        /// The map's drawing bounds (with a margin) drawn at the given scale, on its background or
        /// on white without it (the PDF export).
        /// </summary>
        public static Bitmap ToBitmap(NMMap map, float scale, bool background)
        {
            RectangleF area = MapDrawing.DrawingBounds(map);
            if (area.IsEmpty) area = new RectangleF(PointF.Empty, new SizeF(1, 1));
            area.Inflate(Margin, Margin);
            return MapDrawing.ToBitmap(map, area, scale, background);
        }
    }
}
