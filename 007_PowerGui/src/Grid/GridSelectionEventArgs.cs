using System;

namespace PowerGui.Grid
	{
	/// <summary>
	/// Indicates a grid selction has changed.
	/// </summary>
	public class GridSelectionEventArgs :	EventArgs
		{
		/// <summary>
		/// The index of a first corner row of the selection.
		/// </summary>
		public readonly int MinRow;
		/// <summary>
		/// The index of a second corner row of the selection.
		/// </summary>
		public readonly int MaxRow;
		/// <summary>
		/// The index of a first corner column of the selection.
		/// </summary>
		public readonly int MinColumn;
		/// <summary>
		/// The index of a second corner column of the selection.
		/// </summary>
		public readonly int MaxColumn;

		/// <summary>
		/// Initializes a new instance of the <see cref="GridSelectionEventArgs"/> class.
		/// </summary>
		public GridSelectionEventArgs()
			{
			// All four bounds at -1 is the value used when no cell is given.
			MinRow = -1;
			MaxRow = -1;
			MinColumn = -1;
			MaxColumn = -1;
			}

		/// <summary>
		/// Initializes a new instance of the <see cref="GridSelectionEventArgs"/> class
		/// for a single cell.
		/// </summary>
		/// <param name="row">Row index of the cell.</param>
		/// <param name="col">Column index of the cell.</param>
		public GridSelectionEventArgs(int row, int col)
			{
			MinRow = row;
			MaxRow = row;
			MinColumn = col;
			MaxColumn = col;
			}

		/// <summary>
		/// Initializes a new instance of the <see cref="GridSelectionEventArgs"/> class
		/// for a multiple cell grid artea.
		/// </summary>
		/// <param name="minrow">Row index of a first corner of the selection.</param>
		/// <param name="mincol">Column index of a first corner of the selection.</param>
		/// <param name="maxrow">Row index of a second corner of the selection.</param>
		/// <param name="maxcol">Column index of a second corner of the selection.</param>
		public GridSelectionEventArgs(int minrow, int mincol, int maxrow, int maxcol)
			{
			// The two corners may come in any order and are sorted so that Min <= Max on each
			// axis. For example, corners (5,2) and (1,7) give rows 1 to 5 and columns 2 to 7.
			MinRow = minrow < maxrow ? minrow : maxrow;
			MaxRow = minrow > maxrow ? minrow : maxrow;
			MinColumn = mincol < maxcol ? mincol : maxcol;
			MaxColumn = mincol > maxcol ? mincol : maxcol;
			}
		}
	}
