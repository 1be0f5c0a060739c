namespace PowerGui.Controls
{
	/// <summary>
	/// A control that takes the usual edit commands.
	/// </summary>
	public interface IEditTarget
	{
		void Cut();
		void Copy();
		void Paste();
		void Delete();
		void SelectAll();
		void Undo();
		void Redo();
	}
}
