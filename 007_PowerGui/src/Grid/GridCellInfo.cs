/*
 * Describes one grid cell to cell renderers and editors through ICellInfo, reading every property
 * live from the owning GridView and its model instead of caching it. Header locations map to the
 * model's column names and to header rectangles, while data cells read and write model values;
 * negative row or column indexes give null or are ignored.
 */
namespace PowerGui.Grid
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	using PowerGui.Cells;
	using PowerGui.Controls;

	public class GridCellInfo : ICellInfo
	{
		public GridCellInfo(GridView grid, int row, int col)
			: this(grid, new CellLocation(row, col))
		{
			 
		}

		public GridCellInfo(GridView grid, CellLocation loc)
		{
			view = grid;
			location = loc;
			if (grid == null)
				throw new ArgumentNullException("grid");
		}

		GridView view;
		public GridView GridView { get { return view; } }

		CellLocation location;
		public CellLocation Location { get { return location; } }

		public object CellType
		{
			get
			{
				IGridModel model = view.GridModel;
				// Negative coordinates never reach the model; they give null.
				if (model == null || location.Row < 0 || location.Column < 0)
					return null;
				return model.GetCellType(location.Row, location.Column);
			}
		}

		public bool IsSelected { get { return view.Selection.IsSelected(location); } }
		/// <summary>
		/// True only while the grid holds mouse capture and this is the cell where the button went
		/// down.
		/// </summary>
		public bool IsCapture { get { return view.Capture && view.MouseDownCell == location; } }
		public bool IsFocused { get { return location == view.FocusedCell; } }
		public bool IsEnabled { get { return view.Enabled; } }
		public bool IsMouseHover { get { return location == view.MouseHoverCell; } }

		public Color SelectedBackground { get { return view.SelectedBackground; } }

		public Control HostControl { get { return GridView; } }

		public EditorManager EditorManager {get { return view.EditorManager; } }

		public object Value
		{
			get
			{
				IGridModel model = view.GridModel;
				if (model == null)
					return null;
				if (view.IsHeader(location))
				{
					// A header cell shows its column's name from the model; a header at column -1
					// has no name and yields null.
					if (location.Column == -1)
						return null;
					return model.GetColumnName(location.Column);
				}
				if (location.Row < 0 || location.Column < 0)
					return null;
				return model[location.Row, location.Column];
			}
			set
			{
				if (view.IsHeader(location))
					return; // не может менять заголовок
				IGridModel model = view.GridModel;
				if (model == null || location.Row < 0 || location.Column < 0)
					return;
				model[location.Row, location.Column] = value;
			}
		}

		public Rectangle ClientCellRect
		{
			get
			{
				if (view.IsHeader(location))
					return view.GetHeaderRect(location);
				Rectangle r = view.GetCellRect(location.Row, location.Column);
				if (GridView.ShowColumnGrid)
					r.Width -= 1; // для проведения правой границы ячейки
				if (GridView.ShowRowGrid)
					r.Height -= 1; // для проведения нижней границы ячейки
				return r;
			}
		}

		public Rectangle ControlCellRect
		{
			get
			{
				// ClientCellRect, with the grid-line trimming already applied, is converted
				// through the view to control coordinates.
				return view.ToControl((RectangleF)this.ClientCellRect);
			}
		}

		public Matrix ClientTransform()
		{
			return view.ClientTransform();
		}
	}
}
