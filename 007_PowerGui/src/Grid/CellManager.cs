using System;
using System.Collections.Generic;
using PowerGui.Cells;

namespace PowerGui.Grid
{
	/// <summary>
	/// Picks the cell renderer of a grid cell by the cell type its model reports; the grid
	/// counterpart of <see cref="PowerGui.Tree.TreeCellManager"/>.
	/// </summary>
	public class CellManager
	{
		Dictionary<object, Cell> cellType;
		Cell defaultV = new StringCell();

		public CellManager()
		{
		}

		/// <summary>
		/// Lookups never return null; cells whose type has no entry get the default.
		/// </summary>
		public virtual Cell this[GridCellInfo info]
		{
			get { return this[info.CellType]; }
		}

		/// <summary>
		/// Assigning null removes the entry for that type.
		/// </summary>
		public virtual Cell this[object type]
		{
			get
			{
				Cell cell;
				if (type == null || cellType == null || !cellType.TryGetValue(type, out cell))
					return DefaultValue;
				return cell;
			}
			set
			{
				if (type == null)
					throw new ArgumentNullException("type");
				if (value == null)
				{
					if (cellType != null)
						cellType.Remove(type);
					return;
				}
				if (cellType == null)
					cellType = new Dictionary<object, Cell>();
				cellType[type] = value;
			}
		}

		/// <summary>
		/// Null is replaced by a plain Cell, so the default is never null.
		/// </summary>
		public virtual Cell DefaultValue
		{
			get { return defaultV; }
			set
			{
				if (value == null)
					value = new Cell();
				defaultV = value;
			}
		}
	}
}
