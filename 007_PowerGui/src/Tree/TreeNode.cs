namespace PowerGui.Tree
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	/// <summary>
	/// A node of a tree model. Its Size is the row its cell measured; its TotalSize adds the
	/// children while it is expanded, and every change is passed up to the collection that holds
	/// it, which keeps its Height and ChildrenWidth in step.
	/// </summary>
	public class TreeNode
	{
		object value;
		object tag;
		Image image;
		string nodeType;
		bool expanded;
		bool isLeaf = true;
		Size size;
		TreeNodeCollection childNodes;
		internal TreeNodeCollection parentNodeCollection;

		public TreeNode()
		{
		}

		public TreeNode(object value)
		{
			this.value = value;
		}

		/// <summary>
		/// The object shown by the node's cell.
		/// </summary>
		public object Value
		{
			get { return value; }
			set
			{
				this.value = value;
				OnChangeEvent(TreeEventType.NodeChanged);
			}
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public Image Image
		{
			get { return image; }
			set
			{
				image = value;
				OnChangeEvent(TreeEventType.NodeChanged);
			}
		}

		/// <summary>
		/// The key a <see cref="TreeCellManager"/> picks the node's cell by.
		/// </summary>
		public string NodeType
		{
			get { return nodeType; }
			set
			{
				nodeType = value;
				OnChangeEvent(TreeEventType.NodeChanged);
			}
		}

		/// <summary>
		/// Setting it moves the node to the end of that collection; null removes it.
		/// </summary>
		public TreeNodeCollection ParentCollection
		{
			get { return parentNodeCollection; }
			set
			{
				if (parentNodeCollection == value)
					return;
				if (value == null)
					parentNodeCollection.Remove(this);
				else
					value.Add(this);
			}
		}

		public TreeNode ParentNode
		{
			get { return parentNodeCollection == null ? null : parentNodeCollection.ParentNode; }
		}

		/// <summary>
		/// Created empty on first use.
		/// </summary>
		public TreeNodeCollection ChildNodes
		{
			get
			{
				if (childNodes == null)
					childNodes = new TreeNodeCollection(this);
				return childNodes;
			}
			set
			{
				if (childNodes == value)
					return;
				Size old = TotalSize;
				if (childNodes != null)
					childNodes.ParentNode = null;
				childNodes = value;
				if (childNodes != null)
					childNodes.ParentNode = this;
				UpdateSize(old);
				OnChangeEvent(TreeEventType.HierarchyChanged);
			}
		}

		public bool Expanded
		{
			get { return expanded; }
			set
			{
				if (expanded == value)
					return;
				Size old = TotalSize;
				expanded = value;
				UpdateSize(old);
				OnChangeEvent(TreeEventType.ExpandedChanged);
			}
		}

		/// <summary>
		/// A leaf shows no handle and never shows children. Nodes start as leaves.
		/// </summary>
		public bool IsLeaf
		{
			get { return isLeaf; }
			set
			{
				if (isLeaf == value)
					return;
				Size old = TotalSize;
				isLeaf = value;
				UpdateSize(old);
				OnChangeEvent(TreeEventType.NodeChanged);
			}
		}

		/// <summary>
		/// The size of the node's own row.
		/// </summary>
		public Size Size
		{
			get { return size; }
			set
			{
				if (size == value)
					return;
				Size old = TotalSize;
				size = value;
				UpdateSize(old);
			}
		}

		/// <summary>
		/// The row plus, while expanded, the children indented by one handle. For example, a
		/// 40x16 row over children of height 32 and width 60 gives 78x48.
		/// </summary>
		public Size TotalSize
		{
			get
			{
				Size s = size;
				if (expanded && !isLeaf && childNodes != null)
				{
					Size c = childNodes.TotalSize;
					s.Height += c.Height;
					if (c.Width > s.Width)
						s.Width = c.Width;
				}
				return s;
			}
		}

		/// <summary>
		/// This node, then its descendants in pre-order.
		/// </summary>
		public IEnumerable<TreeNode> AllNodes
		{
			get
			{
				yield return this;
				if (childNodes != null)
				{
					foreach (TreeNode node in childNodes.AllNodes)
						yield return node;
				}
			}
		}

		/// <summary>
		/// Passes a change of TotalSize to the holding collection.
		/// </summary>
		void UpdateSize(Size old)
		{
			TreeNodeCollection pc = parentNodeCollection;
			if (pc == null)
				return;
			Size now = TotalSize;
			pc.Height += now.Height - old.Height;
			if (now.Width > pc.ChildrenWidth)
				pc.ChildrenWidth = now.Width;
			else if (now.Width < old.Width && old.Width >= pc.ChildrenWidth)
				pc.RecalculateSize();
		}

		void OnChangeEvent(TreeEventType type)
		{
			if (parentNodeCollection != null)
				parentNodeCollection.OnChangeEvent(new TreeEventArgs(this, type));
		}
	}
}
