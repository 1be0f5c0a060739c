namespace PowerGui.Controls
{
	/// <summary>
	/// The direction of a sliding popup. The values are the AnimateWindow direction flags.
	/// </summary>
	public enum AnimationDirection
	{
		/// <summary>
		/// From top to bottom (AW_VER_POSITIVE).
		/// </summary>
		Downward = 0x4
	}
}
