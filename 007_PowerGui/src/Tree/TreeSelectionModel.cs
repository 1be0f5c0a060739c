namespace PowerGui.Tree
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The selected nodes of a <see cref="TreeView"/>, in the order they were selected. In
	/// Single mode it holds one node at most.
	/// </summary>
	public class TreeSelectionModel
	{
		TreeSelectionMode mode = TreeSelectionMode.Multiple;
		List<TreeNode> nodes = new List<TreeNode>();

		public TreeSelectionMode SelectionMode
		{
			get { return mode; }
			set
			{
				if (mode == value)
					return;
				mode = value;
				// Going to Single keeps only the last selected node.
				if (mode == TreeSelectionMode.Single && nodes.Count > 1)
					SelectedNode = SelectedNode;
			}
		}

		/// <summary>
		/// The last selected node, or null. Setting it replaces the whole selection.
		/// </summary>
		public TreeNode SelectedNode
		{
			get { return nodes.Count == 0 ? null : nodes[nodes.Count - 1]; }
			set
			{
				foreach (TreeNode node in nodes.ToArray())
				{
					if (node != value)
						Remove(node);
				}
				Add(value);
			}
		}

		public IList<TreeNode> SelectedNodes
		{
			get { return nodes.AsReadOnly(); }
		}

		public bool IsEmpty
		{
			get { return nodes.Count == 0; }
		}

		public bool IsSelected(TreeNode node)
		{
			return nodes.Contains(node);
		}

		/// <summary>
		/// In Single mode the node replaces the selection. A null or already selected node does
		/// nothing.
		/// </summary>
		public void Add(TreeNode node)
		{
			if (node == null || nodes.Contains(node))
				return;
			if (mode == TreeSelectionMode.Single && nodes.Count > 0)
				Remove(nodes[0]);
			nodes.Add(node);
			OnSelectionChanged(new TreeSelectionChangedEventArgs(node, true));
		}

		public bool Remove(TreeNode node)
		{
			if (!nodes.Remove(node))
				return false;
			OnSelectionChanged(new TreeSelectionChangedEventArgs(node, false));
			return true;
		}

		/// <summary>
		/// Selects an unselected node and deselects a selected one.
		/// </summary>
		public void Xor(TreeNode node)
		{
			if (!Remove(node))
				Add(node);
		}

		public void Clear()
		{
			foreach (TreeNode node in nodes.ToArray())
				Remove(node);
		}

		public event TreeSelectionChangedHandler SelectionChanged;

		protected virtual void OnSelectionChanged(TreeSelectionChangedEventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}
	}
}
