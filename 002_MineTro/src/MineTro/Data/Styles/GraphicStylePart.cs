/*
 * Copies the graphic settings held by this style part onto graphics, given directly or reached
 * through a branch's MainGraphic. The settings form four groups (fill, stroke, shadow, corner),
 * each stored by key through GetValue/SetValue. A group is copied only when its Apply flag is
 * true, so a part can change one aspect and leave the rest of a graphic as it was. CanApply tells
 * callers whether a selection holds at least one graphic or branch.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MineTro.Data.Styles
{
    /// <summary>
    /// Style part for the look of graphics (given directly, or as branches' main graphics). Each
    /// group is applied only when its Apply flag is set.
    /// </summary>
    public class GraphicStylePart : StylePart
    {
        internal GraphicStylePart(IStyleDataProvider provider)
            : base(provider)
        {
        }

        public override string ClassIdentifier
        {
            get { return "graphic"; }
        }

        public override void Apply(IEnumerable<object> objects)
        {
            foreach (object o in objects)
            {
                // A branch is styled through its MainGraphic. Any other object that is not an
                // NMGraphic yields null and is skipped, as is a branch whose MainGraphic is null.
                NMGraphic graphic = o is NMMapBranch ? ((NMMapBranch)o).MainGraphic : o as NMGraphic;
                if (graphic == null) continue;
                if (ApplyFill)
                {
                    graphic.DrawsFill = DrawsFill;
                    // An empty colour sets no colour of its own: the graphic switches to
                    // inheriting its fill, and its FillColor is left untouched.
                    if (FillColor.IsEmpty) graphic.InheritsFill = true;
                    else graphic.FillColor = FillColor;
                }
                if (ApplyStroke)
                {
                    graphic.DrawsStroke = DrawsStroke;
                    // Width and style are copied even when DrawsStroke is false, so they are
                    // already set if the stroke is drawn later.
                    graphic.StrokeWidth = StrokeWidth;
                    graphic.StrokeStyle = StrokeStyle;
                    if (StrokeColor.IsEmpty) graphic.InheritsStroke = true;
                    else graphic.StrokeColor = StrokeColor;
                }
                if (ApplyShadow) graphic.DrawsShadow = DrawsShadow;
                if (ApplyCorner)
                {
                    graphic.CornerMode = CornerMode;
                    graphic.CornerAmount = CornerAmount;
                }
            }
        }

        public override bool CanApply(IEnumerable<object> objects)
        {
            foreach (object o in objects)
                if (o is NMGraphic || o is NMMapBranch) return true;
            return false;
        }

        public bool ApplyFill { get { return GetValue<bool>("applyFill"); } set { SetValue("applyFill", value); } }
        public bool DrawsFill { get { return GetValue<bool>("drawsFill"); } set { SetValue("drawsFill", value); } }
        public Color FillColor { get { return GetValue<Color>("fillColor"); } set { SetValue("fillColor", value); } }
        public bool ApplyStroke { get { return GetValue<bool>("applyStroke"); } set { SetValue("applyStroke", value); } }
        public bool DrawsStroke { get { return GetValue<bool>("drawsStroke"); } set { SetValue("drawsStroke", value); } }
        public Color StrokeColor { get { return GetValue<Color>("strokeColor"); } set { SetValue("strokeColor", value); } }
        /// <summary>
        /// StrokeWidth and StrokeStyle are the only properties here that pass a second value (1 and
        /// Solid) to GetValue.
        /// </summary>
        public float StrokeWidth { get { return GetValue<float>("strokeWidth", 1f); } set { SetValue("strokeWidth", value); } }
        public LineStyle StrokeStyle { get { return GetValue<LineStyle>("strokeStyle", LineStyle.Solid); } set { SetValue("strokeStyle", value); } }
        public bool ApplyShadow { get { return GetValue<bool>("applyShadow"); } set { SetValue("applyShadow", value); } }
        public bool DrawsShadow { get { return GetValue<bool>("drawsShadow"); } set { SetValue("drawsShadow", value); } }
        public bool ApplyCorner { get { return GetValue<bool>("applyCorner"); } set { SetValue("applyCorner", value); } }
        public CornerStyle CornerMode { get { return GetValue<CornerStyle>("cornerMode"); } set { SetValue("cornerMode", value); } }
        public float CornerAmount { get { return GetValue<float>("cornerAmount"); } set { SetValue("cornerAmount", value); } }
    }
}
