using System;
using System.Collections.Generic;
using MineTro.Data;

namespace MineTro.GUI
{
    /// <summary>The graphics selected in a view, in the order they were selected.</summary>
    public class GraphicsSelection
    {
        readonly List<NMGraphic> items = new List<NMGraphic>();

        public NMGraphic[] Items
        {
            get { return items.ToArray(); }
        }

        public bool Contains(NMGraphic graphic)
        {
            return items.Contains(graphic);
        }

        /// <summary>Makes the given graphics the whole selection.</summary>
        public void SelectExclusive(params NMGraphic[] graphics)
        {
            List<NMGraphic> next = new List<NMGraphic>();
            if (graphics != null)
                foreach (NMGraphic gr in graphics)
                    if (gr != null && !next.Contains(gr)) next.Add(gr);
            if (next.Count == items.Count && next.TrueForAll(items.Contains)) return;
            items.Clear();
            items.AddRange(next);
            OnSelectionChanged();
        }

        /// <summary>Adds the graphic to the selection, or takes it out when it is already in.</summary>
        public void Toggle(NMGraphic graphic)
        {
            if (graphic == null) return;
            if (!items.Remove(graphic)) items.Add(graphic);
            OnSelectionChanged();
        }

        public void Clear()
        {
            SelectExclusive();
        }

        /// <summary>Drops the graphics that no longer belong to the map (deleted, undone).</summary>
        internal void Prune(NMMap map)
        {
            if (items.RemoveAll(gr => gr.Branch == null || gr.Branch.Map != map) > 0) OnSelectionChanged();
        }

        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        public event EventHandler SelectionChanged;
    }

    /// <summary>
    /// What is selected in a map's view: the graphics, and the branches whose main graphic is
    /// among them.
    /// </summary>
    public class MapUI
    {
        readonly GraphicsSelection selection = new GraphicsSelection();

        public MapUI(NMMap map)
        {
            Map = map;
        }

        public NMMap Map { get; internal set; }

        public GraphicsSelection GraphicsSelection
        {
            get { return selection; }
        }

        public NMGraphic[] SelectedGraphics
        {
            get { return selection.Items; }
        }

        public NMMapBranch[] SelectedBranches
        {
            get
            {
                List<NMMapBranch> branches = new List<NMMapBranch>();
                foreach (NMGraphic gr in selection.Items)
                    if (gr.Branch != null && gr.Branch.MainGraphic == gr && gr.Branch.Map == Map)
                        branches.Add(gr.Branch);
                return branches.ToArray();
            }
        }

        /// <summary>
        /// The graphic a click at the point selects: what lies under it, where a branch's text or
        /// image stands for the branch itself; null on empty space.
        /// </summary>
        public NMGraphic GraphicAt(System.Drawing.PointF point)
        {
            if (Map == null || Map.Root == null) return null;
            NMGraphic gr = Map.GraphicUnderPoint(point, selection.Items);
            if (gr == null) return null;
            NMMapBranch branch = gr.Branch;
            if (branch != null && (gr == branch.EnclosedTextArea || gr == branch.EnclosedImage)) return branch.MainGraphic;
            return gr;
        }

        /// <summary>A click: the graphic under the point becomes the selection, or joins it (toggles)
        /// with the add key; empty space clears it.</summary>
        public void Click(System.Drawing.PointF point, bool add)
        {
            NMGraphic gr = GraphicAt(point);
            if (add && gr != null) selection.Toggle(gr);
            else selection.SelectExclusive(gr);
        }
    }
}
