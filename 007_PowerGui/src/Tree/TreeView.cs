namespace PowerGui.Tree
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using PowerGui.Controls;

	/// <summary>
	/// Shows a <see cref="TreeNodeCollection"/>: one row per visible node, indented by one handle
	/// per level, painted by the cell its <see cref="Cells"/> picks. A click on a handle expands or
	/// collapses the node, a click on the node selects it, a double-click asks its cell to edit it,
	/// and a press and move drags the selection as <see cref="DragBehavior"/> allows.
	/// </summary>
	public class TreeView : ScrollView
	{
		TreeNodeCollection nodes;
		TreeSelectionModel selection;
		TreeCellManager cells;
		TreeHandle treeHandle = new TreeHandle();
		EditorManager editorManager;
		DragBehavior dragBehavior;
		Color selBackColor = SystemColors.Highlight;
		TreeLocation hover;
		TreeNode mouseDownNode;
		bool downInSelected;
		bool measuring;

		public TreeView()
		{
			HorizontalAlignment = Alignment.Left;
			VerticalAlignment = Alignment.Top;
			IsMouseScroll = false;
			IsKeyNavigate = false;
			ClientBackColor = SystemColors.Window;
			Nodes = new TreeNodeCollection();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (editorManager != null)
					editorManager.Dispose();
				editorManager = null;
			}
			base.Dispose(disposing);
		}

		#region Model

		/// <summary>
		/// The nodes shown. Setting a collection measures its nodes and clears the selection;
		/// null shows nothing.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNodeCollection Nodes
		{
			get { return nodes; }
			set
			{
				if (nodes == value)
					return;
				if (IsEditing)
					EditorManager.CancelEditing();
				if (nodes != null)
					nodes.TreeChanged -= HTreeChanged;
				nodes = value;
				Selection.Clear();
				if (nodes != null)
				{
					nodes.TreeChanged += HTreeChanged;
					MeasureNodes(nodes.AllNodes, true);
				}
				RecalcSize();
				Invalidate();
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeSelectionModel Selection
		{
			get
			{
				if (selection == null)
				{
					selection = new TreeSelectionModel();
					selection.SelectionChanged += HSelectionChanged;
				}
				return selection;
			}
		}

		/// <summary>
		/// The cells by node type. A change of cell measures every node again.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeCellManager Cells
		{
			get
			{
				if (cells == null)
				{
					cells = new TreeCellManager();
					cells.CellChanged += HCellChanged;
				}
				return cells;
			}
		}

		public Color SelectedBackground
		{
			get { return selBackColor; }
			set
			{
				if (selBackColor == value)
					return;
				selBackColor = value;
				Invalidate();
			}
		}

		void HCellChanged(object sender, EventArgs e)
		{
			if (nodes != null)
				MeasureNodes(nodes.AllNodes, true);
			RecalcSize();
			Invalidate();
		}

		void HSelectionChanged(object sender, TreeSelectionChangedEventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Added nodes and changed nodes are measured; nodes that come with a new child collection
		/// are measured when they have no size yet.
		/// </summary>
		protected virtual void HTreeChanged(object sender, TreeEventArgs e)
		{
			if (measuring)
				return;
			switch (e.EventType)
			{
				case TreeEventType.NodeAdded:
					MeasureNodes(e.Node.AllNodes, true);
					break;
				case TreeEventType.NodeChanged:
					MeasureNodes(new TreeNode[] { e.Node }, true);
					break;
				case TreeEventType.HierarchyChanged:
					if (e.Node != null)
						MeasureNodes(e.Node.AllNodes, false);
					break;
				case TreeEventType.NodeRemoved:
					foreach (TreeNode node in e.Node.AllNodes)
						Selection.Remove(node);
					break;
			}
			RecalcSize();
			Invalidate();
		}

		void MeasureNodes(IEnumerable<TreeNode> list, bool all)
		{
			measuring = true;
			try
			{
				foreach (TreeNode node in list)
				{
					if (all || node.Size.IsEmpty)
						node.Size = Cells[node].Measure(node);
				}
			}
			finally
			{
				measuring = false;
			}
		}

		void RecalcSize()
		{
			AutoScrollMinSize = nodes == null ? Size.Empty : nodes.TotalSize;
		}

		#endregion

		#region Geometry

		/// <summary>
		/// The row of a node in content coordinates, or an empty rectangle for a node not shown
		/// here.
		/// </summary>
		public Rectangle GetNodeRect(TreeNode node)
		{
			if (nodes == null)
				return Rectangle.Empty;
			return nodes.GetNodeRect(node);
		}

		/// <summary>
		/// The node or handle at a point in content coordinates, or null.
		/// </summary>
		public TreeLocation GetLocationAt(PointF p)
		{
			if (nodes == null)
				return null;
			TreeNode node = nodes.GetNodeAt(p.Y);
			if (node == null)
				return null;
			Rectangle r = nodes.GetNodeRect(node);
			if (p.X >= r.X - nodes.HandleOffset && p.X < r.X)
				return node.IsLeaf ? null : new TreeLocation(node, true);
			if (p.X >= r.X && p.X < r.Right)
				return new TreeLocation(node, false);
			return null;
		}

		public void ScrollToVisible(TreeNode node)
		{
			Rectangle r = GetNodeRect(node);
			if (!r.IsEmpty)
				ScrollToVisible((RectangleF)r);
		}

		#endregion

		#region Paint

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (nodes == null)
				return;
			RectangleF clip = ToClient(e.ClipRectangle);
			int offset = nodes.HandleOffset;
			int y = 0;
			TreeEnumerator en = new TreeEnumerator(nodes);
			while (en.MoveNext() && y <= clip.Bottom)
			{
				TreeNode node = en.Current;
				int h = node.Size.Height;
				if (y + h >= clip.Top)
				{
					int x = Level(node) * offset;
					if (!node.IsLeaf)
					{
						bool over = hover != null && hover == new TreeLocation(node, true);
						treeHandle.Draw(e.Graphics, new PointF(x - offset + 2, y + (h - 16) / 2f), node.Expanded, over);
					}
					Rectangle bounds = new Rectangle(x, y, node.Size.Width, h);
					Cells[node].Render(new TreeCellEventArgs(this, node), e.Graphics, bounds);
				}
				y += h;
			}
		}

		/// <summary>
		/// 1 for the nodes of <see cref="Nodes"/>, 2 for their children, and so on.
		/// </summary>
		int Level(TreeNode node)
		{
			int level = 1;
			for (TreeNodeCollection c = node.ParentCollection; c != nodes && c != null && c.ParentNode != null; c = c.ParentNode.ParentCollection)
				level++;
			return level;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion

		#region Mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			mouseDownNode = null;
			TreeLocation loc = GetLocationAt(ToClient(e.Location));
			if (loc == null)
				return;
			if (loc.Handle)
			{
				if (e.Button == MouseButtons.Left)
					loc.Node.Expanded = !loc.Node.Expanded;
				return;
			}
			if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
				return;
			downInSelected = Selection.IsSelected(loc.Node);
			mouseDownNode = loc.Node;
			// Ctrl adds or removes the node; a plain click makes it the only selected node.
			if ((ModifierKeys & Keys.Control) == Keys.Control)
				Selection.Xor(loc.Node);
			else
				Selection.SelectedNode = loc.Node;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			TreeLocation loc = GetLocationAt(ToClient(e.Location));
			if (loc != hover)
			{
				hover = loc;
				Invalidate();
			}
			if (e.Button != MouseButtons.Left || mouseDownNode == null)
				return;
			bool drag = false;
			switch (DragBehavior)
			{
				case DragBehavior.ClickAndDrag:
				case DragBehavior.Drag:
					drag = true;
					break;
				case DragBehavior.SelectAndDrag:
					drag = downInSelected;
					break;
			}
			if (!drag || Selection.IsEmpty)
				return;
			// A drag starts once the pointer is more than about two pixels from the press.
			Size s = (Size)LastMousePoint - (Size)MouseDownPoint;
			if (s.Width * s.Width + s.Height * s.Height > 5)
			{
				mouseDownNode = null;
				StartDraging();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			mouseDownNode = null;
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			TreeLocation loc = GetLocationAt(ToClient(e.Location));
			if (loc != null && !loc.Handle && e.Button == MouseButtons.Left)
				Cells[loc.Node].StartEditing(new TreeCellEventArgs(this, loc.Node));
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (hover != null)
			{
				hover = null;
				Invalidate();
			}
		}

		#endregion

		#region Keys

		/// <summary>
		/// Up and Down move the selection over the visible nodes, Left collapses or goes to the
		/// parent, Right expands.
		/// </summary>
		protected override bool ProcessDialogKey(Keys k)
		{
			if (IsEditing || nodes == null || nodes.Count == 0)
				return base.ProcessDialogKey(k);
			TreeNode node = Selection.SelectedNode;
			switch (k)
			{
				case Keys.Up:
				case Keys.Down:
					TreeNode next = nodes[0];
					if (node != null)
					{
						TreeEnumerator en = new TreeEnumerator(nodes, node);
						if (!(k == Keys.Down ? en.MoveNext() : en.MovePrevious()))
							return true;
						next = en.Current;
					}
					Selection.SelectedNode = next;
					ScrollToVisible(next);
					return true;
				case Keys.Left:
					if (node == null)
						return true;
					if (node.Expanded && !node.IsLeaf)
						node.Expanded = false;
					else if (node.ParentNode != null && nodes.Contains(node.ParentNode, true))
					{
						Selection.SelectedNode = node.ParentNode;
						ScrollToVisible(node.ParentNode);
					}
					return true;
				case Keys.Right:
					if (node != null && !node.IsLeaf)
						node.Expanded = true;
					return true;
			}
			return base.ProcessDialogKey(k);
		}

		#endregion

		#region Drag & Drop

		[Browsable(false), DefaultValue(DragBehavior.DoNotDrag)]
		public DragBehavior DragBehavior
		{
			get { return dragBehavior; }
			set { dragBehavior = value; }
		}

		/// <summary>
		/// Drags <see cref="DragValue"/> with a snapshot of the selected node; returns None when
		/// there is nothing to drag.
		/// </summary>
		public virtual DragDropEffects StartDraging()
		{
			if (IsEditing)
				return DragDropEffects.None;
			object value = DragValue();
			if (value == null)
				return DragDropEffects.None;
			return StartDraging(DragAllowedEffects(), value, (RectangleF)GetNodeRect(Selection.SelectedNode));
		}

		public virtual DragDropEffects DragAllowedEffects()
		{
			return DragDropEffects.All;
		}

		/// <summary>
		/// Override this to choose what is dragged; by default the selected node.
		/// </summary>
		public virtual object DragValue()
		{
			return Selection.SelectedNode;
		}

		#endregion

		#region Editing

		public virtual EditorManager EditorManager
		{
			get
			{
				if (editorManager == null)
					editorManager = new EditorManager(this);
				return editorManager;
			}
		}

		public bool IsEditing
		{
			get { return editorManager != null && editorManager.IsEditing; }
		}

		#endregion
	}
}
