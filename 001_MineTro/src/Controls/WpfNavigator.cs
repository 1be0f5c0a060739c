using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using D = System.Drawing; // to avoid conflict with Media
using W = System.Windows;
using MineTro.GUI;
using MineTro.Utils.Drawing;
using MineTro.Data;



namespace MineTro.Controls
{
    /// <summary>
    /// This is a control that will provide a navigator for a Mind Map view
    /// </summary>
    public class WpfNavigator : System.Windows.Controls.Control
    {
        /// <summary>
        /// Holds where inside the visible-area rectangle the press landed, so a drag keeps that
        /// point under the cursor.
        /// </summary>
        private class MouseDownInfo
        {
            public MouseDownInfo(WpfNavigator nav, MouseEventArgs e)
            {
                this.navigator = nav;

                MineTro.GUI.NovaView view = this.navigator.View == null ? null : this.navigator.View.View;
                if (view != null)
                {
                    Point loc = GetLocation(e);
                    D.RectangleF rect = view.AutoScrollArea;

                    // A press left of the rectangle puts its left edge at the cursor, and a press
                    // right of it puts its right edge there. The Y axis works the same way.
                    if (loc.X < rect.X) OffsetX = 0;
                    else if (loc.X > rect.Right) OffsetX = rect.Width;
                    else OffsetX = loc.X - rect.X;

                    if (loc.Y < rect.Y) OffsetY = 0;
                    else if (loc.Y > rect.Bottom) OffsetY = rect.Height;
                    else OffsetY = loc.Y - rect.Y;
                }
                else this.OffsetX = this.OffsetY = -1;
            }

            WpfNavigator navigator;
            double OffsetX, OffsetY;

            public void HitTest(MouseEventArgs e)
            {
                // Returns before setting Handled, so events stay unhandled when there is nothing
                // to scroll.
                if (this.OffsetX < 0 || this.OffsetY < 0) return;

                e.Handled = true;
                MineTro.GUI.NovaView view = this.navigator.View == null ? null : this.navigator.View.View;
                if (view != null)
                {
                    Point loc = GetLocation(e);
                    view.AutoScrollPosition = new D.PointF((float)(loc.X - this.OffsetX), (float)(loc.Y - this.OffsetY));
                }
            }
            /// <summary>
            /// Maps control coordinates to map scroll coordinates with the same uniform fit and
            /// centring that OnRender uses. Both must stay in step.
            /// </summary>
            private Point GetLocation(MouseEventArgs e)
            {
                Point loc = e.GetPosition(this.navigator);
                MineTro.GUI.NovaView view = this.navigator.View == null ? null : this.navigator.View.View;
                if (view == null) return loc;

                Size size = navigator.RenderSize;
                D.SizeF min = view.AutoScrollMinSize;
                // An empty scroll size would divide by zero, so raw coordinates are returned.
                if(min.IsEmpty) return loc;
                
                double widthZoom = size.Width / min.Width;
                double heightZoom = size.Height / min.Height;
                // The smaller ratio fits the whole map. Example: a 200x100 control and a 1000x400
                // map give zoom 0.2 and origin (0,10), so point (50,30) maps to (250,100).
                double zoom = widthZoom < heightZoom ? widthZoom : heightZoom;
                Point origin = new Point(
                    (size.Width - zoom * min.Width) / 2, (size.Height - zoom * min.Height) / 2);

                loc.X = (loc.X - origin.X) / zoom;
                loc.Y = (loc.Y - origin.Y) / zoom;
                return loc;
            }
        }

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
              "View", typeof(WpfNovaView), typeof(WpfNavigator),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnViewChanged)));

        public WpfNovaView View
        {
            get { return (WpfNovaView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }
        public NMMap Map
        {
            get { return this.View == null ? null : this.View.Map; }
        }
        private static void OnViewChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            WpfNavigator nav = (WpfNavigator)sender;
            nav.OnViewChanged((WpfNovaView)e.OldValue, (WpfNovaView)e.NewValue);
        }

        private void OnViewChanged(WpfNovaView oldview, WpfNovaView newview)
        {
            if (oldview != null)
            {
                oldview.MapChanged -= new RoutedPropertyChangedEventHandler<NMMap>(view_MapChanged);
                oldview.View.Scrolled -= new EventHandler(view_Scrolled);
            }
            if (newview != null)
            {
                newview.MapChanged += new RoutedPropertyChangedEventHandler<NMMap>(view_MapChanged);
                newview.View.Scrolled += new EventHandler(view_Scrolled);
            }
            NMMap map = View == null ? null : View.Map;
            // MapChanged fires only on later changes, so the preview is refreshed right away for
            // the new view's current map.
            view_MapChanged(null, new RoutedPropertyChangedEventArgs<NMMap>(map, map));
        }
        private void view_Scrolled(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
        private void view_MapChanged(object sender, RoutedPropertyChangedEventArgs<NMMap> e)
        {
            this.Preview = MapPreview.GetPreview(e.NewValue);
        }

        private MapPreview preview;

        public MapPreview Preview
        {
            get { return this.preview; }
            set
            {
                // Skipping an unchanged value avoids subscribing to ImageChanged twice.
                if (this.preview == value) return;
                if (this.preview != null)
                    this.preview.ImageChanged -= new EventHandler(this.preview_ImageChanged);
                this.preview = value;
                if (this.preview != null)
                    this.preview.ImageChanged += new EventHandler(this.preview_ImageChanged);
                // Forces a redraw even when the new preview is null, so a stale image is cleared.
                preview_ImageChanged(null, null);
            }
        }
        private void preview_ImageChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            MineTro.GUI.NovaView view = this.View == null ? null : this.View.View;
            MapPreview preview = this.Preview;

            // Light gray fills the margins left by the uniform fit.
            dc.DrawRectangle(W.Media.Brushes.LightGray, null, new Rect(this.RenderSize));
            if (preview != null && view != null)
            {
                Size size = this.RenderSize;
                D.SizeF min = view.AutoScrollMinSize;
                Rect bnd = preview.DrawingBounds;
                D.RectangleF region = view.AutoScrollArea;

                double widthZoom = size.Width / min.Width;
                double heightZoom = size.Height / min.Height;
                double zoom = widthZoom < heightZoom ? widthZoom : heightZoom;
                Point origin = new Point(
                    (size.Width - zoom * min.Width) / 2, (size.Height - zoom * min.Height) / 2);

                Brush backBrush = new SolidColorBrush(
                    MineTro.Utils.Drawing.Color.ToColor(view.Map.BackgroundSettings.Value.OpaqueColor));
                // The background covers the whole scroll extent, and the image is placed at its
                // own bounds inside it.
                dc.DrawRectangle(backBrush, null, new Rect(origin.X, origin.Y, min.Width * zoom, min.Height * zoom));
                dc.DrawImage(preview.ImageSource, new Rect(
                    origin.X + zoom * bnd.X, origin.Y + zoom * bnd.Y, zoom * bnd.Width, zoom * bnd.Height));
                // The blue outline shows the part of the map currently visible in the view.
                dc.DrawRectangle(null, new Pen(W.Media.Brushes.Blue, 1), new Rect(
                    origin.X + zoom * region.X, origin.Y + zoom * region.Y, zoom * region.Width, zoom * region.Height));
            }
        }
        #region Mouse Hittest
        MouseDownInfo _mouseInfo;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Capture keeps move events arriving while a drag goes outside the control.
            CaptureMouse();
            this._mouseInfo = new MouseDownInfo(this, e);
            // Scrolls at once, so a single click jumps the view.
            _mouseInfo.HitTest(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.IsMouseCaptured && this._mouseInfo != null) {
                this._mouseInfo.HitTest(e);
            }
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.IsMouseCaptured && this._mouseInfo != null) {
                // Applies the release position before capture is dropped.
                this._mouseInfo.HitTest(e);
            }
            ReleaseMouseCapture();
            this._mouseInfo = null;
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (this.IsMouseCaptured && this._mouseInfo != null) {
                this._mouseInfo.HitTest(e);
            }
            // Clearing the info stops later moves from scrolling until the next press.
            this._mouseInfo = null;
        }
        #endregion

    }
}
