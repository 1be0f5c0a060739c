using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// Returns the screen rectangle of a form that a <see cref="FormSnapper"/> snaps on.
	/// </summary>
	public delegate Rectangle GetSnapRectangle(Form form);
}
