using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// Action bound to a key in a <see cref="KeyHandler{T}"/>; returns true when the key was handled.
	/// </summary>
	public delegate bool KeyAction<T>(T view, Keys key);
}
