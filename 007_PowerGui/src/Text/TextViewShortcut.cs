using System;
using System.Windows.Forms;

namespace PowerGui.Text
{
	/// <summary>
	/// The keys of a <see cref="TextView"/>'s commands. A key set to Keys.None does nothing.
	/// </summary>
	public class TextViewShortcut
	{
		public Keys KeyUndo = Keys.Control | Keys.Z;
		public Keys KeyRedo = Keys.Control | Keys.Y;
		public Keys KeySmallerFont = Keys.Control | Keys.Shift | Keys.Oemcomma;
		public Keys KeyBiggerFont = Keys.Control | Keys.Shift | Keys.OemPeriod;
		public Keys KeyToggleBold = Keys.Control | Keys.B;
		public Keys KeyToggleItalic = Keys.Control | Keys.I;
		public Keys KeyToggleUnderline = Keys.Control | Keys.U;
		public Keys KeyCut = Keys.Control | Keys.X;
		public Keys KeyCopy = Keys.Control | Keys.C;
		public Keys KeyPaste = Keys.Control | Keys.V;
		public Keys KeyCopyStyle = Keys.Control | Keys.Shift | Keys.C;
		public Keys KeyPasteStyle = Keys.Control | Keys.Shift | Keys.V;
		public Keys KeyInsertPic = Keys.Control | Keys.Insert;
		public Keys KeyLink = Keys.Control | Keys.L;
		public Keys KeyRemoveLink = Keys.Control | Keys.Shift | Keys.L;

		/// <summary>
		/// Runs the command of key on view. Delete and Ctrl+A, which have no settable key, delete
		/// and select all.
		/// </summary>
		/// <returns>true when key is a command key.</returns>
		public bool HandleKey(Keys key, TextView view)
		{
			if (key == Keys.None)
				return false;
			if (key == KeyUndo)
				view.Undo();
			else if (key == KeyRedo)
				view.Redo();
			else if (key == KeySmallerFont)
				view.SelectionSmaller();
			else if (key == KeyBiggerFont)
				view.SelectionBigger();
			else if (key == KeyToggleBold)
				view.Bold = !view.Bold;
			else if (key == KeyToggleItalic)
				view.Italic = !view.Italic;
			else if (key == KeyToggleUnderline)
				view.Underline = (byte)(view.Underline == 0 ? 1 : 0);
			else if (key == KeyCut)
				view.Cut();
			else if (key == KeyCopy)
				view.Copy();
			else if (key == KeyPaste)
				view.Paste();
			else if (key == KeyCopyStyle)
				view.CopyTextStyle();
			else if (key == KeyPasteStyle)
				view.PasteTextStyle();
			else if (key == KeyInsertPic)
				view.InsertPicture();
			else if (key == KeyLink)
				view.SetSelectionLink();
			else if (key == KeyRemoveLink)
				view.Link = null;
			else if (key == Keys.Delete)
				view.SelectionDelete();
			else if (key == (Keys.Control | Keys.A))
				view.SelectAll();
			else
				return false;
			return true;
		}
	}
}
