using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace PowerGui.Controls
{
	/// <summary>
	/// Provides method to manage an editor upon a "host" control
	/// </summary>
	public class EditorManager : IDisposable
	{
		PopupControl edit_popup;
		readonly Control host;
		EditorType editType;
		IEditor editor;
		Control editControl;
		Rectangle floatingCell;
		/// <summary>
		/// While true, IsEditing reports false. Stop or cancel calls triggered by focus or parent
		/// changes during setup then find no session and do nothing.
		/// </summary>
		bool starting;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="hostingControl">The editors' host control</param>
		public EditorManager(Control hostingControl)
		{
			this.host = hostingControl;
			if (host == null)
				throw new ArgumentNullException("hostingControl");
		}
		/// <summary>
		/// Release resources associated with this object
		/// </summary>
		public virtual void Dispose()
		{
			CancelEditing();
			if (edit_popup != null)
				edit_popup.Dispose();
		}

		/// <summary>
		/// Gets host control for editors
		/// </summary>
		public Control Host
		{
			get
			{
				return this.host;
			}
		}

		/// <summary>
		/// Begins an editing session for the specified cell.
		/// </summary>
		/// <param name="editor">Editor implementation for the cell being edited</param>
		/// <param name="type">Specifies how editControl will be integrated into host</param>
		/// <param name="rect">Represents cell coordinates within host's client rectangle</param>
		/// <returns>True if editor begins work, otherwise false</returns>
		/// <remarks>
		/// The component DOES NOT dispose the editor control.
		/// </remarks>
		public bool StartEditing(IEditor editor, EditorType type, Rectangle rect)
		{
			return StartEditing(editor, type, rect, Size.Empty);
		}
		/// <summary>
		/// Begins an editing session for the specified cell.
		/// In any moment only one cell's editor can be active.
		/// Calling StartEditing will cancel editing for any active cell, then start a new one.
		/// </summary>
		/// <param name="editor">Editor instance to start editing</param>
		/// <param name="type">Specifies how editControl will be integrated into host</param>
		/// <param name="rect">
		/// Represents editor bounds, relative to host's DisplayRectangle.
		/// If type is Floating then this parameter locates the "cell" below which floating-window apears.
		/// </param>
		/// <param name="size">
		/// If type is Floating, then this represnets the size of the floating-window.
		/// </param>
		/// <returns>True if editor begins work, otherwise false</returns>
		/// <remarks>
		/// If type is Floating, then the floating-window will be owned by host window,
		/// the floating-window will be closed automatically when the user clicks outside the window.
		/// </remarks>
		public bool StartEditing(IEditor editor, EditorType type, Rectangle rect, Size size)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}
			// An editor without a control is refused with false, and the current session is left
			// unchanged.
			if (editor.EditingControl == null)
			{
				return false;
			}
			if (type == EditorType.Floating)
			{
				if (size.Width < 0 || size.Height < 0)
				{
					throw new ArgumentException("Floating EditorType with negative size");
				}
			}
			// For the same editor and control, the editor is only resized and repositioned. No
			// events are raised and the editor is not notified again.
			if (editor == this.editor && editor.EditingControl == editControl)
			{
				FloatingSize = size;
				EditorBounds = rect;
				return true;
			}
			// The active session must stop first. If Bulk validation fails, the old session stays
			// active and false is returned.
			if (IsEditing)
			{
				if (!StopEditing())
				{
					return false;
				}
			}
			try
			{
				this.starting = true;

				this.editControl = editor.EditingControl;
				this.editor = editor;
				this.editType = type;

				switch (type)
				{
					case EditorType.Bulk:
						// member host.Validating raised when user clickes outside of editor area (but inside a control)
						// member editControl.Validating raised when user moves focus to another control
						editControl.CausesValidation = true;
						editControl.Validating += new System.ComponentModel.CancelEventHandler(editControl_Validating);
						editControl.Validated += new EventHandler(editControl_Validated);
						// Bulk adds validation hooks, then uses the same inline placement as
						// Continuous.
						goto case EditorType.Continuous;
					case EditorType.Continuous:
						editControl.Dock = DockStyle.None;
						editControl.Anchor = AnchorStyles.None;
						// Bounds are set before parenting so the control appears at the cell right
						// away.
						EditorBounds = rect;
						editControl.Parent = this.Host;
						editControl.SendToBack();
						break;
					case EditorType.Floating:
						if(edit_popup==null)
						{
							edit_popup = new PopupControl();
							edit_popup.PoppingChanged +=
								new EventHandler(edit_popup_VisibleChanged);
						}
						// One popup is reused for all floating sessions, so the previous editor
						// control is removed from it first.
						edit_popup.Controls.Clear();
						editControl.Parent = edit_popup;
						editControl.Location = new Point(0,0);
						// The popup is sized before Popup so that the location rules use the
						// requested size, or the editor's size when none is given.
						if (!size.IsEmpty)
							editControl.Size = size;
						edit_popup.Size = editControl.Size;

						edit_popup.Popup(Host, rect);
						break;
					default:
						// Clearing the editor leaves no half-started session when the exception
						// escapes.
						this.editor = null;
						throw new ArgumentException("Unknow EditorType");
				}

				// ensure editControl get focus
				editControl.Focus();

			}
			finally
			{
				this.starting = false;
			}
			// These run after starting is cleared, so handlers already see IsEditing as true.
			editor.EditingStarted();
			OnEditingSarted(EventArgs.Empty);
			return true;
		}

		private void editControl_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (EditorValidating != null)
				EditorValidating(this, e);
		}
		private void editControl_Validated(object sender, EventArgs e)
		{
			// Validation has already passed here, so ValidateChildren is skipped to avoid
			// validating twice.
			StopEditing(true);
		}

		void edit_popup_VisibleChanged(object sender, EventArgs e)
		{
			// Closing the popup, for example by clicking outside it, ends the session as a normal
			// stop. A failed stop does not reopen it.
			if (!edit_popup.Popping)
			{
				StopEditing();
			}
		}


		/// <summary>
		/// Occurs before editor is validating, for the limited EditorType types.
		/// </summary>
		/// <seealso cref="CancelEventHandler"/><seealso cref="IEditor.EditingValidating"/>
		/// <remarks>
		/// Editor "Bulk" only.
		/// </remarks>
		public event CancelEventHandler EditorValidating;
		/// <summary>
		/// Occurs after the editor is started.
		/// </summary>
		public event EventHandler EditingStarted;
		/// <summary>
		/// Occurs after the editor is stoped.
		/// </summary>
		public event EventHandler EditingStopped;
		/// <summary>
		/// Occurs when an editing session is cancelled.
		/// </summary>
		public event EventHandler EditingCanceled;

		/// <summary>
		/// Raises a <see cref="EditingStopped"/> event
		/// </summary>
		/// <param name="e">An EventArgs object that contains the event data.</param>
		/// <seealso cref="EventHandler"/>
		protected virtual void OnEditingStopped(EventArgs e)
		{
			if (EditingStopped != null)
				EditingStopped(this, e);
		}
		/// <summary>
		/// Raises a <see cref="EditingCanceled"/> event
		/// </summary>
		/// <param name="e">An EventArgs object that contains the event data.</param>
		/// <seealso cref="EventHandler"/>

		protected virtual void OnEditingCanceled(EventArgs e)
		{
			if (EditingCanceled != null)
				EditingCanceled(this, e);
		}
		/// <summary>
		/// Raises a <see cref="EditingStarted"/> event
		/// </summary>
		/// <param name="e">An EventArgs object that contains the event data.</param>
		/// <seealso cref="EventHandler"/>

		protected virtual void OnEditingSarted(EventArgs e)
		{
			if (EditingStarted != null)
				EditingStarted(this, e);
		}


		/// <summary>
		/// Attempts to stop editing session
		/// </summary>
		/// <returns>
		/// True if successfully terminal editing session (or if no editing) otherwise false.</returns>
		/// <seealso cref="EditingStopped"/>
		/// <seealso cref="IEditor"/><seealso cref="EditingCanceled"/>
		public bool StopEditing()
		{
			return StopEditing(false);
		}
		bool StopEditing(bool validated)
		{
			if (!IsEditing)
				return true;

			if (editType == EditorType.Bulk)
			{
				// Bulk requires every child of the form to validate. On failure the session stays
				// open and false is returned.
				if (!validated && !editControl.FindForm().ValidateChildren())
				{
					return false;
				}
			}

			if (editor != null)
			{
				// The editor is told before its control is detached. CancelEditing then raises
				// EditingCanceled, so a successful stop raises EditingCanceled and then
				// EditingStopped.
				editor.EditingStopped();
			}
			CancelEditing();
			OnEditingStopped(EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Stop editing session
		/// </summary>
		/// <seealso cref="EditingCanceled"/>
		public void CancelEditing()
		{
			if (!IsEditing)
				return;

			switch (editType)
			{
				case EditorType.Bulk:
					editControl.Validating -= editControl_Validating;
					editControl.Validated -= editControl_Validated;
					goto case EditorType.Continuous;
				case EditorType.Continuous:
					// The control is only detached and is not disposed. The caller owns it.
					editControl.Parent = null;
					editor = null;
					break;
				case EditorType.Floating:
					// The editor is cleared before Hide, so any stop reached while the popup
					// closes finds no session and does nothing.
					editor = null;
					edit_popup.Hide();
					editControl.Parent = null;
					break;
			}

			// EditingCanceled fires only when a session was active.
			OnEditingCanceled(EventArgs.Empty);
		}

		/// <summary>
		/// Indicates whother the control is in edit mode.
		/// </summary>
		public bool IsEditing
		{
			get
			{
				// A non-null editor is not enough. During StartEditing the session counts as not
				// started.
				return editor != null && !starting;
			}
		}
		/// <summary>
		/// Gets the <b>IEditor</b> implementation associated with the current cell being edited.
		/// </summary>
		public IEditor Editor
		{
			get
			{
				return editor;
			}
		}
		/// <summary>
		/// Gets how the <see cref="Editor"/> is integrated with <see cref="Host"/>.
		/// </summary>
		public EditorType EditorType
		{
			get
			{
				return editType;
			}
		}
		/// <summary>
		/// Gets or sets portion of <see cref="Host" />'s display rectangle occupied by editor.
		/// </summary>
		public Rectangle EditorBounds
		{
			get
			{
				switch (editType)
				{
					case EditorType.Bulk:
					case EditorType.Continuous:
						return editControl.Bounds;
					case EditorType.Floating:
						return floatingCell;
					default:
						return Rectangle.Empty;
				}
			}
			set
			{

				switch (editType)
				{
					case EditorType.Bulk:
					case EditorType.Continuous:
						editControl.Bounds = value;
						break;
					case EditorType.Floating:
					// The point beneath the value
						floatingCell = value;
						Rectangle cell = Host.RectangleToScreen(floatingCell);
						Rectangle work = Screen.FromControl(Host).Bounds;
						Size sz = edit_popup.Size;

						Point pt = new Point(cell.X, cell.Bottom);
						if (pt.X + sz.Width > work.Right)
						{
							pt.X = work.Right - sz.Width;
						}
						if (pt.X < work.Left)
						{
							pt.X = work.Left;
						}
						if (pt.Y + sz.Height > work.Bottom && cell.Y - sz.Height >= work.Top)
						{
							pt.Y = cell.Y - sz.Height;
						}
						edit_popup.Location = pt;
						break;
				}
			}
		}
		/// <summary>
		/// Gets or sets the size of Floating edit window. Only meaningful when <see cref="StartEditing(IEditor, EditorType, Rectangle)"/> with EditType.Floating.
		/// </summary>
		public Size FloatingSize
		{
			get
			{
				return this.edit_popup.Size;
			}
			set
			{
				// Outside a floating session the value is ignored. The popup and the editor
				// control are kept at the same size.
				if (IsEditing && editType == EditorType.Floating)
				{
					this.edit_popup.Size = value;
					this.editControl.Size = value;
				}
			}
		}
	}
}
