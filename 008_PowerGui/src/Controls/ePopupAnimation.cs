namespace PowerGui.Controls
{
	/// <summary>
	/// Specifies animation effect for opening and closing popups.
	/// </summary>
	public enum ePopupAnimation
	{
		/// <summary>
		/// Specifies no animation effect.
		/// </summary>
		None,
		/// <summary>
		/// Specifies animation effect is controlled by popup animation manager.
		/// </summary>
		ManagerControlled,
		/// <summary>
		/// System does slide animation for popups.
		/// </summary>
		Slide,
		/// <summary>
		/// System does unfold animation for popups.
		/// </summary>
		Unfold,
		/// <summary>
		/// System does fading animation for popups.
		/// </summary>
		Fade,
		/// <summary>
		/// System does random animation for popups from those available.
		/// </summary>
		Random,
		/// <summary>
		/// Specifies that system provides default animation when effect is chosen by animation manager at random.
		/// On systems where animation is available this would typically be SlideUp.
		/// </summary>
		SystemDefault
	}
}
