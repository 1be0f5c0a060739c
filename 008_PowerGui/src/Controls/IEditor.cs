using System.Windows.Forms;

namespace PowerGui.Controls
{
	/// <summary>
	/// An editor run by an <see cref="EditorManager"/>.
	/// </summary>
	public interface IEditor
	{
		/// <summary>
		/// The control placed over the host while editing; null refuses the session.
		/// </summary>
		Control EditingControl { get; }
		/// <summary>
		/// Called once the control is shown and focused.
		/// </summary>
		void EditingStarted();
		/// <summary>
		/// Called when the session ends normally, before the control is removed.
		/// </summary>
		void EditingStopped();
	}
}
