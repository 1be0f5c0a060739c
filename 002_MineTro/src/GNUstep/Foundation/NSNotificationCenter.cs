namespace GNUstep.Foundation {
	/// <summary>
	/// A delegate for receiving notifications.
	/// </summary>
	/// <param name="notif">The notification that was posted</param>
	public delegate void NSCallback(NSNotification notif);

	/// <summary>
	/// specifies to a notification center how notifications should be posted.
	/// </summary>
	public enum NSPostingStyle {
		/// <summary>
		/// Post notification when run loop is idle.
		/// </summary>
		NSPostWhenIdle = 0,

		/// <summary>
		/// Post notification as soon as posible.
		/// </summary>
		NSPostASAP = 1,

		/// <summary>
		/// Post notification IMMEDIATELY.
		/// </summary>
		NSPostNow = 2
	}
}
