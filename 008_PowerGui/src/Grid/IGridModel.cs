using System;

namespace PowerGui.Grid
{
    /// <summary>
	/// Represents the data model of a grid.
	/// </summary>
	/// <remarks>
	/// <para>While the convention of an Grid is 2 Dimensional, <see cref="IGridModel"/> only supports single dimension.
	/// This makes it far easier to abstract a dataset from databinding to multi-dimensional string arrays.</para></remarks>
	public interface IGridModel
	{
		/// <summary>
		/// Returns the Type of a grid cell.
		/// </summary>
		/// <param name="row">The row of the grid cell.</param>
		/// <param name="col">The column of the grid cell.</param>
		/// <returns></returns>
		object GetCellType(int row, int col);

		/// <summary>
		/// The number of rows in the model.
		/// </summary>
		int NumRows { get; }

		/// <summary>
		/// The number of columns in the model.
		/// </summary>
		int NumColumns { get; }

		/// <summary>
		/// Determines whether the cell can be edited.
		/// </summary>
		/// <param name="row">The row of the grid cell.</param>
		/// <param name="col">The column of the grid cell.</param>
		/// <returns></returns>
		bool IsEditable(int row, int col);

		/// <summary>
		/// Gets or sets an object from the model.
		/// </summary>
		/// <param name="row">The row of the grid cell.</param>
		/// <param name="col">The column of the grid cell.</param>
		/// <returns></returns>
		object this[int row, int col] { get; set; }

		/// <summary>
		/// Gets a string representing the column name for a column index.
		/// </summary>
		/// <param name="col">The column of the grid cell.</param>
		/// <returns></returns>
		string GetColumnName(int col);

		/// <summary>
		/// Occurs when model contents change.
		/// </summary>
		event GridEventHandler GridChanged;
	}
}
