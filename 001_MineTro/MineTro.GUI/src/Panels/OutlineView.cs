/*
 * Keeps a PowerGui tree and an NMMap in step in both directions. The shared _updating flag stops
 * each side's change events from echoing back into the other. Setting Map moves the reload and
 * text-refresh handlers to the new map and rebuilds the nodes from its root. Each node's Tag holds
 * its branch, which is how selection, renaming and refreshing find their way back to the model.
 * Tree edits flow through Nodes_TreeChanged into the branch's text. Text changed elsewhere arrives
 * through InvalidateArea and rewrites the node values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Utils;
using PowerGui.Tree;
using TreeNode = PowerGui.Tree.TreeNode;
using TreeView = PowerGui.Tree.TreeView;
using TreeNodeCollection = PowerGui.Tree.TreeNodeCollection;

namespace MineTro.GUI
{
    /// <summary>
    /// A map's branches as an outline in PowerGui's tree: each node shows its branch's text, after
    /// the branch's outline number when the map displays them. Selecting nodes reports their
    /// branches; renaming a node (double-click or F2, then Enter) renames its branch through the
    /// model. The outline is rebuilt when the map's branches change.
    /// </summary>
    public class OutlineView : TreeView
    {
        /// <summary>
        /// Null leaves the outline with no nodes, because Reload then adds nothing.
        /// </summary>
        private NMMap _map;
        /// <summary>
        /// Set while this class itself writes to the tree, the selection or a branch. The handlers
        /// that this triggers return at once instead of writing back, reloading or reporting.
        /// </summary>
        private bool _updating;

        public OutlineView()
        {
            // Every cell edits through OutlineCell, which takes the outline number off the node's
            // value before the editor opens.
            Cells.DefaultValue = new OutlineCell();
            Selection.SelectionMode = TreeSelectionMode.Multiple;
            Selection.SelectionChanged += Selection_SelectionChanged;
        }

        public NMMap Map
        {
            get { return _map; }
            set
            {
                if (_map == value)
                    return;
                // Handlers are moved from the old map to the new one, so a map no longer shown
                // cannot reload or rewrite this tree.
                if (_map != null)
                {
                    _map.OutlineNeedsReload -= Map_OutlineNeedsReload;
                    _map.InvalidateArea -= Map_InvalidateArea;
                }
                _map = value;
                if (_map != null)
                {
                    _map.OutlineNeedsReload += Map_OutlineNeedsReload;
                    _map.InvalidateArea += Map_InvalidateArea;
                }
                // Runs for null too, which leaves an empty node collection.
                Reload();
            }
        }

        /// <summary>
        /// Raised when the user selects nodes, with their branches.
        /// </summary>
        public event EventHandler<GenericEventArgs<NMMapBranch[]>> SelectedBranchesChanged;

        public NMMapBranch[] SelectedBranches
        {
            get
            {
                // Each node made by CreateNode carries its branch in Tag, so the cast holds for
                // every selected node.
                List<NMMapBranch> branches = new List<NMMapBranch>();
                foreach (TreeNode node in Selection.SelectedNodes)
                    branches.Add((NMMapBranch)node.Tag);
                return branches.ToArray();
            }
        }

        /// <summary>
        /// Shows the given branches selected, without reporting them back.
        /// </summary>
        public void SelectBranches(IEnumerable<NMMapBranch> branches)
        {
            // Nodes stays null until the first Reload, which only the Map setter calls.
            if (Nodes == null)
                return;
            // Keeps Selection_SelectionChanged from raising SelectedBranchesChanged, so a caller
            // copying a selection in from elsewhere gets no echo.
            _updating = true;
            try
            {
                Selection.Clear();
                foreach (NMMapBranch branch in branches)
                {
                    // A branch with no node in this outline, such as one from another map, is
                    // skipped.
                    TreeNode node = Nodes.FindByTag(branch);
                    if (node != null)
                        Selection.Add(node);
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void Reload()
        {
            // The old collection's handler is removed before the new collection replaces it, so an
            // abandoned collection can no longer write edits into the model.
            if (Nodes != null)
                Nodes.TreeChanged -= Nodes_TreeChanged;
            TreeNodeCollection nodes = new TreeNodeCollection();
            // Only the root is added here. CreateNode recurses, so the whole branch tree is built
            // in one pass and then fully expanded.
            if (_map != null && _map.Root != null)
                nodes.Add(CreateNode(_map.Root));
            nodes.ExpandAll();
            nodes.TreeChanged += Nodes_TreeChanged;
            Nodes = nodes;
        }

        private TreeNode CreateNode(NMMapBranch branch)
        {
            // IsLeaf is fixed from the child count when the node is built; a later change shows
            // only after the next reload.
            TreeNode node = new TreeNode(DisplayText(branch)) { Tag = branch, IsLeaf = branch.Children.Count == 0 };
            foreach (NMMapBranch child in branch.Children)
                node.ChildNodes.Add(CreateNode(child));
            return node;
        }

        private string DisplayText(NMMapBranch branch)
        {
            // A branch without an enclosed text area shows an empty text. Example: outline number
            // "1.2" and text "Plan" give "1.2 Plan". With numbers off, or an empty number, the
            // node shows just "Plan".
            string text = branch.EnclosedTextArea != null ? branch.EnclosedTextArea.Text.String : "";
            if (_map.DisplayingOutlineNumbers && !string.IsNullOrEmpty(branch.OutlineNumber))
                return branch.OutlineNumber + " " + text;
            return text;
        }

        private void Map_OutlineNeedsReload(object sender, NMEventArg e)
        {
            // Skipped while this view is itself writing a branch's text; that handler sets the
            // node's value on its own.
            if (!_updating)
                Reload();
        }

        /// <summary>
        /// Text edited elsewhere (the map view) shows in the nodes.
        /// </summary>
        private void Map_InvalidateArea(object sender, GenericRoutedEventArgs<System.Drawing.RectangleF> e)
        {
            // IsEditing leaves a node being renamed alone, so text the user has not yet committed
            // is not overwritten.
            if (_updating || Nodes == null || IsEditing)
                return;
            _updating = true;
            try
            {
                // Refreshes every node, since the invalidated rectangle is not used. A value is
                // assigned only when it differs, so unchanged nodes raise no tree change.
                foreach (TreeNode node in Nodes.AllNodes)
                {
                    string text = DisplayText((NMMapBranch)node.Tag);
                    if (!Equals(node.Value, text))
                        node.Value = text;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void Nodes_TreeChanged(object sender, TreeEventArgs e)
        {
            // Only value changes of a node are handled; any other tree event is ignored.
            if (_updating || e.EventType != TreeEventType.NodeChanged || e.Node == null)
                return;
            NMMapBranch branch = e.Node.Tag as NMMapBranch;
            string text = Convert.ToString(e.Node.Value);
            _updating = true;
            try
            {
                // The branch is written only when its text differs. The node is then set back to
                // DisplayText, which puts the outline number in front again. Example: "Budget"
                // typed into the node "1.2 Plan" stores "Budget" and shows "1.2 Budget".
                if (branch != null && branch.EnclosedTextArea != null && branch.EnclosedTextArea.Text.String != text)
                    branch.EnclosedTextArea.Text.String = text;
                e.Node.Value = DisplayText(branch);
            }
            finally
            {
                _updating = false;
            }
        }

        private void Selection_SelectionChanged(object sender, TreeSelectionChangedEventArgs e)
        {
            // Stays silent while SelectBranches sets the selection.
            if (!_updating && SelectedBranchesChanged != null)
                SelectedBranchesChanged(this, new GenericEventArgs<NMMapBranch[]>(SelectedBranches));
        }

        /// <summary>
        /// Edits the branch's own text, without its outline number.
        /// </summary>
        private class OutlineCell : DefaultTreeCell<TextBox>
        {
            public override bool StartEditing(TreeCellEventArgs e)
            {
                NMMapBranch branch = e.Node.Tag as NMMapBranch;
                OutlineView view = (OutlineView)e.TreeView;
                // Returning false keeps the editor closed for nodes that have no branch text to
                // edit.
                if (branch == null || branch.EnclosedTextArea == null)
                    return false;
                // The bare text is put in under _updating, so Nodes_TreeChanged does not write it
                // back to the branch. The numbered form comes back when the edit is committed.
                view._updating = true;
                try
                {
                    e.Node.Value = branch.EnclosedTextArea.Text.String;
                }
                finally
                {
                    view._updating = false;
                }
                return base.StartEditing(e);
            }
        }
    }
}
