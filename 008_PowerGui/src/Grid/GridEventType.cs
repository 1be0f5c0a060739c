namespace PowerGui.Grid
{
	/// <summary>
	/// Specifies the type of change for grid model.
	/// </summary>
	public enum GridEventType
	{
		/// <summary>
		/// Values run 0 to 3 and are not flags; one type per event.
		/// </summary>
		ModelChange = 0x0,
		Insert = 0x0 + 1,
		Delete = 0x0 + 2,
		Update = 0x0 + 3
	}
}
