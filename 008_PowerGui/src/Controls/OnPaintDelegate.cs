using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// Paints a frame of an <see cref="AnimatedScrolling"/>.
	/// </summary>
	public delegate void OnPaintDelegate(PaintEventArgs e);
}
