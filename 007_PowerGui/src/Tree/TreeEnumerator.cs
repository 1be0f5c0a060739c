/*
 * Walks the visible nodes of a tree in display order, forward and backward: a node, then the nodes
 * under its expanded children, then its next sibling. Each level keeps an index into its
 * collection and an optional nested enumerator for the current node's expanded children, and
 * Current returns the deepest nested position.
 */
namespace PowerGui.Tree
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class TreeEnumerator : IEnumerator<TreeNode>
	{
		TreeNodeCollection collection;
		int index = -1;

		public TreeEnumerator(TreeNodeCollection nodes)
		{
			if (nodes == null)
				throw new ArgumentNullException();
			this.collection = nodes;
		}

		public TreeEnumerator(TreeNodeCollection nodes, TreeNode node)
		{
			if (nodes == null)
				throw new ArgumentNullException();
			this.collection = nodes;
			// A null start node positions the enumerator on the first node; a node outside this
			// collection's subtree leaves it before the first node.
			if (node == null)
			{
				index = 0;
				return;
			}
			// finding the node in
			TreeNode p = node;
			while (p != null)
			{
				if (p.ParentCollection == nodes)
					break;
				p = p.ParentNode;
			}
			if (p != null)
			{
				index = nodes.IndexOf(p);
				if (p != node)
					sub = new TreeEnumerator(p.ChildNodes, node);
			}
		}

		public void Dispose()
		{

		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public TreeNode Current
		{
			get
			{
				if (sub != null)
					return sub.Current;
				return collection[index];
			}
		}

		TreeEnumerator sub;

		public bool MoveNext()
		{
			if (index < 0)
			{
				index++;
				return collection.Count > 0;
			}
			if (sub != null)
			{
				if (sub.MoveNext())
					return true;
			}
			// Children are entered only when no nested enumerator exists, so a finished child walk
			// is not restarted on the same node.
			if (sub == null && collection[index].Expanded)
			{
				sub = new TreeEnumerator(collection[index].ChildNodes);
				if (sub.MoveNext())
					return true;
			}
			sub = null;
			index++;
			return collection.Count > index;
		}

		public bool MovePrevious()
		{
			if (index < 0)
			{
				if (collection.Count == 0)
					return false;
				index = collection.Count;
				return this.MovePrevious();
			}
			if (sub != null)
			{
				if (sub.MovePrevious())
					return true;
				// else, no previous
				sub = null;
				// Backing out of the first child makes the parent node itself current.
				return true;
			}
			index--;
			if (index < 0)
				return false;
			if (collection[index].Expanded)
			{
				sub = new TreeEnumerator(collection[index].ChildNodes);
				if (sub.MovePrevious())
					return true;
			}
			sub = null;
			return true;
		}

		public void Reset()
		{
			sub = null;
			index = -1;
		}
	}
}
