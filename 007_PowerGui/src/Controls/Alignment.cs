using System;

namespace PowerGui.Controls
{
	/// <summary>
	/// Represents alignment within 1-dimensional cell (interval)
	/// </summary>
	public struct Alignment
	{
		/// <summary>
		/// Text aligned to left
		/// </summary>
		public static readonly Alignment Left = new Alignment(0);

		/// <summary>
		/// Text aligned to right
		/// </summary>
		public static readonly Alignment Right = new Alignment(1);

		/// <summary>
		/// Text aligned to top
		/// </summary>
		public static readonly Alignment Top = new Alignment(0);

		/// <summary>
		/// Text aligned to bottom
		/// </summary>
		public static readonly Alignment Bottom = new Alignment(1);

		/// <summary>
		/// Text aligned to center
		/// </summary>
		public static readonly Alignment Center = new Alignment(0.5F);

		float align;

		/// <summary>
		/// C-tor
		/// </summary>
		/// <param name="where">Alignment (0 - left/top, 0.5 - center, 1 - right/bottom)</param>
		public Alignment(float where)
		{
			// Clamped to [0, 1], so Left equals Top and Right equals Bottom.
			if (where < 0) where = 0;
			if (where > 1) where = 1;

			align = where;
		}

		/// <summary>
		/// Returns the location
		/// </summary>
		public float Location
		{
			get { return align; }
		}

		/// <summary>
		/// Gets left position for the item
		/// </summary>
		/// <param name="cell_width">Cell width</param>
		/// <param name="item_width">Item width</param>
		/// <returns></returns>
		public int GetLocation(int cell_width, int item_width)
		{
			int free_space = cell_width - item_width;

			// When the item is wider than the cell, the alignment is mirrored and the roles are
			// swapped, which gives a zero or negative offset. With cell 40 and item 100: Left
			// gives 0, Center gives -30 and Right gives -60, keeping the item's right edge on the
			// cell's.
			if (free_space < 0)
			{
				// flip flop, because the cell is less then it's content
				Alignment alignment = new Alignment(1.0f - align);
				int loc = alignment.GetLocation(item_width, cell_width);

				return cell_width - item_width + loc;
			}

			// Cell 100, item 40, Center: 0.5 * 60 = 30. Math.Round rounds halves to even, so 2.5
			// becomes 2.
			return (int)Math.Round(align * free_space);
		}
	}
}
