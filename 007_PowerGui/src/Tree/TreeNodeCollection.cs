/*
 * Holds the ordered child nodes of one tree node, or of the root, and keeps cached layout sizes in
 * step as nodes are added, removed, sorted, expanded or collapsed. Height and ChildrenWidth
 * changes flow upward through their setters to the parent node's own collection, and change events
 * bubble the same way through OnChangeEvent. Geometry queries walk these cached sizes to map y
 * positions to nodes and nodes to rectangles, indenting each level by HandleOffset.
 */
namespace PowerGui.Tree
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	public partial class TreeNodeCollection : IList<TreeNode>
	{
		TreeNode parent;
		bool topLevel;

		public TreeNode ParentNode
		{
			get { return parent; }
			// A top-level collection may not get a parent node, and IsTopLevel cannot be set once
			// a parent exists, so the two states stay exclusive.
			internal set
			{
				if (IsTopLevel && value != null)
					throw new InvalidOperationException();
				parent = value;
			}
		}

		public void ExpandAll()
		{
			foreach (TreeNode sub in this)
			{
				if (!sub.IsLeaf)
				{
					// Children are expanded before this node and collapsed after it, so their size
					// changes happen while this node is collapsed and the Height setter does not
					// forward each step upward.
					sub.ChildNodes.ExpandAll();
					sub.Expanded = true;
				}
			}
		}

		public void CollapseAll()
		{
			foreach (TreeNode sub in this)
			{
				if (!sub.IsLeaf)
				{
					sub.Expanded = false;
					sub.ChildNodes.CollapseAll();
				}
			}
		}

		public TreeNode FindByValue(object value)
		{
			if (value == null)
				return null;
			TreeNode founded;
			// Depth-first search in display order over all descendants, collapsed ones included,
			// comparing with object.Equals; a null value never matches.
			foreach (TreeNode node in this)
			{
				if (Equals(node.Value, value))
					return node;
				founded = node.ChildNodes.FindByValue(value);
				if (founded != null)
					return founded;
			}
			return null;
		}

		public TreeNode FindByTag(object value)
		{
			if (value == null)
				return null;
			TreeNode founded;
			foreach (TreeNode node in this)
			{
				if (Equals(node.Tag, value))
					return node;
				founded = node.ChildNodes.FindByTag(value);
				if (founded != null)
					return founded;
			}
			return null;
		}


		public void Sort(Comparison<TreeNode> comparison)
		{
			this.Sort(comparison, false);
		}

		public void Sort(IComparer<TreeNode> comparer)
		{
			this.Sort(comparer, false);
		}

		public void Sort(Comparison<TreeNode> comparison, bool recursive)
		{
			if (recursive)
			{
				foreach (TreeNode node in this)
					node.ChildNodes.Sort(comparison, true);
			}
			nodes.Sort(comparison);
			OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.HierarchyChanged));
		}

		public void Sort(IComparer<TreeNode> comparer, bool recursive)
		{
			if (recursive)
			{
				foreach (TreeNode node in this)
					node.ChildNodes.Sort(comparer, true);
			}
			nodes.Sort(comparer);
			OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.HierarchyChanged));
		}

		public bool IsTopLevel
		{
			get { return topLevel; }
			internal set
			{
				if (value && parent != null)
					throw new InvalidOperationException();
				topLevel = value;
			}
		}

		TreeEventHandler ct;

		public event TreeEventHandler TreeChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ct+= value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ct -= value; }
		}

		/// <summary>
		/// Handlers on this collection run first, then the same args go to each ancestor
		/// collection; once a collapsed parent node is passed, IsVisibleNode is false for every
		/// handler further up.
		/// </summary>
		protected internal virtual void OnChangeEvent(TreeEventArgs e)
		{
			if (ct != null)
				ct(this, e);
			if (ParentNode != null && !ParentNode.Expanded)
				e.IsVisibleNode = false;
			if (ParentNode != null && ParentNode.ParentCollection != null)
				ParentNode.ParentCollection.OnChangeEvent(e);
		}
	}
}
namespace PowerGui.Tree
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Drawing;

	public partial class TreeNodeCollection
	{
		#region Collection

		List<TreeNode> nodes = new List<TreeNode>();

		public TreeNodeCollection()
			: this(null)
		{}


		public TreeNodeCollection(TreeNode parentNode)
		{
			this.parent = parentNode;
		}



		public virtual int Count
		{
			get { return nodes.Count; }
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		public bool Contains(TreeNode node)
		{
			return this.Contains(node, false);
		}

		public int IndexOf(TreeNode node)
		{
			return this.IndexOf(node, false);
		}

		public void CopyTo(TreeNode[] array, int arrayIndex)
		{
			nodes.CopyTo(array, arrayIndex);
		}

		public IEnumerator<TreeNode> GetEnumerator()
		{
			return (IEnumerator<TreeNode>)nodes.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public bool Contains(TreeNode node, bool recursive)
		{
			if (node == null)
				return false;
			// Climbs parent collections from the node, so with recursion the result is true for
			// any descendant of this collection.
			TreeNodeCollection collection = node.ParentCollection;
			if (recursive)
			{
				while (collection != null)
				{
					if (collection == this)
						break;
					if (collection.ParentNode == null)
						break;
					collection = collection.ParentNode.ParentCollection;
				}
			}
			return collection == this;
		}

		public int IndexOf(TreeNode node, bool recursive)
		{
			if (node == null)
				return -1; // not found
			if (recursive)
			{
				// With recursion, returns the index of the node's ancestor that lives here; if
				// there is none, node becomes null and the lookup gives -1.
				while (node != null)
				{
					if (node.ParentCollection == this)
						break;
					node = node.ParentNode;
				}
			}
			return nodes.IndexOf(node);
		}

		public TreeNode this[int index]
		{
			get { return nodes[index]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				// An index equal to Count appends; an existing index is replaced unless it already
				// holds this node.
				if (index < Count)
				{
					if (this[index] == value)
						return;
					this.RemoveAt(index);
				}
				this.Insert(index, value);
			}
		}

		public void Add(TreeNode node)
		{
			if (node.ParentCollection == this)
				return;
			this.Insert(Count, node);
		}

		public bool Remove(TreeNode node)
		{
			int index = IndexOf(node);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public virtual void Insert(int index, TreeNode node)
		{
			if (node == null)
				throw new ArgumentNullException();
			// Rejects inserting any ancestor of this collection, which would make the tree contain
			// a cycle.
			for (TreeNode p = ParentNode; p != null; p = p.ParentNode)
			{
				// Making a node owns to itself
				if (node == p)
					throw new ArgumentException();
			}
			if (node.parentNodeCollection != this)
			{
				// A node from another collection is removed there first, raising that collection's
				// events, before being attached here.
				if (node.parentNodeCollection != null)
					node.ParentCollection.Remove(node);
				node.parentNodeCollection = this;

				nodes.Insert(index, node);

				// insert node
				// to fix size params
				Size s = node.TotalSize;
				Height += s.Height;
				if (s.Width > ChildrenWidth)
					ChildrenWidth = s.Width;
				OnChangeEvent(new TreeEventArgs(node, TreeEventType.NodeAdded));
			}
			else
			{
				// change position
				int i = nodes.IndexOf(node);
				// Removing first shifts later positions down by one, hence index - 1: moving A of
				// [A,B,C,D] to 3 gives [B,C,A,D]. A node already at index or index - 1 stays put.
				if (i < index - 1)
				{
					// insert at first
					// than remove
					nodes.RemoveAt(i);
					nodes.Insert(index - 1, node);
				}
				else if (i > index)
				{
					// first remove
					// than insert

					nodes.RemoveAt(i);
					nodes.Insert(index, node);
				}
				// do nothing otherwise
			}
			if (ParentNode != null)
				OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.HierarchyChanged));
		}



		public virtual void RemoveAt(int index)
		{
			TreeNode node = nodes[index];
			nodes.Remove(node);
			node.parentNodeCollection = null;
			Size s = node.TotalSize;
			Height -= s.Height;
			// Only a node at least as wide as the widest child can shrink ChildrenWidth, so only
			// then are all children rescanned.
			if (s.Width >= ChildrenWidth)
				RecalculateSize();
			OnChangeEvent(new TreeEventArgs(node, TreeEventType.NodeRemoved));
			OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.HierarchyChanged));
		}

		public virtual void Clear()
		{
			// Cleared nodes are detached from this collection, and no NodeRemoved events are raised.
			foreach (TreeNode node in nodes)
				node.parentNodeCollection = null;
			nodes.Clear();
			Height = 0;
			ChildrenWidth = 0;
			OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.HierarchyChanged));
		}

		public IEnumerable<TreeNode> AllNodes
		{
			get
			{
				foreach (TreeNode child in this)
				{
					foreach (TreeNode node in child.AllNodes)
						yield return node;
				}
			}
		}

		#endregion
		#region Sizing stuff

		internal void RecalculateSize()
		{
			int cw = 0;
			int ch = 0;
			foreach (TreeNode node in this)
			{
				Size s = node.TotalSize;
				ch += s.Height;
				if (s.Width > cw)
					cw = s.Width;
			}
			Height = ch;
			ChildrenWidth = cw;
		}

		public int Depth
		{
			get
			{
				// Top-level or detached collections have depth 1; the children of a top-level node
				// have depth 2.
				if (ParentNode == null)
					return 1;
				if (ParentNode.parentNodeCollection == null)
					return 1;
				return 1 + ParentNode.parentNodeCollection.Depth;
			}
		}

		int height;
		public int Height
		{
			get { return height; }
			internal set
			{
				if (height == value)
					return;
				// The difference is forwarded, not the new value: growing from 40 to 60 adds 20 to
				// the parent node's collection, but only while that node is expanded and not a
				// leaf.
				int b = value - Height;
				height = value;
				if (ParentNode != null && ParentNode.parentNodeCollection != null && ParentNode.Expanded && !ParentNode.IsLeaf)
					ParentNode.parentNodeCollection.Height += b;
				OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.SizeChanged));
			}
		}

		int width;
		public int ChildrenWidth
		{
			get { return width; }
			internal set
			{
				if (width == value)
					return;
				int b = width;
				width = value;
				if (ParentNode != null && ParentNode.parentNodeCollection != null && ParentNode.Expanded)
				{
					// The parent's collection measures children with their handle indent, so both
					// widths are raised by HandleOffset. Shrinking from 100 to 80 compares 98 with
					// 118; if the parent's width is exactly 118, this collection was its widest
					// and the parent is rescanned.
					value += this.HandleOffset;
					b += this.HandleOffset;
					if (value > ParentNode.parentNodeCollection.ChildrenWidth)
						ParentNode.parentNodeCollection.ChildrenWidth = value;
					else if (value < ParentNode.parentNodeCollection.ChildrenWidth && ParentNode.parentNodeCollection.ChildrenWidth == b)
						ParentNode.parentNodeCollection.RecalculateSize();
				}
				OnChangeEvent(new TreeEventArgs(ParentNode, TreeEventType.SizeChanged));
			}
		}

		public Size TotalSize
		{
			get
			{
				// Width adds this level's handle indent; height is the sum of the children's total
				// heights.
				return new Size(HandleOffset + ChildrenWidth, Height);
			}
		}

		/// <summary>
		/// Left indention caused by hanlde.
		/// </summary>
		public int HandleOffset
		{
			get { return 18; }
		}

		#endregion
		#region Getting node info

		/// <summary>
		/// Returns a node containing the specified point, or null.
		/// </summary>
		public TreeNode GetNodeAt(PointF p)
		{
			return this.GetNodeAt(p.X, p.Y);
		}

		/// <summary>
		/// Returns a node containing the specified point, or null.
		/// </summary>
		public TreeNode GetNodeAt(float x, float y)
		{
			TreeNode node = this.GetNodeAt(y);
			if (node == null)
				return null;
			if (((RectangleF)this.GetNodeRect(node)).Contains(x, y))
				return node;
			return null;
		}

		/// <summary>
		/// Returns <i>this</i> node with point class.
		/// </summary>
		public virtual TreeNode GetNodeAt(float yPosition)
		{
			if (yPosition < 0)
				return null;
			if (yPosition >= Height)
				return null;
			int h;
			// Walks the children, subtracting each total height. Inside a node's span, a y within
			// its own row returns the node; otherwise y becomes relative to its children. With A
			// (own 20, total 60) first, y = 35 goes to A's children as 15.
			foreach (TreeNode node in this)
			{
				// try whole
				h = node.TotalSize.Height;
				if (yPosition < h)
				{
					// node reached
					h = node.Size.Height;
					if (yPosition < h)
					{
						// on the node
						return node;
					}
					else
					{
						yPosition -= h;
						return node.ChildNodes.GetNodeAt(yPosition);
					}
				}
				else
					yPosition -= h;
			}
			// Reached only if the cached Height exceeds the children's summed total heights.
			throw new SystemException("Should not be there");
		}

		/// <summary>
		/// Gets the nearest node to the specified up-bound position.
		/// The distance for y position is calculated by up-bound
		/// point of the estimating node.
		/// </summary>
		public virtual TreeNode GetNearestNode(float yPosition)
		{
			if (Count == 0)
				return null;
			if (yPosition < 0)
				return this[0];
			// Beyond the bottom, the last visible node is found by descending through the last
			// expanded child lists.
			if (yPosition > Height)
			{
				TreeNode node = this[Count - 1];
				if (!node.Expanded || node.ChildNodes.Count == 0)
					return node;
				return node.ChildNodes.GetNearestNode(yPosition);
			}
			return this.GetNodeAt(yPosition);
		}

		public virtual Rectangle GetNodeRect(TreeNode node)
		{
			if (!Contains(node, true))
				return new Rectangle();
			Rectangle rect = new Rectangle(new Point(), node.Size);
			// Climbs from the node to this collection: each level adds HandleOffset to X and the
			// preceding siblings' total heights to Y, and each ancestor adds its own row height. A
			// second-level node with one sibling of total 20 before it, under a first top node of
			// height 20, lands at X 36, Y 40.
			while (true)
			{
				rect.X += HandleOffset;
				foreach (TreeNode n in node.ParentCollection)
				{
					if (n == node)
						break;
					rect.Y += n.TotalSize.Height;
				}
				if (node.ParentCollection == this)
					break;
				node = node.ParentNode;
				rect.Y += node.Size.Height;
			}
			return rect;
		}

		public virtual Rectangle GetNodeRect(TreeNode node, bool includeChildren)
		{
			if (!Contains(node, true))
				return new Rectangle();
			Rectangle r = this.GetNodeRect(node);
			r.Size = node.TotalSize;
			return r;
		}
		#endregion
	}
}
