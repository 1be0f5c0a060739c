using System;
using System.Collections.Generic;
using System.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Places branches on a map according to its layout mode: free layout leaves positions to the
    /// user, assisted layout places new branches and pushes apart siblings that overlap, and
    /// controlled layout arranges every subtree as a tidy tree. It also gives the order of
    /// children by their position.
    /// </summary>
    public class NMLayoutEngine
    {
        private static LayoutAssistanceMode Mode(NMMapBranch b)
        {
            return b.Map != null ? b.Map.LayoutAssistanceMode : LayoutAssistanceMode.FreeLayout;
        }

        private static float VerticalGap(NMMapBranch b)
        {
            return b.Map != null ? b.Map.InterChildSpacing : NMPreferences.Instance.BranchSpacingBetweenChildren;
        }

        /// <summary>Horizontal distance between a branch and its children: the first-level spacing at the root, half of it deeper.</summary>
        private static float HorizontalGap(NMMapBranch parent)
        {
            float first = parent.Map != null ? parent.Map.FirstLevelSpacing : NMPreferences.Instance.BranchSpacingFirstLevel;
            return parent.Parent == null ? first : first / 2f;
        }

        private static float Repel(NMMapBranch b)
        {
            return b.Map != null ? b.Map.RepelDistance : NMPreferences.Instance.BranchRepelDistance;
        }

        /// <summary>The bounds of a branch and its visible descendants, with its boundary.</summary>
        private static RectangleF SubtreeBounds(NMMapBranch b)
        {
            RectangleF r = b.BranchBounds;
            foreach (NMMapBranch br in b.AllBranches(true)) r = RectangleF.Union(r, br.BranchBounds);
            float margin = b.EffectiveBoundaryMargin();
            r.Inflate(margin, margin);
            return r;
        }

        private static List<NMMapBranch> VisibleChildren(NMMapBranch parent, bool left, NMMapBranch except)
        {
            List<NMMapBranch> list = new List<NMMapBranch>();
            foreach (NMMapBranch child in parent.Children)
                if (child != except && !child.IsHidden && child.IsLeftOfParent == left) list.Add(child);
            return list;
        }

        #region Ordering

        /// <summary>
        /// Orders the children of the given branch by position. Around the root the map's
        /// ordering mode applies; elsewhere children go top-down, or bottom-up when the map
        /// numbers children bottom-up.
        /// </summary>
        public Comparison<NMMapBranch> GetBranchPositionComparison(NMMapBranch parent)
        {
            NMMap map = parent.Map;
            if (parent.Parent == null && map != null)
            {
                PointF center = Geometry.Middle(parent.MainGraphic.Bounds);
                BranchOrderingMode mode = map.BranchOrderingMode;
                return (a, b) => OrderKey(a, center, mode).CompareTo(OrderKey(b, center, mode));
            }
            bool topDown = map == null || map.ChildOutlineNumberingTopDown;
            return (a, b) =>
            {
                int c = Geometry.Middle(a.MainGraphic.Bounds).Y.CompareTo(Geometry.Middle(b.MainGraphic.Bounds).Y);
                return topDown ? c : -c;
            };
        }

        private static double OrderKey(NMMapBranch b, PointF center, BranchOrderingMode mode)
        {
            PointF p = Geometry.Middle(b.MainGraphic.Bounds);
            double dx = p.X - center.X, dy = p.Y - center.Y;
            switch (mode)
            {
                case BranchOrderingMode.DownBothSidesRightFirst:
                    return (dx >= 0 ? 0 : 1e7) + dy;
                case BranchOrderingMode.DownBothSidesLeftFirst:
                    return (dx < 0 ? 0 : 1e7) + dy;
                case BranchOrderingMode.ClockwiseFromHorizontal:
                    return Normalize(Math.Atan2(dy, dx));
                default:
                    return Normalize(Math.Atan2(dx, -dy));
            }
        }

        private static double Normalize(double angle)
        {
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        #endregion

        #region Placing

        public void PlaceNewBranch(NMMapBranch branch)
        {
            PlaceNewBranch(branch, null, true);
        }

        public void PlaceNewBranch(NMMapBranch branch, NMMapBranch sibling)
        {
            PlaceNewBranch(branch, sibling, true);
        }

        /// <summary>
        /// Puts a branch just added to its parent next to the sibling (below or above it), or
        /// else below the children on its side of the parent; root children go to the side with
        /// fewer branches. Then the layout mode arranges or repels.
        /// </summary>
        public void PlaceNewBranch(NMMapBranch branch, NMMapBranch sibling, bool below)
        {
            NMMapBranch parent = branch.Parent;
            if (parent == null) return;
            RectangleF own = branch.BranchBounds;
            RectangleF pb = parent.BranchBounds;
            float vgap = VerticalGap(parent);
            bool left;
            float x, y;
            if (sibling != null && sibling != branch && sibling.Parent == parent)
            {
                left = sibling.IsLeftOfParent;
                RectangleF sb = SubtreeBounds(sibling);
                RectangleF sbb = sibling.BranchBounds;
                x = left ? sbb.Right - own.Width : sbb.Left;
                y = below ? sb.Bottom + vgap : sb.Top - vgap - own.Height;
            }
            else
            {
                left = parent.Parent == null
                    ? VisibleChildren(parent, false, branch).Count > VisibleChildren(parent, true, branch).Count
                    : parent.IsLeftOfParent;
                x = left ? pb.Left - HorizontalGap(parent) - own.Width : pb.Right + HorizontalGap(parent);
                List<NMMapBranch> side = VisibleChildren(parent, left, branch);
                if (side.Count == 0)
                    y = pb.Top + (pb.Height - own.Height) / 2;
                else
                {
                    float bottom = float.MinValue;
                    foreach (NMMapBranch child in side) bottom = Math.Max(bottom, SubtreeBounds(child).Bottom);
                    y = bottom + vgap;
                }
            }
            branch.BranchLocation = new PointF(x, y);
            Arrange(parent);
        }

        public void BranchRemoved(NMMapBranch parent, NMMapBranch removed)
        {
            if (Mode(parent) == LayoutAssistanceMode.ControlledLayout) AutoArrange(RootOf(parent));
        }

        public void LayoutModeChanged(NMMap map)
        {
            if (map.Root != null) AutoArrange(map.Root);
        }

        private static NMMapBranch RootOf(NMMapBranch b)
        {
            while (b.Parent != null) b = b.Parent;
            return b;
        }

        /// <summary>After a change under the parent: the whole tree in controlled layout, the parent's children in assisted layout.</summary>
        private void Arrange(NMMapBranch parent)
        {
            switch (Mode(parent))
            {
                case LayoutAssistanceMode.ControlledLayout:
                    AutoArrange(RootOf(parent));
                    break;
                case LayoutAssistanceMode.AssistedLayout:
                    RepelChildren(parent);
                    break;
            }
        }

        #endregion

        #region Arranging

        /// <summary>
        /// Arranges the subtree of the branch: as a tree in controlled layout; in assisted layout
        /// overlapping siblings are pushed apart; free layout leaves it alone.
        /// </summary>
        public void AutoArrange(NMMapBranch branch)
        {
            switch (Mode(branch))
            {
                case LayoutAssistanceMode.ControlledLayout:
                    ArrangeTree(branch);
                    break;
                case LayoutAssistanceMode.AssistedLayout:
                    foreach (NMMapBranch b in new List<NMMapBranch>(branch.AllBranches(true))) RepelChildren(b);
                    break;
            }
        }

        /// <summary>Moves down each child that comes closer than the repel distance to the one above it on its side.</summary>
        private static void RepelChildren(NMMapBranch parent)
        {
            foreach (bool left in new[] { false, true })
            {
                List<NMMapBranch> side = VisibleChildren(parent, left, null);
                side.Sort((a, b) => a.BranchBounds.Top.CompareTo(b.BranchBounds.Top));
                for (int i = 1; i < side.Count; i++)
                {
                    float overlap = SubtreeBounds(side[i - 1]).Bottom + Repel(parent) - SubtreeBounds(side[i]).Top;
                    if (overlap > 0) side[i].BranchLocation += new SizeF(0, overlap);
                }
            }
        }

        /// <summary>Height the subtree takes when arranged.</summary>
        private static float Extent(NMMapBranch b)
        {
            float children = 0;
            int count = 0;
            if (!b.ChildrenHidden)
            {
                foreach (NMMapBranch child in b.Children)
                {
                    if (child.IsHidden) continue;
                    children += Extent(child);
                    count++;
                }
            }
            if (count > 1) children += (count - 1) * VerticalGap(b);
            return Math.Max(b.BranchBounds.Height, children) + 2 * b.EffectiveBoundaryMargin();
        }

        /// <summary>
        /// Stacks the children of each side of the branch, centred on it, at the horizontal gap,
        /// then arranges each child's subtree the same way.
        /// </summary>
        private static void ArrangeTree(NMMapBranch b)
        {
            RectangleF bb = b.BranchBounds;
            float gap = HorizontalGap(b);
            float vgap = VerticalGap(b);
            foreach (bool left in new[] { false, true })
            {
                List<NMMapBranch> side = new List<NMMapBranch>();
                foreach (NMMapBranch child in b.Children)
                {
                    if (child.IsHidden) continue;
                    bool childLeft = b.Parent == null ? child.IsLeftOfParent : b.IsLeftOfRoot;
                    if (childLeft == left) side.Add(child);
                }
                if (side.Count == 0) continue;
                float total = (side.Count - 1) * vgap;
                foreach (NMMapBranch child in side) total += Extent(child);
                float y = bb.Top + bb.Height / 2 - total / 2;
                foreach (NMMapBranch child in side)
                {
                    float extent = Extent(child);
                    RectangleF cb = child.BranchBounds;
                    float x = left ? bb.Left - gap - cb.Width : bb.Right + gap;
                    child.BranchLocation = new PointF(x, y + (extent - cb.Height) / 2);
                    ArrangeTree(child);
                    y += extent + vgap;
                }
            }
        }

        #endregion
    }
}
