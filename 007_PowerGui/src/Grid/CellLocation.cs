namespace PowerGui.Grid
{
	/// <summary>
	/// A cell of a grid by row and column. -1 stands for the header row or column, and
	/// <see cref="Empty"/> (-2, -2) for no cell.
	/// </summary>
	public struct CellLocation
	{
		public static readonly CellLocation Empty = new CellLocation(-2, -2);

		public int Row;
		public int Column;

		public CellLocation(int row, int col)
		{
			Row = row;
			Column = col;
		}

		public override bool Equals(object o)
		{
			if (!(o is CellLocation))
				return false;
			return this == (CellLocation)o;
		}

		public override int GetHashCode()
		{
			return (Row << 16) ^ Column;
		}

		public static bool operator ==(CellLocation a, CellLocation b)
		{
			return a.Row == b.Row && a.Column == b.Column;
		}

		public static bool operator !=(CellLocation a, CellLocation b)
		{
			return !(a == b);
		}
	}
}
