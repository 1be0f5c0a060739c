/*
 * Draws a cubic Bézier between the facing sides of two graphics. SetEnds and MoveWithKnobImpl
 * change the ends or the control offsets inside undo groups, and every change ends in
 * UpdateBounds, which rebuilds the path and caches its bounds. On load, ReadXml stores only
 * graphic numbers and offsets, and UpdateGraphicsFromNumbers must then resolve the numbers against
 * the map before the line has ends.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// A cross-link drawn as a curve from one graphic to another. Its two control points are kept
    /// relative to the ends, so the curve keeps its shape when either end moves. The ends are
    /// saved by their graphic numbers.
    /// </summary>
    public class NMLinkLine : NMGraphic
    {
        /// <summary>
        /// Live end graphics; null until set or resolved from the numbers.
        /// </summary>
        private NMGraphic _startGraphic;
        private NMGraphic _endGraphic;
        /// <summary>
        /// Numbers read from XML, used only while the matching graphic is unresolved.
        /// </summary>
        private int _startGraphicNumber;
        private int _endGraphicNumber;
        /// <summary>
        /// Offsets of the control points from their end points; an empty size means the default
        /// point a third of the way along the straight line.
        /// </summary>
        private SizeF _startControl;
        private SizeF _endControl;
        /// <summary>
        /// Cached path bounds, kept current by UpdateBounds.
        /// </summary>
        private RectangleF _bounds;

        /// <summary>The map whose LinkLines holds this line.</summary>
        internal NMMap Map { get; set; }

        public override ElementBase ParentElement
        {
            get { return Map; }
            protected set { }
        }

        /// <summary>
        /// Undo entries go to the owning map's manager; a line in no map has none.
        /// </summary>
        public override UndoManager UndoManager
        {
            get { return Map != null ? Map.UndoManager : null; }
        }

        public NMGraphic StartGraphic
        {
            get { return _startGraphic; }
            // Passes the other end through unchanged, so each setter records one undo step.
            set { SetEnds(value, _endGraphic); }
        }

        public NMGraphic EndGraphic
        {
            get { return _endGraphic; }
            set { SetEnds(_startGraphic, value); }
        }

        /// <summary>
        /// After resolution this follows the graphic's current number, so saving writes the number
        /// it has now.
        /// </summary>
        public int StartGraphicNumber
        {
            get { return _startGraphic != null ? _startGraphic.GraphicNumber : _startGraphicNumber; }
        }

        public int EndGraphicNumber
        {
            get { return _endGraphic != null ? _endGraphic.GraphicNumber : _endGraphicNumber; }
        }

        private void SetEnds(NMGraphic start, NMGraphic end)
        {
            // Same ends: nothing is recorded or marked dirty.
            if (start == _startGraphic && end == _endGraphic) return;
            NMGraphic oldStart = _startGraphic, oldEnd = _endGraphic;
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkLine")))
            {
                IsDirty = true;
                // The closure holds the old ends; undoing calls SetEnds again, which records its
                // own entry.
                UndoManager.Add(this, delegate { SetEnds(oldStart, oldEnd); });
                _startGraphic = start;
                _endGraphic = end;
                UpdateBounds();
            }
        }

        /// <summary>Finds the end graphics by the numbers read from XML.</summary>
        public void UpdateGraphicsFromNumbers(NMMap map)
        {
            // Assigns the fields directly, so loading records no undo and leaves the line clean.
            _startGraphic = map.FindGraphic(_startGraphicNumber);
            _endGraphic = map.FindGraphic(_endGraphicNumber);
            UpdateBounds();
        }

        /// <summary>One of the ends moved or was resized.</summary>
        public void GraphicMoved(NMGraphic graphic, RectangleF oldBounds)
        {
            // The old bounds are not needed, because both end points are worked out again from the
            // current bounds.
            UpdateBounds();
        }

        #region Geometry

        private PointF StartPoint
        {
            // With no start graphic the point is the origin (0,0).
            get { return _startGraphic == null ? PointF.Empty : ClosestSidePoint(_startGraphic, _endGraphic); }
        }

        private PointF EndPoint
        {
            get { return _endGraphic == null ? PointF.Empty : ClosestSidePoint(_endGraphic, _startGraphic); }
        }

        /// <summary>The middle of the side of graphic that faces the other graphic.</summary>
        private static PointF ClosestSidePoint(NMGraphic graphic, NMGraphic other)
        {
            RectangleF r = graphic.Bounds;
            if (other == null) return Geometry.Middle(r);
            PointF c = Geometry.Middle(r), o = Geometry.Middle(other.Bounds);
            float dx = o.X - c.X, dy = o.Y - c.Y;
            // Compares the direction's slope with the rectangle's aspect ratio. For a 100×20
            // graphic centred at (50,10) and another centred at (150,50): dx=100, dy=40,
            // 100·20=2000 < 40·100=4000, so the bottom side is used. Ties go to a left or right
            // side.
            if (System.Math.Abs(dx) * r.Height >= System.Math.Abs(dy) * r.Width)
                return graphic.GetConnectionPoint(dx >= 0 ? RectSide.Right : RectSide.Left);
            return graphic.GetConnectionPoint(dy >= 0 ? RectSide.Bottom : RectSide.Top);
        }

        private void GetPoints(out PointF p1, out PointF c1, out PointF c2, out PointF p2)
        {
            p1 = StartPoint;
            p2 = EndPoint;
            // For p1=(0,0) and p2=(90,30), d=(30,10), so the default controls are (30,10) and
            // (60,20) and the curve is straight.
            SizeF d = new SizeF((p2.X - p1.X) / 3f, (p2.Y - p1.Y) / 3f);
            c1 = _startControl.IsEmpty ? p1 + d : p1 + _startControl;
            // Both offsets are added to their own end point, so the end offset is not mirrored.
            c2 = _endControl.IsEmpty ? p2 - d : p2 + _endControl;
        }

        public override GraphicsPath GetGraphicsPath()
        {
            PointF p1, c1, c2, p2;
            GetPoints(out p1, out c1, out c2, out p2);
            GraphicsPath path = new GraphicsPath();
            path.AddBezier(p1, c1, c2, p2);
            return path;
        }

        internal void UpdateBounds()
        {
            // Invalidates the drawing area as it stands before the recompute and again after, so
            // the old and new areas both repaint.
            OnInvalidateArea(DrawingBounds());
            using (GraphicsPath path = GetGraphicsPath()) _bounds = path.GetBounds();
            OnInvalidateArea(DrawingBounds());
        }

        /// <summary>Derived from the ends and the control points; assigned values are ignored.</summary>
        public override RectangleF Bounds
        {
            get { return _bounds; }
            set { }
        }

        public override bool CanDrawFill() { return false; }

        public override bool DrawsFill
        {
            get { return false; }
            set { }
        }

        public override NMKnobMasks KnobMask()
        {
            return NMKnobMasks.NoneMask;
        }

        /// <summary>The handles are the two control points.</summary>
        public override NMKnob KnobAt(PointF point)
        {
            PointF p1, c1, c2, p2;
            GetPoints(out p1, out c1, out c2, out p2);
            // Control point 1 is tested first, so it wins when both are within reach.
            if (Near(point, c1)) return NMKnob.Intermediate1;
            if (Near(point, c2)) return NMKnob.Intermediate2;
            return NMKnob.None;
        }

        private static bool Near(PointF a, PointF b)
        {
            // The hit area is a square reaching 4 units each way, not a circle.
            return System.Math.Abs(a.X - b.X) <= 4f && System.Math.Abs(a.Y - b.Y) <= 4f;
        }

        protected override void MoveWithKnobImpl(ref NMKnob knob, PointF point, bool natRatio)
        {
            // Both old offsets are captured, so one undo restores the pair through SetControls,
            // which records nothing itself.
            SizeF oldStart = _startControl, oldEnd = _endControl;
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "LinkLine")))
            {
                UndoManager.Add(this, delegate { SetControls(oldStart, oldEnd); });
                // The offset is taken from the current start point, the same point GetPoints adds
                // it back to; dropping the handle exactly on the end point gives an empty size,
                // which falls back to the default control point.
                if (knob == NMKnob.Intermediate1) SetControls(new SizeF(point.X - StartPoint.X, point.Y - StartPoint.Y), _endControl);
                if (knob == NMKnob.Intermediate2) SetControls(_startControl, new SizeF(point.X - EndPoint.X, point.Y - EndPoint.Y));
            }
        }

        private void SetControls(SizeF start, SizeF end)
        {
            IsDirty = true;
            _startControl = start;
            _endControl = end;
            UpdateBounds();
        }

        public override System.Drawing.Color InheritedStrokeColor()
        {
            // Takes the start graphic's colour when told to inherit or when no stroke colour is
            // set; with no start graphic, the base rule applies.
            if ((InheritsStroke || StrokeColor.IsEmpty) && _startGraphic != null) return _startGraphic.InheritedStrokeColor();
            return base.InheritedStrokeColor();
        }

        #endregion

        #region XML

        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
            // Writes numbers, not references, since ends are found again by number on load.
            writer.WriteString("startGraphicNumber", StartGraphicNumber.ToString());
            writer.WriteString("endGraphicNumber", EndGraphicNumber.ToString());
            writer.WriteSizeF("startControl", _startControl);
            writer.WriteSizeF("endControl", _endControl);
        }

        public override void ReadXml(XPathNavigator navigator)
        {
            base.ReadXml(navigator);
            XPathNavigator node = navigator.SelectSingleNode("NMGraphic/startGraphicNumber");
            // Missing elements keep their current values; missing controls stay empty and load as
            // the default thirds.
            if (node != null) _startGraphicNumber = node.ValueAsInt;
            node = navigator.SelectSingleNode("NMGraphic/endGraphicNumber");
            if (node != null) _endGraphicNumber = node.ValueAsInt;
            node = navigator.SelectSingleNode("NMGraphic/startControl");
            if (node != null) _startControl = node.ReadSubtree().ReadSizeF();
            node = navigator.SelectSingleNode("NMGraphic/endControl");
            if (node != null) _endControl = node.ReadSubtree().ReadSizeF();
        }

        #endregion
    }
}
