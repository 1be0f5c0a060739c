/*
 * Keeps one cached WPF picture per map, drawn by MapDrawing.ToBitmap over the map's drawing bounds
 * and passed through PNG. The map's area, background and view-setting events mark the cache dirty
 * and raise ImageChanged once. The next read of ImageSource or DrawingBounds redraws it, so a
 * burst of changes costs one redraw.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MineTro.Data;
using D = System.Drawing;

namespace MineTro.GUI
{
    /// <summary>
    /// The navigator's picture of a whole map, drawn by the view's drawing and drawn again, when
    /// next asked for, after the map changed. One preview per map.
    /// </summary>
    public class MapPreview
    {
        /// <summary>The longer side of the picture at most, in pixels.</summary>
        const double MaxSide = 600;

        /// <summary>
        /// Keyed weakly on the map, so a preview lives as long as its map and GetPreview returns
        /// the same one each time.
        /// </summary>
        static readonly ConditionalWeakTable<NMMap, MapPreview> previews = new ConditionalWeakTable<NMMap, MapPreview>();

        readonly NMMap map;
        ImageSource image;
        Rect drawingBounds;
        bool dirty = true;

        public static MapPreview GetPreview(NMMap map)
        {
            if (map == null) return null;
            return previews.GetValue(map, m => new MapPreview(m));
        }

        MapPreview(NMMap map)
        {
            this.map = map;
            map.InvalidateArea += delegate { Invalidate(); };
            map.BackgroundSettingsChanged += delegate { Invalidate(); };
            map.ViewSettingsChanged += delegate { Invalidate(); };
        }

        void Invalidate()
        {
            // Only the change from clean to dirty raises ImageChanged, so further changes before
            // the next read stay silent. The preview starts dirty, so nothing fires until the
            // first read.
            if (dirty) return;
            dirty = true;
            if (ImageChanged != null) ImageChanged(this, EventArgs.Empty);
        }

        public event EventHandler ImageChanged;

        /// <summary>The map area the picture shows, in map coordinates.</summary>
        public Rect DrawingBounds
        {
            get
            {
                Redraw();
                return drawingBounds;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                Redraw();
                return image;
            }
        }

        void Redraw()
        {
            if (!dirty) return;
            dirty = false;
            D.RectangleF bounds = MapDrawing.DrawingBounds(map);
            // A map with nothing to draw still gets a 1 by 1 area.
            if (bounds.Width <= 0 || bounds.Height <= 0) bounds = new D.RectangleF(0, 0, 1, 1);
            drawingBounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            // The scale never exceeds 1 and caps the longer side at MaxSide. For example, bounds
            // of 1200 by 800 give a scale of 0.5 and a 600 by 400 picture.
            float scale = (float)Math.Min(1.0, MaxSide / Math.Max(bounds.Width, bounds.Height));
            using (D.Bitmap bitmap = MapDrawing.ToBitmap(map, bounds, scale))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, D.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // OnLoad reads the stream inside EndInit, so the image outlives the disposed
                // stream. Freeze then lets other threads use it.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();
                image = result;
            }
        }
    }
}
