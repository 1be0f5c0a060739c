/*
 * A scrollable, zoomable container control. It maps a client coordinate space, sized by
 * AutoScrollMinSize in PageUnit units, onto its own pixels through the zoom factor, the scroll bar
 * values, the border padding and the alignment. The private layout engine sets scroll bar
 * visibility and ranges from the zoomed, pixel-converted content size, then re-centres on the
 * point that was centred before. The scroll bars' Value fields are the shared scroll state read by
 * AutoScrollPosition, AbsolutePosition, ClientOrigin and every ToClient/ToControl conversion.
 * After a scroll, OnScrolled moves child controls from the previous transform to the new one,
 * unless the suspendMoveChildren counter is above zero.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Layout;
using PowerGui.Utils;

namespace PowerGui.Controls
{
  public class ScrollView : Control
  {
    /// <summary>
    /// Zoom fraction added for one wheel notch toward larger zoom; PropertionalZoom(0.1) turns zoom
    /// 2.0 into 2.2, before the Zoom setter clamps it.
    /// </summary>
    const float ZoomIncrement = 0.1f;
    /// <summary>
    /// Fraction of the control's pixel size moved per wheel notch or arrow key; for a
    /// 400-pixel-high control one step changes the vertical bar by Math.Round(0.125 * 400) = 50.
    /// </summary>
    const float ScrollFactor = 0.125f;

    VScrollBar vScrollbar;
    HScrollBar hScrollbar;
    /// <summary>
    /// Sized to the vertical bar width and hosts CornerControl; the layout engine parents it into
    /// bottom only when both bars show, where its right docking puts it under the vertical bar.
    /// </summary>
    Panel corner;
    Panel bottom; //contains the horizontal scrollbar
    BorderStyle borderStyle = BorderStyle.Fixed3D;
    Color clientBackColor = Color.Empty;
      
    /// <summary>
    /// Unzoomed content size, kept at least 1x1 by AutoScrollMinSize; the layout engine scales it
    /// by Zoom and converts it from PageUnit to pixels before using it as the scroll bar Maximum.
    /// </summary>
    Size scrollsize;         //area of pizel that can be scrolled
    EventHandler scrolledEvent;
    EventHandler zoomChangedEvent;
    ScrollBarPolicy scrollXview = ScrollBarPolicy.WhenRequired;
    ScrollBarPolicy scrollYview = ScrollBarPolicy.WhenRequired;
    
    /// <summary>
    /// A counter rather than a flag: Zoom, OnResize and OnScrolled each raise and lower it in
    /// try/finally, so nested suspensions unwind correctly, and children move only while it is
    /// zero.
    /// </summary>
    int suspendMoveChildren; //suspend the relocation of the controls when its layout change.
    float zoom = 1f;
    /// <summary>
    /// The zoom bounds start at 1, so zoom stays fixed at 1 until MinZoom is lowered or MaxZoom
    /// raised.
    /// </summary>
    float minZoom = 1f;
    float maxZoom = 1f;
    
    /// <summary>
    /// The ClientTransform in force when children were last placed; OnScrolled inverts it to
    /// recover each child's client-space bounds before applying the current transform.
    /// </summary>
    Matrix lastScrollTransform = new Matrix();
    /// <summary>
    /// Read by ClientOrigin to place the content inside the view when the content is smaller than
    /// the view on that axis.
    /// </summary>
    Alignment horizontal_align = Alignment.Center;
    Alignment vertical_align = Alignment.Center;
    
    LayoutEngine layoutEngine;
    
    DragingForm _dragingForm;
    
    GraphicsUnit graphicsUnit = GraphicsUnit.Display;
    bool isMouseScroll = true;
    bool isWheelZoom = true;
    bool isWheelScroll = true;
    bool isKeyNavigate = true;
    
    /// <summary>
    /// Control-pixel positions recorded by OnMouseDown; lastMouse is updated on every move so
    /// OnMouseMove can compute the drag delta.
    /// </summary>
    Point mouseDown;
    
    Point lastMouse;
    PointF mouseClientDown;
    bool _allowRightMouseScroll;
    
    #region ScrollViewLayoutEngine (private)
    
    /// <summary>
    /// Chooses which scroll bars show, sets their Maximum and LargeChange in pixels, positions them
    /// inside the border, and then restores the previous view centre.
    /// </summary>
    class ScrollViewLayoutEngine : LayoutEngine
    {
      public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
      {
        ScrollView sv = (ScrollView)container;
        
        // Captured before any bar changes, so the Center call at the end keeps the same client
        // point in the middle even after LargeChange and visibility change.
        PointF center = sv.GetCenter();
        
        // Content size in pixels: AutoScrollMinSize 500x300 at Zoom 2 gives 1000x600 in PageUnit
        // units, which is then converted to pixels and rounded.
        Size scrollsize = Size.Round(
          DpiConverter.ToPixel(sv.PageUnit, DpiConverter.ScreenDPI, 
          ScrollView.MultiplySize(sv.AutoScrollMinSize, sv.Zoom)));
        
        bool isVScrollbarVisible, isHScrollbarVisible;

        Padding bp = sv.GetBorderPadding();

        Size vSize = sv.Size;
        // Inner size without the border; with Fixed3D (padding 1 per side) a 300x200 control gives
        // 298x198.
        Size effectiveSize = new Size(vSize.Width - bp.Left - bp.Right, vSize.Height - bp.Top - bp.Bottom);
        
        #region Prechecks
        
        // Too small to fit a bar on either axis: each bar shows unless its policy is AlwaysHidden,
        // WhenRequired is not evaluated, and LargeChange uses the full control size.
        if (effectiveSize.Width < sv.vScrollbar.Width
          || effectiveSize.Height < sv.hScrollbar.Height)
        {
          sv.vScrollbar.Maximum = scrollsize.Height;
          sv.vScrollbar.LargeChange = vSize.Height;
          switch (sv.VerticalScrollBarPolicy)
          {
            case ScrollBarPolicy.AlwaysHidden:
              isVScrollbarVisible = false;
              break;
            case ScrollBarPolicy.AlwaysVisible:
            case ScrollBarPolicy.WhenRequired:
            default:
              isVScrollbarVisible = true; //always
              break;
          }

          sv.hScrollbar.Maximum = scrollsize.Width;
          sv.hScrollbar.LargeChange = vSize.Width;
          switch (sv.HorizontalScrollBarPolicy)
          {
            case ScrollBarPolicy.AlwaysHidden:
              isHScrollbarVisible = false;
              break;
            case ScrollBarPolicy.AlwaysVisible:
            case ScrollBarPolicy.WhenRequired:
            default:
              isHScrollbarVisible = true; //always
              break;
          }
          
        }
        else
        {
          #region Precheck done: Complex case
          
          // Collects the space taken by bars that become visible: Width for the vertical bar,
          // Height for the horizontal one.
          Size effectiveScrollbarSize = new Size();
          
          sv.vScrollbar.Maximum = scrollsize.Height;
          sv.vScrollbar.LargeChange = effectiveSize.Height;
          switch (sv.VerticalScrollBarPolicy)
          {
            case ScrollBarPolicy.AlwaysHidden:
              isVScrollbarVisible = false;
              break;
            case ScrollBarPolicy.AlwaysVisible:
              isVScrollbarVisible = true;
              break;
            case ScrollBarPolicy.WhenRequired:
            default:
              // WhenRequired shows the bar when the viewport is shorter than the content, e.g.
              // LargeChange 198 < Maximum 600.
              isVScrollbarVisible = sv.vScrollbar.LargeChange < sv.vScrollbar.Maximum;
              break;
          }
          if (isVScrollbarVisible)
          {
            effectiveScrollbarSize.Width = sv.vScrollbar.Width;
          }
          
          sv.hScrollbar.Maximum = scrollsize.Width;
          // The horizontal viewport loses the vertical bar's width if that bar already shows, so a
          // vertical bar can make a horizontal one necessary.
          sv.hScrollbar.LargeChange = effectiveSize.Width - effectiveScrollbarSize.Width;
          switch (sv.HorizontalScrollBarPolicy)
          {
            case ScrollBarPolicy.AlwaysHidden:
              isHScrollbarVisible = false;
              break;
            case ScrollBarPolicy.AlwaysVisible:
              isHScrollbarVisible = true;
              break;
            case ScrollBarPolicy.WhenRequired:
            default:
              isHScrollbarVisible = sv.hScrollbar.LargeChange < sv.hScrollbar.Maximum;
              break;
          }
          // A horizontal bar shortens the vertical viewport, so a hidden WhenRequired vertical bar
          // is checked again. Example with 17-pixel bars, inner 298x198, content 310x190: vertical
          // 198 < 190 fails; horizontal 298 < 310 shows; vertical LargeChange becomes 181 < 190,
          // so it shows and horizontal LargeChange becomes 281.
          if (isHScrollbarVisible)
          {
            effectiveScrollbarSize.Height = sv.hScrollbar.Height;
            sv.vScrollbar.LargeChange = effectiveSize.Height - effectiveScrollbarSize.Height;
            if (!isVScrollbarVisible)
            {
              if (sv.VerticalScrollBarPolicy == ScrollBarPolicy.WhenRequired
                && sv.vScrollbar.LargeChange < sv.vScrollbar.Maximum)
              {
                isVScrollbarVisible = true;
                sv.hScrollbar.LargeChange = effectiveSize.Width - sv.vScrollbar.Width;
              }
            }
          }
          #endregion
        }
        #endregion PreCheck
        
        // Bars are shown or hidden by setting Parent, which is what IsVerticalScrollBarVisible and
        // IsHorizontalScrollBarVisible test. BringToFront keeps them above content children.
        if (isVScrollbarVisible)
        {
          sv.vScrollbar.Parent = sv;
          sv.vScrollbar.BringToFront();

          // The vertical bar stops above the bottom panel when both show, so the corner panel
          // fills the square below it.
          int h = effectiveSize.Height;
          if (isHScrollbarVisible) {
              h -= sv.bottom.Height;
          }
          // Right inner edge minus the bar width, shifted one pixel right into the border padding.
          int vscx = vSize.Width - bp.Right - sv.vScrollbar.Width + 1;
          sv.vScrollbar.Height = h;
          sv.vScrollbar.Location = new Point(vscx, bp.Top);
        }
        else
        {
          sv.vScrollbar.Parent = null;
        }
        
        if (isHScrollbarVisible)
        {
          sv.bottom.Parent = sv;
          sv.bottom.BringToFront();
          
          // The bottom panel spans the full inner width; its corner panel covers the part under
          // the vertical bar.
          int w = effectiveSize.Width;
          int hy = vSize.Height - bp.Bottom - sv.bottom.Height + 1;
          sv.bottom.Width = w;
          sv.bottom.Location = new Point(bp.Left, hy);
        }
        else
        {
          sv.bottom.Parent = null;
        }
        
        if (isHScrollbarVisible && isVScrollbarVisible)
        {
          sv.corner.Parent = sv.bottom;
        }
        else
        {
          sv.corner.Parent = null;
        }
        
        // Center goes through AutoScrollPosition and SetValue, so the restored position is also
        // clamped to the new Maximum and LargeChange.
        sv.Center(center);
        
        // False tells the framework that the parent does not need to run its own layout again.
        return false;
      }
    }
    #endregion
    
    /// <summary>
    /// The horizontal bar lives inside the bottom panel and fills it; neither the vertical bar nor
    /// bottom is parented here, so both stay hidden until the first layout. Both bars' ValueChanged
    /// go to HScrolled, so any bar move repaints and repositions children.
    /// </summary>
    public ScrollView()
    {
      SetStyle(ControlStyles.ContainerControl, true);
      SetStyle(ControlStyles.StandardClick, true);
      SetStyle(ControlStyles.StandardDoubleClick, true);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.UseTextForAccessibility, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.Selectable, true);
      SetStyle(ControlStyles.UserMouse, true);
      
      BackColor = SystemColors.Control;
      
      hScrollbar = new HScrollBar();
      vScrollbar = new VScrollBar();
      
      bottom = new Panel();
      bottom.Height = hScrollbar.Height;
      
      corner = new Panel();
      corner.Width = vScrollbar.Width;
      corner.Height = hScrollbar.Height;
      
      bottom.Controls.Add(hScrollbar);
      
      hScrollbar.Dock = DockStyle.Fill;
      corner.Dock = DockStyle.Right;
      
      corner.BackColor = SystemColors.Control;
      
      hScrollbar.Minimum = vScrollbar.Minimum = 0;
      // Initial range 0..1 until AutoScrollMinSize or the layout engine sets the real Maximum.
      hScrollbar.Maximum = vScrollbar.Maximum = 1;
      
      vScrollbar.ValueChanged += HScrolled;
      hScrollbar.ValueChanged += HScrolled;
    }
    /// <summary>
    /// Changing the border changes GetBorderPadding, so the layout is run again.
    /// </summary>
    [DefaultValue(BorderStyle.Fixed3D),
    Browsable(true)]
    public BorderStyle BorderStyle {
      get { return borderStyle; }
      set {
        if (borderStyle == value)
          return;
        borderStyle = value;
        PerformLayout();
      }
    }
    [Browsable(true)]
    public virtual Color ClientBackColor {
      get { return clientBackColor; }
      set {
        if (clientBackColor == value)
          return;
        clientBackColor = value;
      }
    }
    protected override void OnPaintBackground(PaintEventArgs e) {
      base.OnPaintBackground(e);

      // Nothing extra to paint when the colour is transparent or equals BackColor, since the base
      // background already covers the control.
      if (clientBackColor.A == 0 || clientBackColor.Equals(BackColor))
        return;
      // Content rectangle at the client origin, converted through ToControl so the fill moves and
      // scales with scrolling and zoom.
      Rectangle r = new Rectangle (default(Point), AutoScrollMinSize);
      r = ToControl(r);
      using (SolidBrush b = new SolidBrush(clientBackColor)) {
        e.Graphics.FillRectangle(b, r);
      }
    }

   /// <summary>
   /// Paint handlers run inside base.OnPaint before the clip and transform are set. Overrides that
   /// draw after calling base get a Graphics clipped to the inner area and set up to draw in client
   /// units.
   /// </summary>
   protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);

      switch (BorderStyle) {
      case BorderStyle.FixedSingle:
           e.Graphics.DrawRectangle (Pens.DarkGray, 0,0, Width-1, Height-1);
        break;
      case BorderStyle.Fixed3D:
        ControlPaint.DrawBorder3D (e.Graphics, new Rectangle (0,0, Width, Height), Border3DStyle.SunkenOuter);   
        break;
      }

      Padding bp = GetBorderPadding();
      e.Graphics.IntersectClip(new Rectangle(bp.Right, bp.Top, Width - bp.Right - bp.Left, Height - bp.Top - bp.Bottom));
      e.Graphics.PageUnit = PageUnit;
      // Scales by Zoom and offsets by -ClientOrigin, so with PageUnit set, drawing coordinates are
      // client units.
      e.Graphics.Transform = ClientTransform();

    }
    /// <summary>
    /// One pixel on every side for any style except None.
    /// </summary>
    public virtual Padding GetBorderPadding()
    {
      BorderStyle bs = BorderStyle;

      if (bs == BorderStyle.None)
        return new Padding();
      return new Padding(1);
    }
    
    [Browsable(false)]
    public override Rectangle DisplayRectangle {
      get {
        Rectangle r = base.DisplayRectangle;
        
        Padding b = GetBorderPadding();
        int scry = (IsVerticalScrollBarVisible? vScrollbar.Width : 0);
        int scrx = (IsHorizontalScrollBarVisible? hScrollbar.Height : 0);

        r.X += b.Left;
        r.Y += b.Top;
        r.Width -= b.Horizontal + scry;
        r.Height -= b.Vertical + scrx;
        return r;
      }
    }
    
    /// <summary>
    /// Moves the view the least distance that puts p on the nearest edge: with the area at X 100
    /// and width 200, p.X 350 gives X 150.
    /// </summary>
    public void ScrollToVisible(PointF p) {
      RectangleF r = AutoScrollArea;
      if (r.Contains(p))
        return;
      if (p.X < r.X) {
        r.X = p.X;
      }
      else if (p.X > r.Right) {
        r.X = p.X - r.Width;
      }
      if (p.Y < r.Y) {
        r.Y = p.Y;
      }
      else if (p.Y > r.Bottom) {
        r.Y = p.Y - r.Height;
      }
      AutoScrollPosition = r.Location;
    }
    /// <summary>
    /// On each axis the view moves only when r sticks out on one side. If r is larger than the
    /// view, the edge nearest the current view is aligned; otherwise the whole of r is brought in.
    /// With the view at X 100 and width 200, r at X 50 and width 80 gives X 50. An r inside, or
    /// over both sides, leaves that axis alone.
    /// </summary>
    public void ScrollToVisible(RectangleF r) {
      RectangleF tr = AutoScrollArea;

      if (r.Right < tr.Right
        && r.X < tr.X) {
        if (r.Width > tr.Width) {
          tr.X = r.Right - tr.Width;
        }
        else {
          tr.X = r.X;
        }
      }
      else if (r.X > tr.X
        && r.Right > tr.Right) {
        if (r.Width > tr.Width) {
          tr.X = r.X;
        }
        else {
          tr.X = r.Right - tr.Width;
        }
      }
      
      if (r.Bottom < tr.Bottom
        && r.Y < tr.Y) {
        if (r.Height > tr.Height) {
          tr.Y = r.Bottom - tr.Height;
        }
        else {
          tr.Y = r.Y;
        }
      }
      else if (r.Y > tr.Y
        && r.Bottom > tr.Bottom) {
        if (r.Height > tr.Height) {
          tr.Y = r.Y;
        }
        else {
          tr.Y = r.Bottom - tr.Height;
        }
      }
      AutoScrollPosition = tr.Location;
    }
    [Browsable(true)]
    [DefaultValue(ScrollBarPolicy.WhenRequired)]
    public virtual ScrollBarPolicy HorizontalScrollBarPolicy
    {
      get { return scrollXview; }
      set {
        if (scrollXview == value)
          return;
        scrollXview = value;
        PerformLayout();
      }
    }
    /// <summary>
    /// Visible means the layout engine has parented the bottom panel to this control.
    /// </summary>
    public bool IsHorizontalScrollBarVisible {
      get {
        return Controls.Contains(bottom);
      }
    }
    [Browsable(true)]
    [DefaultValue(ScrollBarPolicy.WhenRequired)]
    public virtual ScrollBarPolicy VerticalScrollBarPolicy
    {
      get { return scrollYview; }
      set {
        if (scrollYview == value)
          return;
        scrollYview = value;
        PerformLayout();
      }
    }
    public bool IsVerticalScrollBarVisible
    {
      get {
        return Controls.Contains(vScrollbar);
      }
    }
    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool AutoScroll {
      set {
        if (value) {
          VerticalScrollBarPolicy = ScrollBarPolicy.WhenRequired;
          HorizontalScrollBarPolicy = ScrollBarPolicy.WhenRequired;
        }
        else {
          VerticalScrollBarPolicy = ScrollBarPolicy.AlwaysHidden;
          HorizontalScrollBarPolicy = ScrollBarPolicy.AlwaysHidden;
        }
      }
    }
    /// <summary>
    /// Centres on the middle of the content, e.g. 500x300 gives (250,150).
    /// </summary>
    public void Center() {
      Size s = AutoScrollMinSize;
      Center(new PointF(s.Width/2f, s.Height/2f));
    }
    /// <summary>
    /// Scroll position plus half the visible size, both in client units.
    /// </summary>
    public PointF GetCenter() {
      SizeF s = AutoScrollSize;
      s.Width /= 2f;
      s.Height /= 2f;
      return AutoScrollPosition + s;
    }
    /// <summary>
    /// Subtracts half the visible size: with a visible 200x100 and p (250,150), the position
    /// becomes (150,100), which AutoScrollPosition then clamps.
    /// </summary>
    public void Center(PointF p) {
      SizeF s = AutoScrollSize;
      
      p.X -= s.Width / 2f;
      p.Y -= s.Height / 2f;
      AutoScrollPosition = p;
    }
    public virtual Size AutoScrollMinSize {
      get { return scrollsize; }
      set {
        // Values below 1 are raised to 1, so the scroll range is never empty.
        if (value.Width < 1)
          value.Width = 1;
        if (value.Height < 1)
          value.Height = 1;
        if (scrollsize == value)
          return;
        
        scrollsize = value;
        
        // The unzoomed size goes straight into Maximum, then PerformLayout replaces it with the
        // zoomed pixel size. Layout runs before OnScrolled so children move against the new
        // ranges.
        vScrollbar.Maximum = scrollsize.Height;
        hScrollbar.Maximum = scrollsize.Width;
        
        PerformLayout();
        OnScrolled();
        Invalidate();
      }
    }
    
    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SizeF AutoScrollSize
    {
      // Inner pixels minus visible bars, divided by zoom and converted to PageUnit: a 300-wide
      // control with border 1 and a 17-pixel vertical bar at zoom 2 gives (298 - 17) / 2 = 140.5
      // before conversion. Math.Max keeps the result at zero or above when the bars fill the
      // control.
      get {
        Padding b = GetBorderPadding();
        Size s = Size;
        s.Width -= b.Left + b.Right;
        s.Height -= b.Top + b.Bottom;
        if (IsVerticalScrollBarVisible)
          s.Width -= vScrollbar.Width;
        if (IsHorizontalScrollBarVisible)
          s.Height -= hScrollbar.Height;
        float zoom = Zoom;
        SizeF sf = new SizeF(Math.Max(0, s.Width / zoom) , Math.Max(0, s.Height / zoom));
        return DpiConverter.ToUnit(PageUnit, DpiConverter.ScreenDPI, sf);
      }
    }
    
    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual PointF AutoScrollPosition {
      // Scroll bar values are zoomed pixels; dividing by zoom and converting gives client units.
      get {
        float zoom = Zoom;
        return DpiConverter.ToUnit (
          PageUnit,
          DpiConverter.ScreenDPI,
          new PointF(hScrollbar.Value / zoom, vScrollbar.Value / zoom));
        
      }
      set {
        // On an axis whose bar is hidden by layout but not by policy, the content fits, so the
        // position is pinned to 0. Under AlwaysHidden, code can still scroll that axis.
        if (!IsVerticalScrollBarVisible
          && VerticalScrollBarPolicy != ScrollBarPolicy.AlwaysHidden) {
          value.Y = 0;
        }
        if (!IsHorizontalScrollBarVisible
          && HorizontalScrollBarPolicy != ScrollBarPolicy.AlwaysHidden) {
          value.X = 0;
        }
        
        // Converts client units to pixels, then applies zoom; SetValue clamps each axis.
        // OnScrolled is raised even when neither value changed.
        value = DpiConverter.ToPixel(PageUnit,DpiConverter.ScreenDPI, value); 

        // convert to pixel
        float zoom = Zoom;
        value = new PointF(value.X * zoom, value.Y * zoom);
        
        SetValue(hScrollbar, (int)Math.Round(value.X));
        SetValue(vScrollbar, (int)Math.Round(value.Y));
        OnScrolled();
      }
    }
    [Browsable(false)]
    public RectangleF AutoScrollArea {
      get {
        return new RectangleF(AutoScrollPosition, AutoScrollSize);
      }
    }
    
    /// <summary>
    /// Raw pixel scroll values, with no zoom or unit conversion; used by mouse dragging and
    /// PropertionalScroll.
    /// </summary>
    Point AbsolutePosition {
      get { return new Point(hScrollbar.Value, vScrollbar.Value); }
      set {
        SetValue(hScrollbar, value.X);
        SetValue(vScrollbar, value.Y);
      }
    }
    /// <summary>
    /// Clamps to Maximum - LargeChange first, then raises anything below Minimum to 0: Maximum 600
    /// and LargeChange 181 allow at most 419, and LargeChange above Maximum forces 0. Only a real
    /// change writes Value and repaints.
    /// </summary>
    void SetValue(ScrollBar s, int val) {
      if (val > s.Maximum - s.LargeChange) {
        val = s.Maximum - s.LargeChange;
      }
      if (val < s.Minimum) {
        val = 0;
      }
      if (val != s.Value) {
        InitScrollBar(s);
        s.Value = val;
        Invalidate();
      }
    }
    
    /// <summary>
    /// Forces a non-negative range before Value is assigned.
    /// </summary>
    static void InitScrollBar(ScrollBar s) {
      if (s.Maximum < 0) {
        s.Maximum = 0;
      }
      if (s.Minimum < 0) {
        s.Minimum = 0;
      }
    }
    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual Control CornerControl
    {
      // The corner holds at most one control; setting a new one clears the old, and null just
      // empties it.
      get {
        if (corner.Controls.Count > 0)
          return corner.Controls[0];
        return null;
      }
      set {
        corner.Controls.Clear();
        if (value != null) {
          value.Dock = DockStyle.Fill;
          corner.Controls.Add(value);
        }
      }
    }
    [Browsable(true)]
    [DefaultValue(1f)]
    public virtual float Zoom
    {
      get {
        return zoom;
      }
      // Clamps to [MinZoom, MaxZoom] (with 0.5 and 4, setting 10 gives 4). Child moves are
      // suspended during layout and re-centring, then OnScrolled moves children once, from the
      // last transform to the new one.
      set {
        if (value < MinZoom)
          value = MinZoom;
        if (value > MaxZoom)
          value = MaxZoom;
        if (zoom == value)
          return;
        try {
          suspendMoveChildren++;
          // Taken at the old zoom in client units, so Center(p) after the layout keeps the same
          // content point in the middle.
          PointF p = GetCenter();
          zoom = value;
          PerformLayout();
          Center(p);
          Invalidate();
        }
        finally {
          suspendMoveChildren--;
        }
        OnScrolled();
        OnZoomChanged(EventArgs.Empty);
      }
    }

    protected virtual void OnZoomChanged(EventArgs e)
    {
      if(zoomChangedEvent != null)
        zoomChangedEvent(this, e);
    }

    public event EventHandler ZoomChanged
    {
      add{
        zoomChangedEvent += value;
      }
      remove{
        zoomChangedEvent -= value;
      }
    }

    [Browsable(true)]
    [DefaultValue(1f)]
    public virtual float MinZoom
    {
      get {
        return minZoom;
      }
      set {
        // Accepts (0, 1]; raising it above the current zoom pushes Zoom up through its setter,
        // while lowering it leaves Zoom alone.
        if (value <= 0 || value > 1f)
          throw new ArgumentException("valid value in ]0 1]. value was: " + value);
        if (value == minZoom)
          return;
        minZoom = value;
        if (zoom < minZoom) {
          Zoom = minZoom;
        }
      }
    }
    [Browsable(true)]
    [DefaultValue(1f)]
    public virtual float MaxZoom
    {
      get {
        return maxZoom;
      }
      set {
        // Accepts 1 and above; lowering it below the current zoom pulls Zoom down through its
        // setter.
        if (value < 1f)
          throw new ArgumentException("valid value in [1 inf[. value was: " + value);
        if (value == maxZoom)
          return;
        maxZoom = value;
        if (zoom > maxZoom) {
          Zoom = maxZoom;
        }
      }
    }

    static SizeF MultiplySize(Size s, float f) {
      return new SizeF(s.Width * f, s.Height * f);
    }
    
    /// <summary>
    /// Handles ValueChanged for both bars: repaint, then move children and raise Scrolled.
    /// </summary>
    void HScrolled(object sender, EventArgs e) {
      Invalidate();
      OnScrolled();
    }
    public event EventHandler Scrolled
    {
      add{
        scrolledEvent += value;
      }
      remove{
        scrolledEvent -= value;
      }
    }

    /// <summary>
    /// Guarded by the counter, so nested calls skip moving children but still raise Scrolled. Each
    /// content child's bounds go through the inverse of the last transform into client space, then
    /// through ToControl at the current transform. With zoom 1 and no unit scaling, scrolling right
    /// by 30 pixels moves a child at x 50 to x 20. lastScrollTransform is refreshed only here, so
    /// changes made while suspended are applied together later.
    /// </summary>
    protected virtual void OnScrolled() {
      if (suspendMoveChildren == 0) {
        try {
          suspendMoveChildren++;
          SuspendLayout();
          
          Point[] p = new Point[1];
          Point[] vect = new Point[1];
          // Cloned so inverting does not alter the stored transform.
          Matrix im = lastScrollTransform.Clone();
          im.Invert();
          
          foreach (Control c in Controls) {
            if (c == corner
              || c == bottom
              || c == hScrollbar
              || c == vScrollbar) {
              continue;
            }
            
            Rectangle r = c.Bounds;
            p[0] = r.Location;
            im.TransformPoints(p);
            
            vect[0].X = r.Width;
            vect[0].Y = r.Height;
            im.TransformVectors(vect);
            
            r = new Rectangle (p[0].X, p[0].Y, vect[0].X, vect[0].Y);
            c.Bounds = ToControl(r);
          }
          lastScrollTransform = ClientTransform();
        }
        finally {
          suspendMoveChildren--;
          ResumeLayout();
        }
      }
      if (scrolledEvent != null)
        scrolledEvent(this, EventArgs.Empty);
    }
    /// <summary>
    /// Must be paired with ResumeMoveChildren; while the counter is above zero, scrolling moves no
    /// children.
    /// </summary>
    public void SuspendMoveChildren() {
      suspendMoveChildren++;
    }
    public void ResumeMoveChildren() {
      suspendMoveChildren--;
    }
    public bool IsMoveChildrenSuspended
    {
      get { return suspendMoveChildren > 0; }
    }
    /// <summary>
    /// Scrolling caused inside base.OnResize moves no children. The PerformLayout after the counter
    /// drops re-centres with child moves enabled.
    /// </summary>
    protected override void OnResize(EventArgs e) {
      try {
        suspendMoveChildren++;
        base.OnResize(e);
      }
      finally {
        suspendMoveChildren--;
      }
      PerformLayout();
    }

    public override LayoutEngine LayoutEngine
    {
      // Created on first use and kept for this instance.
      get {
        if (layoutEngine == null)
          layoutEngine = new ScrollViewLayoutEngine();
        return layoutEngine;
      }
    }
    /// <summary>
    /// Twice the bar thickness on each axis whose bar can appear, zero on axes whose policy is
    /// AlwaysHidden.
    /// </summary>
    public override Size MinimumSize {
      get {
        Size s = new Size();
        
        ScrollBarPolicy hSPolicy = HorizontalScrollBarPolicy;
        if (hSPolicy != ScrollBarPolicy.AlwaysHidden) {
          s.Height = hScrollbar.Height * 2;
        }
        
        ScrollBarPolicy vSPolicy = VerticalScrollBarPolicy;
        if (vSPolicy != ScrollBarPolicy.AlwaysHidden) {
          s.Width = vScrollbar.Width * 2;
        }
        return s;
      }
    }
    
    /// <summary>
    /// Only repaints; ClientOrigin reads the value on its next use.
    /// </summary>
    public Alignment HorizontalAlignment {
      get { return horizontal_align; }
      set {
        if(horizontal_align.Equals(value)) return;
        horizontal_align = value;
        Invalidate();
      }
    }
    public Alignment VerticalAlignment {
      get { return vertical_align; }
      set {
        if(vertical_align.Equals(value)) return;
        vertical_align = value;
        Invalidate();
      }
    }
    /// <summary>
    /// Control pixels to client units: adds the pixel origin, then divides by zoom. With zoom 2 and
    /// origin x 100, rect.X 60 becomes (60 + 100) / 2 = 80 before unit conversion.
    /// </summary>
    public virtual RectangleF ToClient(Rectangle rect) {
      PointF origin = DpiConverter.ToPixel(PageUnit, DpiConverter.ScreenDPI, ClientOrigin);
     
      float zoom = Zoom;
      PointF p = new PointF();
      p.X = rect.X / zoom + origin.X / zoom;
      p.Y = rect.Y / zoom + origin.Y / zoom;
      SizeF s = new SizeF();
      s.Width = rect.Width / zoom;
      s.Height = rect.Height / zoom;

      return DpiConverter.ToUnit(PageUnit, DpiConverter.ScreenDPI, new RectangleF(p, s));
    }
    public virtual PointF ToClient(Point point) {
      PointF origin = DpiConverter.ToPixel (PageUnit, DpiConverter.ScreenDPI, ClientOrigin);
      float zoom = Zoom;
      
      PointF p = new PointF();
      p.X = point.X / zoom + origin.X / zoom;
      p.Y = point.Y / zoom + origin.Y / zoom;

      return DpiConverter.ToUnit(PageUnit, DpiConverter.ScreenDPI, p);
    }
    public virtual SizeF ToClient(Size size) {
      float zoom = Zoom;
      
      SizeF sf = new SizeF();
      sf.Width = size.Width / zoom;
      sf.Height = size.Height / zoom;

      return DpiConverter.ToUnit(PageUnit, DpiConverter.ScreenDPI, sf);
    }

    /// <summary>
    /// Inverse of ToClient: client units to pixels, times zoom, minus the pixel origin, so 80 at
    /// zoom 2 with origin 100 gives 60.
    /// </summary>
    public virtual RectangleF ToControlF(RectangleF rect) {
      rect = DpiConverter.ToPixel(PageUnit, DpiConverter.ScreenDPI, rect);
      PointF origin = DpiConverter.ToPixel(PageUnit, DpiConverter.ScreenDPI, ClientOrigin);
     
      
      float zoom = Zoom;
      PointF p = new PointF();
      p.X = rect.X * zoom - origin.X;
      p.Y = rect.Y * zoom - origin.Y;
      SizeF s = new SizeF();
      s.Width = rect.Width * zoom;
      s.Height = rect.Height * zoom;

      return new RectangleF(p, s);
    }
    /// <summary>
    /// Rounds to whole pixels, so a client-to-control round trip can shift by up to half a pixel.
    /// </summary>
    public Rectangle ToControl(RectangleF rect)
    {
      return Rectangle.Round(ToControlF(rect));
    }
    public virtual PointF ToControlF(PointF point) {
      point = DpiConverter.ToPixel(PageUnit, DpiConverter.ScreenDPI, point);
      PointF origin = DpiConverter.ToPixel (PageUnit, DpiConverter.ScreenDPI, ClientOrigin);
      float zoom = Zoom;
      PointF p = new PointF();
      p.X = point.X * zoom - origin.X;
      p.Y = point.Y * zoom - origin.Y;

      return p;
    }
    public Point ToControl(PointF point)
    {
      return Point.Round(ToControlF(point));
    }
    public virtual SizeF ToControlF(SizeF size)
    {
      size = DpiConverter.ToPixel(PageUnit, DpiConverter.ScreenDPI, size); 
      float zoom = Zoom;
      SizeF s = new SizeF();
      s.Width = size.Width * zoom;
      s.Height = size.Height * zoom;

      return s;
    }
    public Size ToControl(SizeF size)
    {
      return Size.Round(ToControlF(size));
    }

    /// <summary>
    /// Scroll bar values, shifted by the alignment offset on any axis where the zoomed content is
    /// smaller than the inner view, then by the border. For Width 300, content 100 pixels and a
    /// Location of 0.5: 0 - 0.5 * (300 - 100) - 1 = -101, so content starts at x 101. The offset
    /// uses the full Width, not the border-reduced width.
    /// </summary>
    PointF ClientOrigin {
      get {
        Padding b = GetBorderPadding();
        
        SizeF visibleSize = new SizeF((float)(Width - b.Right - b.Left), (float)(Height - b.Top - b.Bottom));
        PointF origin = new PointF((float)hScrollbar.Value, (float)vScrollbar.Value);
                
        SizeF scrollSize = DpiConverter.ToPixel(PageUnit, DpiConverter.ScreenDPI, MultiplySize(AutoScrollMinSize, Zoom));

        // Calc any extra space caused by the below the min scroll size. This can occurr when
        // the align is used
        if (scrollSize.Width < visibleSize.Width)
          origin.X -= HorizontalAlignment.Location * (Width - scrollSize.Width);
        if (scrollSize.Height < visibleSize.Height)
          origin.Y -= VerticalAlignment.Location * (Height - scrollSize.Height);
        origin.X -= b.Left;
        origin.Y -= b.Top;
        
        return DpiConverter.ToUnit(PageUnit, DpiConverter.ScreenDPI, origin);
      }
    }
    /// <summary>
    /// Returns a new Matrix on each call, mapping x to x * zoom - origin.X; OnPaint and OnScrolled
    /// use it.
    /// </summary>
    public virtual Matrix ClientTransform() {
      PointF origin = ClientOrigin;
      float zoom = Zoom;
      Matrix m = new Matrix (zoom, 0, 0, zoom, -origin.X, -origin.Y);
      
      return m;
    }
    public virtual GraphicsUnit PageUnit
    {
      get { return graphicsUnit; }
      // A unit change alters every pixel conversion, so the layout is run again.
      set {
        if (graphicsUnit == value)
          return;
        graphicsUnit = value;
        PerformLayout();
      }
    }
    /// <summary>
    /// This form is shown when performing a drag and drop
    /// </summary>
    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual DragingForm DragingForm {
      // Created on first use. The setter refuses a replacement while the current form is visible,
      // because a drag is running.
      get {
        if (_dragingForm == null)
          _dragingForm = new DragingForm();
        return _dragingForm;
      }
      set {
        if (_dragingForm == value)
          return;
        if (_dragingForm != null && _dragingForm.Visible)
          throw new InvalidOperationException("Currently draging.");
        _dragingForm = value;
      }
    }
   
    public bool IsDraging {
      get { return _dragingForm != null && _dragingForm.Visible; }
    }
    
    protected override void OnDragOver(DragEventArgs e) {
      base.OnDragOver(e);
      
      // Only when the drag effect includes Scroll: a pointer within 5 pixels of the inner edge, or
      // outside it, scrolls 5% of the control size toward that edge per event, e.g. 20 pixels on a
      // 400-wide control.
      if ((e.Effect & DragDropEffects.Scroll) != 0) {
        Point m = new Point(e.X, e.Y);
        m = PointToClient(m);
        Rectangle r = DisplayRectangle;
        r.Inflate(-5, -5);
        if (r.Contains(m)) {
          return;
        }
        
        if (m.X < r.X) {
          PropertionalScroll(-.05f, 0);
        }
        else if (m.X > r.Right) {
          PropertionalScroll(.05f, 0);
        }
        
        if (m.Y < r.Y) {
          PropertionalScroll(0, -.05f);
        }
        else if (m.Y > r.Bottom) {
          PropertionalScroll(0, .05f);
        }
      }
    }
    
    /// <summary>
    /// Converts the client rect to control pixels and clips it to the control; an empty result or a
    /// null value starts no drag. Otherwise the form tracks that area and the drag begins.
    /// </summary>
    public virtual DragDropEffects StartDraging(DragDropEffects effect, object value, RectangleF rect) {
      if (IsDraging)
        return DragDropEffects.None;
      
      Rectangle r = ToControl(rect);
      r.Intersect(new Rectangle(0, 0, Width, Height));
      if (r.Width <= 0 || r.Height <= 0 || value == null)
        return DragDropEffects.None;
      
      DragingForm.Track (this, r);
       
      return StartDraging(effect, value);
    }
    
    /// <summary>
    /// DoDragDrop blocks until drop or cancel; the form is visible for that time and is hidden in
    /// finally, even if the drag throws.
    /// </summary>
    public virtual DragDropEffects StartDraging(DragDropEffects effect, object value) {
      if (IsDraging)
        return DragDropEffects.None;
      
      DragingForm.Visible = true;
      try {
        return DoDragDrop(value, effect);
      }
      finally {
        DragingForm.Visible = false;
      }
      
    }
    
    /// <summary>
    /// While the drag form shows, each continue query moves it to the mouse, except when the action
    /// is Drop or Cancel.
    /// </summary>
    protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent) {
      base.OnQueryContinueDrag(qcdevent);
      
      if (_dragingForm != null
        && _dragingForm.Visible) {
        switch (qcdevent.Action) {
          case DragAction.Drop:
          case DragAction.Cancel:
            break;
          default:
            DragingForm.MoveToMouse();
            break;
        }
      }
    }

    protected Point LastMousePoint {
      get { return lastMouse; }
    }
    protected Point MouseDownPoint {
      get { return mouseDown; }
    }
    protected PointF MouseDownClientPoint
    {
      get { return mouseClientDown; }
    }
    /// <summary>
    /// Takes focus so key navigation works, and records the press in both control pixels and client
    /// units at the current zoom and scroll.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      Focus();
      mouseDown = e.Location;
      mouseClientDown = ToClient (mouseDown);
      lastMouse = e.Location;
    }

    /// <summary>
    /// Difference p1 - p0 as a Size.
    /// </summary>
    static Size DP(Point p1, Point p0) {
      return new Size(p1.X - p0.X, p1.Y - p0.Y);
    }
    [Browsable(true)]
    [DefaultValue(true)]
    public virtual bool IsMouseScroll {
      get { return isMouseScroll; }
      set { isMouseScroll = value; }
    }
    [Browsable(true)]
    [DefaultValue(false)]
    public virtual bool AllowRightMouseScroll {
      get { return _allowRightMouseScroll; }
      set { _allowRightMouseScroll = value; }
    }
    protected override void OnMouseMove(MouseEventArgs e) {
      base.OnMouseMove(e);
      
      // Delta and lastMouse are updated before the guard, so the next drag step measures from the
      // latest pointer position.
      Size md = DP(e.Location, lastMouse);
      lastMouse = e.Location;
      if (!Capture || !IsMouseScroll) {
        return;
      }
      if (e.Button == MouseButtons.Left
        || (AllowRightMouseScroll && e.Button == MouseButtons.Right)) {
        // Subtracting the delta makes content follow the pointer: moving right 10 pixels lowers
        // the horizontal value by 10, then SetValue clamps it.
        Point p = AbsolutePosition;
        p -= md;
        AbsolutePosition = p;
      }
    }
    
    /// <summary>
    /// Multiplies the current zoom by (1 + increment): 0.2 at zoom 1.5 gives 1.8, and -0.2 gives
    /// 1.2. Increments of -1 or lower are rejected because they would give zoom of zero or below;
    /// the Zoom setter clamps the rest.
    /// </summary>
    public void PropertionalZoom(float increment) {
      if (increment <= -1) throw new ArgumentOutOfRangeException ("increment");
      
      float zoom = (1 + increment) * Zoom;
      
      Zoom = zoom;
    }
    /// <summary>
    /// Adds fractions of the whole control's pixel size, border and bars included, to the raw
    /// scroll values; SetValue clamps the result.
    /// </summary>
    public void PropertionalScroll(float factorX, float factorY) {
      
      Point p = AbsolutePosition;
      
      Size s = Size;
      
      p.X += (int) Math.Round(factorX * s.Width);
      p.Y += (int) Math.Round(factorY * s.Height);
      
      AbsolutePosition = p;
    }

    [DefaultValue(true)]
    [Browsable(true)]
    public virtual bool IsWheelZoom {
      get { return isWheelZoom; }
      set { isWheelZoom = value; }
    }
    [Browsable(true)]
    [DefaultValue(true)]
    public bool IsWheelScroll {
      get { return isWheelScroll; }
      set { isWheelScroll = value; }
    }
    protected override void OnMouseWheel(MouseEventArgs e) {
      base.OnMouseWheel(e);
      
      // Ctrl, or wheel scrolling turned off, makes the wheel zoom when IsWheelZoom allows: a
      // positive Delta gives -0.1, a negative one +0.1. Each event is one step whatever the Delta
      // size.
      if ((ModifierKeys & Keys.Control) == Keys.Control
        || !IsWheelScroll) {
        if(IsWheelZoom){
          PropertionalZoom(e.Delta > 0 ? -0.1f : ZoomIncrement);
        }
      }
      else if (IsWheelScroll) {
        
        // Scrolls vertically when that bar shows, horizontally with Shift when the horizontal bar
        // shows, and horizontally when only that bar shows; with no bars nothing moves.
        bool scrollY = IsVerticalScrollBarVisible;
        
        if ((ModifierKeys & Keys.Shift) == Keys.Shift
          && IsHorizontalScrollBarVisible) {
          // scroll h as additional option
          scrollY = false;
        }
        
        if (scrollY) {
          PropertionalScroll(0, e.Delta > 0 ? -ScrollFactor : ScrollFactor);
        }
        else if (IsHorizontalScrollBarVisible) {
            PropertionalScroll(e.Delta > 0 ? -ScrollFactor : ScrollFactor, 0);
        }
      }
    }
    [DefaultValue(true)]
    [Browsable(true)]
    public bool IsKeyNavigate {
      get { return isKeyNavigate; }
      set { isKeyNavigate = value; }
    }
    protected override void OnKeyDown(KeyEventArgs e) {
      // Space resets zoom to 1 and centres the content; arrows move one ScrollFactor step; page
      // keys move half the control height; Ctrl+Add/Subtract zoom by 20%. base.OnKeyDown runs
      // afterwards, so KeyDown subscribers see Handled already set for these keys.
      if(!e.Handled && IsKeyNavigate) {
        switch (e.KeyData) {
          case Keys.Home:
            break;
          case Keys.End:
            break;
          case Keys.Control | Keys.Separator:
            break;
          case Keys.Space: // css 100%
            Zoom = 1;
            Center();
            e.Handled = true;
            break;
          case Keys.Up: // up
            PropertionalScroll(0, -ScrollFactor);
            e.Handled = true;
            break;
          case Keys.Down: // down
            PropertionalScroll(0, ScrollFactor);
            e.Handled = true;
            break;
          case Keys.Left: // left
            PropertionalScroll(-ScrollFactor, 0);
            e.Handled = true;
            break;
          case Keys.Right: // right
            PropertionalScroll(ScrollFactor, 0);
            e.Handled = true;
            break;
          case Keys.Next: // page down
            PropertionalScroll(0, 0.5f);
            e.Handled = true;
            break;
          case Keys.Prior: // page up
            PropertionalScroll(0, -0.5f);
            e.Handled = true;
            break;
          case Keys.Control | Keys.Add: // zoom in
            PropertionalZoom(0.2f);
            e.Handled = true;
            break;
          case Keys.Control | Keys.Subtract: // zoom out
            PropertionalZoom(-0.2f);
            e.Handled = true;
            break;
        }
      }
      base.OnKeyDown(e);
    }

    protected override bool IsInputKey(Keys keyData)
    {
      // With navigation on, the handled keys are claimed as input keys so that arrows and page
      // keys reach OnKeyDown instead of being used for dialog focus movement.
      if(!IsKeyNavigate) {
        return base.IsInputKey(keyData);
      }
      switch (keyData) {
        case Keys.Next: // page down
        case Keys.Prior: // page up
        case Keys.Control | Keys.Add: // zoom in
        case Keys.Control | Keys.Subtract: // zoom out
        case Keys.Space: // css 100%
        case Keys.Left: // left
        case Keys.Up: // up
        case Keys.Right: // right
        case Keys.Down: // down
          return true;
        default:
          return base.IsInputKey(keyData);
      }
    }
  }
}
