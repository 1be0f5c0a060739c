namespace PowerGui.Tree
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using PowerGui.Controls;

	/// <summary>
	/// A <see cref="TreeCell"/> that edits the node's value as the Text of a T placed over the
	/// node. Enter keeps the text, Escape drops it.
	/// </summary>
	public class DefaultTreeCell<T> : TreeCell, IEditor where T : Control, new()
	{
		T editor;
		TreeCellEventArgs editing;

		/// <summary>
		/// The editing control, made on first use and kept for every later session.
		/// </summary>
		public T Editor
		{
			get
			{
				if (editor == null)
				{
					editor = new T();
					editor.KeyDown += HEditorKeyDown;
				}
				return editor;
			}
		}

		public override bool StartEditing(TreeCellEventArgs e)
		{
			EditorManager manager = e.TreeView.EditorManager;
			if (!manager.StopEditing())
				return false;
			editing = e;
			Editor.Text = Convert.ToString(e.Node.Value);
			Rectangle r = e.TreeView.ToControl((RectangleF)e.TreeView.GetNodeRect(e.Node));
			if (e.Node.Image != null)
			{
				r.X += 18;
				r.Width -= 18;
			}
			if (r.Width < Editor.Width)
				r.Width = Editor.Width;
			return manager.StartEditing(this, EditorType.Bulk, r);
		}

		Control IEditor.EditingControl
		{
			get { return Editor; }
		}

		void IEditor.EditingStarted()
		{
		}

		void IEditor.EditingStopped()
		{
			if (editing == null)
				return;
			editing.Node.Value = Editor.Text;
			editing = null;
		}

		void HEditorKeyDown(object sender, KeyEventArgs e)
		{
			if (editing == null)
				return;
			EditorManager manager = editing.TreeView.EditorManager;
			switch (e.KeyCode)
			{
				case Keys.Enter:
					e.Handled = true;
					manager.StopEditing();
					break;
				case Keys.Escape:
					e.Handled = true;
					editing = null;
					manager.CancelEditing();
					break;
			}
		}
	}
}
