using System.Windows.Forms;
using System.ComponentModel;

namespace PowerGui.Controls
{
	/// <summary>
	/// Provides event arguments for <see cref="PopupCancelEventHandler"/>
	/// </summary>
	public class PopupCancelEventArgs : CancelEventArgs
	{
		Control popup;
        /// <summary>
        /// Handlers set Cancel to true to keep the popup open.
        /// </summary>
        public PopupCancelEventArgs(Control popup)
        {
            this.popup = popup;
            Cancel = false;
        }
		/// <summary>
		/// Gets the currently open <see cref="Control"/> instance.
		/// </summary>
		public Control Popup { get { return popup; } }
	}
}
