/*
 * Holds the geometry and look shared by map shapes and turns their edits into undoable steps. The
 * Bounds setter and the look setters open an undo group, mark the graphic dirty and record the old
 * value. They then invalidate the old drawing area, store the new value, clear caches and
 * invalidate the new area. A graphic stores no parent of its own: its owner, undo manager and
 * resources all come from its branch, and bounds changes go back to that branch. While inheritance
 * is on, colours and shadow fall back to the map colouring or the preferences. WriteXml writes an
 * NMGraphic element, and InitFromXml picks the subclass and lets it read its own data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;
using GNUstep.AppKit;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;
using PowerGui.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Base of every shape: bounds, fill/stroke/shadow that follow the map colouring while they
    /// inherit, hit testing, knobs and XML. Bounds changes are reported to the owning branch.
    /// </summary>
    public class NMGraphic : NMBase, ICommonDataObject
    {
        /// <summary>
        /// A point hits a knob when it lies within half this size, 3 units, of the knob on both
        /// axes.
        /// </summary>
        private const float KnobSize = 6f;

        /// <summary>
        /// ReadXml and the constructor write this directly, with no undo entry, invalidation or
        /// branch notification.
        /// </summary>
        private RectangleF _bounds;
        /// <summary>
        /// Color.Empty means no own colour, so the inherited getters fall back to the map or the
        /// preferences.
        /// </summary>
        private Color _fillColor = Color.Empty;
        private Color _strokeColor = Color.Empty;
        private float _strokeWidth = 1f;
        private LineStyle _strokeStyle = LineStyle.Solid;
        private bool _drawsFill;
        private bool _drawsStroke = true;
        private bool _drawsShadow;
        /// <summary>
        /// Inheritance starts on for fill, stroke and shadow, so a new graphic follows the map
        /// colouring.
        /// </summary>
        private bool _inheritsFill = true;
        private bool _inheritsStroke = true;
        private bool _inheritsShadow = true;
        private NSShadow _shadow;
        private CornerStyle _cornerMode;
        private float _cornerAmount;
        private bool _flippedHorizontally;
        private bool _flippedVertically;
        private string _imageFilename;
        private Image _image;
        private int _internalOrdering;
        private int _graphicNumber;
        private string _shapeName;
        /// <summary>
        /// The only link to the owner: ParentElement, UndoManager and the resource provider all
        /// derive from it.
        /// </summary>
        private NMMapBranch _branch;

        public NMGraphic() : this(RectangleF.Empty)
        {
        }

        public NMGraphic(RectangleF bounds)
        {
            // Stored directly, bypassing the Bounds setter, since there is no undo manager or
            // branch yet.
            _bounds = bounds;
        }

        #region Factory and class

        public virtual GRAPHIC_CLASS GraphicClass
        {
            // Subclasses override this so the graphicClass value written to XML leads
            // CreateGraphic back to the right type.
            get { return GRAPHIC_CLASS.RECTANGLE; }
        }

        public static NMGraphic CreateGraphic(GRAPHIC_CLASS type)
        {
            // IMAGE and WINDOWS_IMAGE both give NMImage; RECTANGLE and any unlisted code give
            // NMRectangle.
            switch (type)
            {
                case GRAPHIC_CLASS.LINE: return new NMLine();
                case GRAPHIC_CLASS.OVAL: return new NMCircle();
                case GRAPHIC_CLASS.IMAGE:
                case GRAPHIC_CLASS.WINDOWS_IMAGE: return new NMImage();
                case GRAPHIC_CLASS.FLEXIBRANCH: return new NMFlexiBranch();
                case GRAPHIC_CLASS.CLOUD: return new NMCloud();
                case GRAPHIC_CLASS.CUSTOM: return new NMCustomBranchShape();
                case GRAPHIC_CLASS.TEXT: return new NMTextArea();
                case GRAPHIC_CLASS.BOUNDARY: return new NMBoundary();
                default: return new NMRectangle();
            }
        }

        public string FriendlyName
        {
            // The runtime class name, e.g. "NMTextArea" for a text area.
            get { return GetType().Name; }
        }

        #endregion

        #region Owner

        public virtual NMMapBranch Branch
        {
            get { return _branch; }
            internal set
            {
                _branch = value;
                // Once attached, resources kept in memory while detached move into the branch's
                // provider.
                AdoptLocalResources();
            }
        }

        public override ElementBase ParentElement
        {
            get { return Branch; }
            // Values set here are ignored, so the parent can only change through Branch.
            protected set { }
        }

        public override UndoManager UndoManager
        {
            // Null while the graphic is detached.
            get { return Branch != null ? Branch.UndoManager : null; }
        }

        public bool IsLinkedGraphics { get; internal set; }

        /// <summary>The graphic this one encloses, if any; such a graphic is not selected itself.</summary>
        public NMGraphic EnclosedGraphic { get; set; }

        public int GraphicNumber
        {
            get { return _graphicNumber; }
            set
            {
                // Not undoable and does not mark the graphic dirty; the event fires only on a real
                // change.
                if (_graphicNumber == value) return;
                _graphicNumber = value;
                if (GraphicNumberChanged != null) GraphicNumberChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler GraphicNumberChanged;

        public virtual int InternalOrdering
        {
            get { return _internalOrdering; }
            set { _internalOrdering = value; }
        }

        public BranchInternalLayoutManager BranchInternalLayoutManager
        {
            // One shared layout manager from the preferences, the same for every graphic.
            get { return NMPreferences.Instance.BranchInternalLayoutManager; }
        }

        /// <summary>Removes this graphic from whatever holds it.</summary>
        public virtual void Detach()
        {
            // Looks in the attached graphics, then the enclosed image, then the enclosed-graphic
            // wrappers, and stops at the first match.
            NMMapBranch b = Branch;
            if (b == null) return;
            if (b.AttachedGraphics.Contains(this)) { b.AttachedGraphics.Remove(this); return; }
            if (b.EnclosedImage == this) { b.EnclosedImage = null; return; }
            foreach (NMEnclosedGraphic eg in b.EnclosedGraphics)
            {
                // Returning right after Remove keeps the foreach from going on over the changed
                // collection.
                if (eg.Graphic == this) { b.EnclosedGraphics.Remove(eg); return; }
            }
        }

        #endregion

        #region Geometry

        public virtual RectangleF Bounds
        {
            get { return _bounds; }
            set
            {
                // Setting equal bounds is a no-op and records nothing.
                if (_bounds == value) return;
                RectangleF oldBounds = _bounds;
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Bounds")))
                {
                    IsDirty = true;
                    // Undo goes back through this setter, so undoing also repaints and notifies
                    // the branch.
                    UndoManager.Add(this, delegate { Bounds = oldBounds; });
                    // The old area is invalidated before the store and the new one after it, so
                    // both the vacated and the covered regions repaint.
                    OnInvalidateArea(DrawingBounds());
                    _bounds = value;
                    // Cleared before the second invalidation so subclasses measure the new bounds,
                    // not cached shapes.
                    ClearCaches();
                    OnInvalidateArea(DrawingBounds());
                    // The branch is told last, with the old bounds, while the undo group is still
                    // open.
                    if (Branch != null) Branch.Graphic_BoundsChanged(this, oldBounds);
                }
            }
        }

        public PointF Location
        {
            get { return Bounds.Location; }
            // Goes through Bounds, so a move is undoable and repaints like any other bounds
            // change.
            set { Bounds = new RectangleF(value, Bounds.Size); }
        }

        public SizeF Size
        {
            get { return Bounds.Size; }
            // Goes through Bounds, so a resize is undoable and notifies the branch.
            set { Bounds = new RectangleF(Bounds.Location, value); }
        }

        public virtual void ClearCaches()
        {
        }

        public virtual GraphicsPath GetGraphicsPath()
        {
            // The caller owns the returned path and must dispose it, as HitTest does.
            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(Bounds);
            return path;
        }

        /// <summary>Bounds grown by half the stroke and a margin for the shadow.</summary>
        public virtual RectangleF DrawingBounds()
        {
            RectangleF r = Bounds;
            // Example: stroke width 2 grows each side by 1+3 = 4, so bounds (10,10,100,50) give
            // (6,6,108,58).
            float grow = StrokeWidth / 2f + 3f;
            r.Inflate(grow, grow);
            return r;
        }

        /// <summary>The bounds of the branch: for its main graphic, united with its text and image.</summary>
        public RectangleF GetBranchBounds()
        {
            RectangleF r = Bounds;
            // Only a branch's main graphic widens to include its text and image; any other graphic
            // returns its own bounds.
            if (Branch != null && Branch.MainGraphic == this)
            {
                // An empty text area is left out, so a branch without text is not enlarged by the
                // area's leftover bounds.
                if (Branch.EnclosedTextArea.Text.Length > 0) r = RectangleF.Union(r, Branch.EnclosedTextArea.Bounds);
                if (Branch.EnclosedImage != null) r = RectangleF.Union(r, Branch.EnclosedImage.Bounds);
            }
            return r;
        }

        public RectangleF GetTextDrawingBounds()
        {
            // Without a branch this graphic stands in for its own text area.
            if (Branch == null) return DrawingBounds();
            return Branch.EnclosedTextArea.DrawingBounds();
        }

        public PointF GetTextLocation()
        {
            if (Branch == null) return Location;
            return Branch.EnclosedTextArea.Location;
        }

        public virtual TEXT_POSITION TextPosition
        {
            get { return TEXT_POSITION.INSIDE; }
        }

        public bool CanTextBeSelected()
        {
            // Only text drawn inside the shape can be selected.
            return TextPosition == TEXT_POSITION.INSIDE;
        }

        /// <summary>Widens the graphic to the right; a growth from the left also moves the enclosed image.</summary>
        public void GrowBranchWidth(float delta, bool fromLeft)
        {
            RectangleF r = Bounds;
            r.Width += delta;
            // A negative delta can shrink the width only as far as 0, e.g. width 20 and delta -30
            // give 0; the left edge stays put.
            if (r.Width < 0) r.Width = 0;
            Bounds = r;
            // The enclosed image is then moved right by the same delta.
            if (fromLeft && Branch != null && Branch.MainGraphic == this && Branch.EnclosedImage != null)
                Branch.EnclosedImage.Location += new SizeF(delta, 0f);
        }

        public PointF GetConnectionPoint(RectSide side)
        {
            return GetConnectionPoint(side, 0.5f);
        }

        public virtual PointF GetConnectionPoint(RectSide side, float position)
        {
            return GetConnectionPoint(side, position, Bounds);
        }

        /// <summary>The point at the given fraction along a side of the rectangle.</summary>
        public static PointF GetConnectionPoint(RectSide side, float position, RectangleF r)
        {
            switch (side)
            {
                // Example: Right side at 0.5 on (0,0,100,40) gives (100,20). Right and any side
                // not listed take the default case.
                case RectSide.Top: return new PointF(r.Left + position * r.Width, r.Top);
                case RectSide.Bottom: return new PointF(r.Left + position * r.Width, r.Bottom);
                case RectSide.Left: return new PointF(r.Left, r.Top + position * r.Height);
                default: return new PointF(r.Right, r.Top + position * r.Height);
            }
        }

        #endregion

        #region Hit testing and knobs

        public virtual bool HitTest(PointF point, bool isSelected)
        {
            // Knobs count only on a selected graphic, so they can be grabbed just outside the
            // shape.
            if (isSelected && KnobAt(point) != NMKnob.None) return true;
            using (GraphicsPath path = GetGraphicsPath())
            {
                // An empty path misses, which also keeps IsClosed from indexing an empty type
                // array.
                if (path.PointCount == 0) return false;
                // Closed shapes hit anywhere inside them; open paths such as lines hit only near
                // their outline.
                if (IsClosed(path)) return path.IsVisible(point);
                // The pen adds 3 units on each side beyond the stroke, so thin lines stay easy to
                // click.
                using (Pen pen = new Pen(Color.Black, StrokeWidth + 6f))
                    return path.IsOutlineVisible(point, pen);
            }
        }

        public virtual bool HitTest(RectangleF rect)
        {
            // Rubber-band selection needs the whole graphic inside the rectangle, not just an
            // overlap.
            return rect.Contains(Bounds);
        }

        private static bool IsClosed(GraphicsPath path)
        {
            byte[] types = path.PathTypes;
            // Only the last point's type is checked, so the path counts as closed when its final
            // subpath closes.
            return (types[types.Length - 1] & (byte)PathPointType.CloseSubpath) != 0;
        }

        public virtual NMKnobMasks KnobMask()
        {
            return NMKnobMasks.AllKnobs;
        }

        public PointF KnobPoint(NMKnob knob)
        {
            RectangleF r = Bounds;
            float cx = r.Left + r.Width / 2f, cy = r.Top + r.Height / 2f;
            switch (knob)
            {
                case NMKnob.UpperLeft: return new PointF(r.Left, r.Top);
                case NMKnob.UpperMiddle: return new PointF(cx, r.Top);
                case NMKnob.UpperRight: return new PointF(r.Right, r.Top);
                case NMKnob.MiddleLeft: return new PointF(r.Left, cy);
                case NMKnob.MiddleRight: return new PointF(r.Right, cy);
                case NMKnob.LowerLeft: return new PointF(r.Left, r.Bottom);
                case NMKnob.LowerMiddle: return new PointF(cx, r.Bottom);
                case NMKnob.LowerRight: return new PointF(r.Right, r.Bottom);
                // None and any other value give the centre.
                default: return new PointF(cx, cy);
            }
        }

        /// <summary>The knob whose handle square contains the point and which the knob mask allows.</summary>
        public virtual NMKnob KnobAt(PointF point)
        {
            NMKnobMasks mask = KnobMask();
            // Knobs are tried in enum order from UpperLeft to LowerRight; each knob's bit in the
            // mask is 1 shifted by its enum value, and the first match wins.
            for (NMKnob knob = NMKnob.UpperLeft; knob <= NMKnob.LowerRight; knob++)
            {
                if ((mask & (NMKnobMasks)(1u << (int)knob)) == 0) continue;
                PointF p = KnobPoint(knob);
                // Example: a knob at (10,10) is hit by (12.5,8) but not by (13.5,10).
                if (Math.Abs(point.X - p.X) <= KnobSize / 2f && Math.Abs(point.Y - p.Y) <= KnobSize / 2f)
                    return knob;
            }
            return NMKnob.None;
        }

        /// <summary>Drags a knob to the point; the returned knob is the one to keep dragging after a flip.</summary>
        public NMKnob MoveWithKnob(NMKnob knob, PointF point, bool naturalRatio)
        {
            // The knob is passed by ref so a flip during the move hands the caller the mirrored
            // knob to keep dragging.
            MoveWithKnobImpl(ref knob, point, naturalRatio);
            return knob;
        }

        /// <summary>
        /// Moves the edges the knob stands for to the point. Dragging past the opposite edge
        /// mirrors the rectangle, flips the graphic and swaps the knob.
        /// </summary>
        protected virtual void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio)
        {
            // Only the edges named by the knob move; the others keep their current values.
            float left = Bounds.Left, top = Bounds.Top, right = Bounds.Right, bottom = Bounds.Bottom;
            switch (knob)
            {
                case NMKnob.UpperLeft: left = point.X; top = point.Y; break;
                case NMKnob.UpperMiddle: top = point.Y; break;
                case NMKnob.UpperRight: right = point.X; top = point.Y; break;
                case NMKnob.MiddleLeft: left = point.X; break;
                case NMKnob.MiddleRight: right = point.X; break;
                case NMKnob.LowerLeft: left = point.X; bottom = point.Y; break;
                case NMKnob.LowerMiddle: bottom = point.Y; break;
                case NMKnob.LowerRight: right = point.X; bottom = point.Y; break;
                // None and any other knob leave the graphic untouched.
                default: return;
            }
            // Example: bounds (0,0,100,50), dragging MiddleRight to x = -20 gives right < left.
            // The edges swap to left -20 and right 0, the knob becomes MiddleLeft and the
            // horizontal flip toggles.
            if (right < left)
            {
                float t = left; left = right; right = t;
                knob = FlipKnob(knob, true);
                FlippedHorizontally = !FlippedHorizontally;
            }
            if (bottom < top)
            {
                float t = top; top = bottom; bottom = t;
                knob = FlipKnob(knob, false);
                FlippedVertically = !FlippedVertically;
            }
            // Both axes are normalised by this point, so the rectangle never has a negative width
            // or height.
            Bounds = RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>The mirror of the knob, left/right when horizontal is set, otherwise top/bottom.</summary>
        protected NMKnob FlipKnob(NMKnob knob, bool horizontal)
        {
            if (horizontal)
            {
                // Knobs on the flip axis, here UpperMiddle and LowerMiddle, fall through and are
                // returned unchanged.
                switch (knob)
                {
                    case NMKnob.UpperLeft: return NMKnob.UpperRight;
                    case NMKnob.UpperRight: return NMKnob.UpperLeft;
                    case NMKnob.MiddleLeft: return NMKnob.MiddleRight;
                    case NMKnob.MiddleRight: return NMKnob.MiddleLeft;
                    case NMKnob.LowerLeft: return NMKnob.LowerRight;
                    case NMKnob.LowerRight: return NMKnob.LowerLeft;
                }
            }
            else
            {
                // MiddleLeft and MiddleRight fall through unchanged when flipping top and bottom.
                switch (knob)
                {
                    case NMKnob.UpperLeft: return NMKnob.LowerLeft;
                    case NMKnob.UpperMiddle: return NMKnob.LowerMiddle;
                    case NMKnob.UpperRight: return NMKnob.LowerRight;
                    case NMKnob.LowerLeft: return NMKnob.UpperLeft;
                    case NMKnob.LowerMiddle: return NMKnob.UpperMiddle;
                    case NMKnob.LowerRight: return NMKnob.UpperRight;
                }
            }
            return knob;
        }

        public virtual bool CanBeSelected()
        {
            return true;
        }

        public virtual bool CanAdjustZOrder
        {
            get { return true; }
        }

        #endregion

        #region Look

        /// <summary>Undoable change of one look property, repainting the old and new area.</summary>
        private void Change<T>(T oldValue, T value, string name, Action<T> store, Action<T> undo)
        {
            // Equals handles null and boxed values; an unchanged value records no undo step and
            // causes no repaint.
            if (Equals(oldValue, value)) return;
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, name)))
            {
                IsDirty = true;
                // Undo calls the public setter, not the store, so an undo repaints and marks dirty
                // like an edit.
                UndoManager.Add(this, delegate { undo(oldValue); });
                OnInvalidateArea(DrawingBounds());
                store(value);
                ClearCaches();
                OnInvalidateArea(DrawingBounds());
            }
        }

        public virtual bool CanDrawFill() { return true; }
        public virtual bool CanDrawStroke() { return true; }
        public virtual bool CanHavePicture { get { return false; } }

        public virtual bool DrawsFill
        {
            get { return _drawsFill; }
            // store writes the field; undo sets the property, so the Change pattern runs again on
            // undo.
            set { Change(_drawsFill, value, "DrawsFill", v => _drawsFill = v, v => DrawsFill = v); }
        }

        public virtual bool DrawsStroke
        {
            get { return _drawsStroke; }
            set { Change(_drawsStroke, value, "DrawsStroke", v => _drawsStroke = v, v => DrawsStroke = v); }
        }

        public virtual bool DrawsShadow
        {
            get { return _drawsShadow; }
            set { Change(_drawsShadow, value, "DrawsShadow", v => _drawsShadow = v, v => DrawsShadow = v); }
        }

        /// <summary>Setting a fill colour ends fill inheritance.</summary>
        public virtual Color FillColor
        {
            get { return _fillColor; }
            set
            {
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "FillColor")))
                {
                    // Both steps share the outer group, so one undo restores the colour and the
                    // inheritance. Inheritance ends even when the colour is unchanged.
                    Change(_fillColor, value, "FillColor", v => _fillColor = v, v => FillColor = v);
                    InheritsFill = false;
                }
            }
        }

        /// <summary>Setting a stroke colour ends stroke inheritance.</summary>
        public virtual Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "StrokeColor")))
                {
                    // Same grouping as FillColor: an undo restores both the colour and the
                    // inheritance.
                    Change(_strokeColor, value, "StrokeColor", v => _strokeColor = v, v => StrokeColor = v);
                    InheritsStroke = false;
                }
            }
        }

        public virtual bool InheritsFill
        {
            get { return _inheritsFill; }
            set { Change(_inheritsFill, value, "InheritsFill", v => _inheritsFill = v, v => InheritsFill = v); }
        }

        public virtual bool InheritsStroke
        {
            get { return _inheritsStroke; }
            set { Change(_inheritsStroke, value, "InheritsStroke", v => _inheritsStroke = v, v => InheritsStroke = v); }
        }

        public bool InheritsShadow
        {
            get { return _inheritsShadow; }
            set { Change(_inheritsShadow, value, "InheritsShadow", v => _inheritsShadow = v, v => InheritsShadow = v); }
        }

        public NSShadow Shadow
        {
            get { return _shadow; }
            set { Change(_shadow, value, "Shadow", v => _shadow = v, v => Shadow = v); }
        }

        public virtual float StrokeWidth
        {
            get { return _strokeWidth; }
            set { Change(_strokeWidth, value, "StrokeWidth", v => _strokeWidth = v, v => StrokeWidth = v); }
        }

        public virtual LineStyle StrokeStyle
        {
            get { return _strokeStyle; }
            set { Change(_strokeStyle, value, "StrokeStyle", v => _strokeStyle = v, v => StrokeStyle = v); }
        }

        public virtual CornerStyle CornerMode
        {
            get { return _cornerMode; }
            set { Change(_cornerMode, value, "CornerMode", v => _cornerMode = v, v => CornerMode = v); }
        }

        public virtual float CornerAmount
        {
            get { return _cornerAmount; }
            set { Change(_cornerAmount, value, "CornerAmount", v => _cornerAmount = v, v => CornerAmount = v); }
        }

        public virtual bool FlippedHorizontally
        {
            get { return _flippedHorizontally; }
            set { Change(_flippedHorizontally, value, "FlippedHorizontally", v => _flippedHorizontally = v, v => FlippedHorizontally = v); }
        }

        public virtual bool FlippedVertically
        {
            get { return _flippedVertically; }
            set { Change(_flippedVertically, value, "FlippedVertically", v => _flippedVertically = v, v => FlippedVertically = v); }
        }

        public string ShapeName
        {
            get { return _shapeName; }
            set { Change(_shapeName, value, "ShapeName", v => _shapeName = v, v => ShapeName = v); }
        }

        /// <summary>
        /// The colour drawn: while inheriting, the map's colouring for this graphic (rainbow or the
        /// map default); otherwise its own colour. Outside a map the preferences give the default.
        /// </summary>
        public virtual Color InheritedFillColor()
        {
            // With inheritance off, an empty own colour still falls back. The map chooses a colour
            // for this particular graphic, with false asking for fill rather than stroke.
            if (InheritsFill || _fillColor.IsEmpty)
            {
                if (Branch != null && Branch.Map != null) return Branch.Map.DefaultColor(this, false);
                return NMPreferences.Instance.FillColor;
            }
            return _fillColor;
        }

        public virtual Color InheritedStrokeColor()
        {
            if (InheritsStroke || _strokeColor.IsEmpty)
            {
                if (Branch != null && Branch.Map != null) return Branch.Map.DefaultColor(this, true);
                return NMPreferences.Instance.LineColor;
            }
            return _strokeColor;
        }

        public NSShadow InheritedShadow()
        {
            // Shadow inheritance ignores the map and always takes the preferences' shadow.
            if (InheritsShadow || _shadow == null) return NMPreferences.Instance.Shadow;
            return _shadow;
        }

        #endregion

        #region Image resource

        /// <summary>Name of the picture in the document's resources.</summary>
        public string ImageFilename
        {
            get { return _imageFilename; }
            set
            {
                // Returning before the cache is cleared keeps the loaded picture when the name is
                // unchanged.
                if (_imageFilename == value) return;
                // Dropping the cached picture makes the next Image get load the picture for the
                // new name.
                _image = null;
                Change(_imageFilename, value, "ImageFilename", v => _imageFilename = v, v => ImageFilename = v);
            }
        }

        /// <summary>
        /// The picture, loaded from the resources. Setting one stores it as a PNG resource; a
        /// graphic without a size takes the picture's size.
        /// </summary>
        public Image Image
        {
            get
            {
                // Loaded once and cached. The provider is the branch's, or an in-memory one while
                // detached.
                if (_image == null && !string.IsNullOrEmpty(ImageFilename) && ResourceProvider != null)
                    _image = ResourceProvider.LoadImage(ImageFilename);
                return _image;
            }
            set
            {
                using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Image")))
                {
                    string name = null;
                    if (value != null)
                        name = ResourceProvider.AddData("Images/" + Guid.NewGuid().ToString("N") + ".png", ImageUtil.GetData(value));
                    // This clears the cache, so the picture is cached only on the following line.
                    ImageFilename = name;
                    _image = value;
                    // A graphic with zero size takes the picture's size, in the same undo group as
                    // the picture.
                    if (value != null && Bounds.Size.IsEmpty) Size = ImageUtil.GetPointSize(value);
                }
            }
        }

        public override IEnumerable<string> ResourcesInUse
        {
            get
            {
                // Yields at most one name: the picture, if any.
                if (!string.IsNullOrEmpty(ImageFilename)) yield return ImageFilename;
            }
        }

        public override void RenameResource(string oldName, string newName)
        {
            // AdoptLocalResources calls this when the provider renames the data; the change goes
            // through the undoable setter.
            if (ImageFilename == oldName) ImageFilename = newName;
        }

        #endregion

        #region XML

        /// <summary>Writes &lt;elementName&gt;&lt;NMGraphic&gt;...&lt;/NMGraphic&gt;&lt;/elementName&gt;.</summary>
        public virtual void WriteXml(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);
            writer.WriteStartElement("NMGraphic");
            // className lets InitFromXml rebuild the exact subclass; graphicClass is the fallback.
            writer.WriteElementString("className", GetType().Name);
            writer.WriteString("graphicClass", ((int)GraphicClass).ToString());
            NMXmlHelper.WriteBounds(writer, _bounds);
            writer.WriteString("graphicNumber", GraphicNumber.ToString());
            writer.WriteString("internalOrdering", InternalOrdering.ToString());
            // Raw fields are written, not the inherited getters, so inheritance flags and own
            // colours come back as they were.
            writer.WriteBoolean("drawsFill", _drawsFill);
            writer.WriteBoolean("drawsStroke", _drawsStroke);
            writer.WriteBoolean("drawsShadow", _drawsShadow);
            writer.WriteBoolean("inheritsFill", _inheritsFill);
            writer.WriteBoolean("inheritsStroke", _inheritsStroke);
            writer.WriteBoolean("inheritsShadow", _inheritsShadow);
            writer.WriteNSColor("fillColor", _fillColor);
            writer.WriteNSColor("strokeColor", _strokeColor);
            writer.WriteFloat("strokeWidth", _strokeWidth);
            writer.WriteString("strokeStyle", ((int)_strokeStyle).ToString());
            writer.WriteString("cornerMode", ((int)_cornerMode).ToString());
            writer.WriteFloat("cornerAmount", _cornerAmount);
            writer.WriteBoolean("flippedHorizontally", _flippedHorizontally);
            writer.WriteBoolean("flippedVertically", _flippedVertically);
            writer.WriteString("imageFilename", ImageFilename);
            writer.WriteString("shapeName", ShapeName);
            // No shadow element is written when there is no own shadow.
            if (_shadow != null)
            {
                writer.WriteStartElement("shadow");
                _shadow.WriteXml(writer);
                writer.WriteEndElement();
            }
            // Subclass data goes last, still inside the NMGraphic element.
            WriteAdditionalXmlData(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>Data of the subclass, written inside the NMGraphic element.</summary>
        public virtual void WriteAdditionalXmlData(XmlWriter writer)
        {
        }

        /// <summary>Reads what WriteXml wrote; the navigator stands above the NMGraphic element.</summary>
        public virtual void ReadXml(XPathNavigator navigator)
        {
            // Most fields are assigned directly, so loading adds no undo entries, dirty marks or
            // repaints; a missing element keeps the current value.
            XPathNavigator node = navigator.SelectSingleNode("NMGraphic/bounds");
            if (node != null) _bounds = NMXmlHelper.ReadBounds(node.ReadSubtree());
            node = navigator.SelectSingleNode("NMGraphic/graphicNumber");
            // Goes through the property, so GraphicNumberChanged can fire while loading.
            if (node != null) GraphicNumber = node.ValueAsInt;
            node = navigator.SelectSingleNode("NMGraphic/internalOrdering");
            if (node != null) InternalOrdering = node.ValueAsInt;
            _drawsFill = ReadBool(navigator, "drawsFill", _drawsFill);
            _drawsStroke = ReadBool(navigator, "drawsStroke", _drawsStroke);
            _drawsShadow = ReadBool(navigator, "drawsShadow", _drawsShadow);
            _inheritsFill = ReadBool(navigator, "inheritsFill", _inheritsFill);
            _inheritsStroke = ReadBool(navigator, "inheritsStroke", _inheritsStroke);
            _inheritsShadow = ReadBool(navigator, "inheritsShadow", _inheritsShadow);
            node = navigator.SelectSingleNode("NMGraphic/fillColor");
            if (node != null) _fillColor = node.ReadSubtree().ReadColorElement();
            node = navigator.SelectSingleNode("NMGraphic/strokeColor");
            if (node != null) _strokeColor = node.ReadSubtree().ReadColorElement();
            node = navigator.SelectSingleNode("NMGraphic/strokeWidth");
            if (node != null) _strokeWidth = NMXmlHelper.GetFloatFromString(node.Value);
            node = navigator.SelectSingleNode("NMGraphic/strokeStyle");
            if (node != null) _strokeStyle = NMXmlHelper.EnumReader<LineStyle>.Read(node.ValueAsInt);
            node = navigator.SelectSingleNode("NMGraphic/cornerMode");
            if (node != null) _cornerMode = NMXmlHelper.EnumReader<CornerStyle>.Read(node.ValueAsInt);
            node = navigator.SelectSingleNode("NMGraphic/cornerAmount");
            if (node != null) _cornerAmount = NMXmlHelper.GetFloatFromString(node.Value);
            _flippedHorizontally = ReadBool(navigator, "flippedHorizontally", _flippedHorizontally);
            _flippedVertically = ReadBool(navigator, "flippedVertically", _flippedVertically);
            node = navigator.SelectSingleNode("NMGraphic/imageFilename");
            if (node != null) _imageFilename = node.Value;
            node = navigator.SelectSingleNode("NMGraphic/shapeName");
            if (node != null) _shapeName = node.Value;
            node = navigator.SelectSingleNode("NMGraphic/shadow");
            if (node != null)
            {
                // A fresh shadow is built only when the element exists; otherwise the current
                // shadow stays.
                _shadow = new NSShadow();
                _shadow.ReadXml(node.ReadSubtree());
            }
        }

        private static bool ReadBool(XPathNavigator navigator, string name, bool current)
        {
            XPathNavigator node = navigator.SelectSingleNode("NMGraphic/" + name);
            // A missing element returns the current value, so the field defaults survive.
            return node == null ? current : NMXmlHelper.ReadBoolean(node.ReadSubtree());
        }

        /// <summary>
        /// Reads an &lt;NMGraphic&gt; element into a graphic of the class it names; null when the
        /// element names no known graphic class.
        /// </summary>
        public static NMGraphic InitFromXml(XmlReader reader)
        {
            XPathNavigator navigator = new XPathDocument(reader).CreateNavigator();
            NMGraphic graphic = null;
            XPathNavigator node = navigator.SelectSingleNode("NMGraphic/className");
            if (node != null)
            {
                // Only types in MineTro.Data.Graphics within this assembly are found. A class name
                // such as "NMGraphic" resolves to nothing and falls back to graphicClass, where
                // RECTANGLE gives NMRectangle.
                Type type = typeof(NMGraphic).Assembly.GetType("MineTro.Data.Graphics." + node.Value, false);
                // The type must be a concrete NMGraphic subclass; Activator also needs a public
                // parameterless constructor.
                if (type != null && typeof(NMGraphic).IsAssignableFrom(type) && !type.IsAbstract)
                    graphic = (NMGraphic)Activator.CreateInstance(type);
            }
            if (graphic == null)
            {
                node = navigator.SelectSingleNode("NMGraphic/graphicClass");
                // Neither a usable className nor a graphicClass means the element is not read at
                // all.
                if (node == null) return null;
                graphic = CreateGraphic(NMXmlHelper.EnumReader<GRAPHIC_CLASS>.Read(node.ValueAsInt));
            }
            // The subclass's own ReadXml override runs, so text areas also load their rich text.
            graphic.ReadXml(navigator);
            return graphic;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}{1}", GetType().Name, Bounds);
        }
    }
}
