namespace PowerGui.Cells
{
	/// <summary>
	/// The look of a <see cref="StateButtonCell"/>.
	/// </summary>
	public enum StateButtonCellType
	{
		CheckBox,
		RadioButton
	}
}
