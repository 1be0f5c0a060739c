namespace PowerGui.Controls
{
	/// <summary>
	/// The effect used when a popup is shown.
	/// </summary>
	public enum AnimationType
	{
		/// <summary>
		/// The popup is shown at once.
		/// </summary>
		None,
		/// <summary>
		/// The popup fades in (AW_BLEND).
		/// </summary>
		Fade,
		/// <summary>
		/// The popup slides in along its <see cref="AnimationDirection"/> (AW_SLIDE).
		/// </summary>
		Slide
	}
}
