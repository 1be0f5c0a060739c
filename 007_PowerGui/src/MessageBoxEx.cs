/*
 * Passes each call straight to the matching MessageBox.Show overload, with the arguments
 * unchanged, and returns the DialogResult of the button the user pressed to close the box.
 */
using System.Windows.Forms;

namespace PowerGui
{
	/// <summary>
	/// Message boxes shown by PowerGui's controls.
	/// </summary>
	public static class MessageBoxEx
	{
		public static DialogResult Show(string text)
		{
			return MessageBox.Show(text);
		}

		public static DialogResult Show(string text, string caption)
		{
			return MessageBox.Show(text, caption);
		}

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}
}
