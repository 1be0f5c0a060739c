using System.Drawing;
using System.Windows.Forms;
using PowerGui.Controls;

namespace PowerGui.Cells
{
	/// <summary>
	/// What a cell renderer knows of the cell it paints, measures or edits.
	/// </summary>
	public interface ICellInfo
	{
		/// <summary>
		/// The control that shows the cell.
		/// </summary>
		Control HostControl { get; }
		/// <summary>
		/// The cell bounds in the host's content coordinates.
		/// </summary>
		Rectangle ClientCellRect { get; }
		/// <summary>
		/// The cell bounds in the host's control coordinates.
		/// </summary>
		Rectangle ControlCellRect { get; }
		EditorManager EditorManager { get; }
		bool IsCapture { get; }
		bool IsEnabled { get; }
		bool IsFocused { get; }
		bool IsMouseHover { get; }
		bool IsSelected { get; }
		Color SelectedBackground { get; }
		object Value { get; set; }
	}
}
