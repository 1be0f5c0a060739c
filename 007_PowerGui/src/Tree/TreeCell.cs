namespace PowerGui.Tree
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using PowerGui.Utils;

	/// <summary>
	/// Measures and paints a node of a <see cref="TreeView"/>: its image, 16 pixels square, then
	/// its value as text. The base cell does not edit.
	/// </summary>
	public class TreeCell
	{
		const int ImageSize = 16;
		const int ImageGap = 2;

		Font font = Control.DefaultFont;

		public virtual Font Font
		{
			get { return font; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				font = value;
			}
		}

		/// <summary>
		/// The text size, widened by the image and its gap when the node has one. Text measuring
		/// 40x13 with an image gives 58x16.
		/// </summary>
		public virtual Size Measure(TreeNode node)
		{
			Size s;
			using (ScreenGraphics sg = new ScreenGraphics())
				s = Size.Ceiling(sg.Graphics.MeasureString(Convert.ToString(node.Value), Font));
			if (node.Image != null)
			{
				s.Width += ImageSize + ImageGap;
				if (s.Height < ImageSize)
					s.Height = ImageSize;
			}
			return s;
		}

		/// <summary>
		/// Paints the node into bounds, given in the view's content coordinates. A selected node
		/// gets the highlight, paler while the view has no focus.
		/// </summary>
		public virtual void Render(TreeCellEventArgs e, Graphics g, Rectangle bounds)
		{
			TreeView view = e.TreeView;
			TreeNode node = e.Node;
			if (view.Selection.IsSelected(node))
			{
				int alpha = view.Focused ? 216 : 64;
				using (Brush b = new SolidBrush(Color.FromArgb(alpha, view.SelectedBackground)))
					g.FillRectangle(b, bounds);
			}
			int x = bounds.X;
			if (node.Image != null)
			{
				g.DrawImage(node.Image, x, bounds.Y + (bounds.Height - ImageSize) / 2, ImageSize, ImageSize);
				x += ImageSize + ImageGap;
			}
			string text = Convert.ToString(node.Value);
			SizeF ts = g.MeasureString(text, Font);
			g.DrawString(text, Font, Brushes.Black, x, bounds.Y + (bounds.Height - ts.Height) / 2);
		}

		/// <summary>
		/// Called when the node is double-clicked or F2 is pressed on it; returns whether an
		/// editor was opened.
		/// </summary>
		public virtual bool StartEditing(TreeCellEventArgs e)
		{
			return false;
		}
	}
}
