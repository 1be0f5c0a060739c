using System;
using System.Windows.Forms;
using System.Drawing;

namespace PowerGui.Controls
{
	/// <summary>
	/// Provides event arguments for the <see cref="ContextMenuOpening"/> event.
	/// </summary>
	public class ContextMenuEventArgs : EventArgs
	{
		Point location;
		Control control;
		ContextMenuReason reason;

		/// <summary>
		/// Initializes the <see cref="ContextMenuEventArgs"/> instance.
		/// </summary>
		public ContextMenuEventArgs(ContextMenuReason reason, Control control, Point ctrlLocation)
		{
			// The control is required because ScreenLocation converts through it.
			if (control == null)
				throw new ArgumentNullException("control");
			this.reason = reason;
			this.control = control;
			// The location is relative to the control's client area.
			this.location = ctrlLocation;
		}
		/// <summary>
		/// Gets the location for the context menu.
		/// </summary>
		public Point ControlLocation { get { return location; } }
		/// <summary>
		/// Gets the location for the context menu in screen coordinates.
		/// </summary>
		public Point ScreenLocation { get { return control.PointToScreen(location); } }
		/// <summary>
		/// Gets the control for the context menu.
		/// </summary>
		public Control Control { get { return control; } }
		/// <summary>
		/// Gets the reason for why the context menu is called to activated.
		/// </summary>
		public ContextMenuReason Reason { get { return reason; } }
	}
}
