namespace GNUstep.AppKit {
	using GNUstep.Foundation;

	/// <summary>
	/// Specifies how text is aligned.
	/// </summary>
	public enum NSTextAlignment {
		/// <summary>
		/// Align the text to the left.
		/// </summary>
		NSLeftTextAlignment = 0,

		/// <summary>
		/// Align the text to the right.
		/// </summary>
		NSRightTextAlignment = 1,

		/// <summary>
		/// Center align the text.
		/// </summary>
		NSCenterTextAlignment = 2,

		/// <summary>
		/// Right and left align the text.
		/// </summary>
		NSJustifiedTextAlignment = 3,

		/// <summary>
		/// Use the natural alignment for the language.
		/// </summary>
		NSNaturalTextAlignment = 4,
	}

	/// <summary>
	/// The direction for a write operation.
	/// </summary>
	public enum NSWritingDirection {
		/// <summary>
		/// This direction option is appropriate for Latin-based character systems like English.
		/// </summary>
		NSWritingDirectionLeftToRight = 0,

		/// <summary>
		/// This write direction is appropriate for Arabic and Hebrew.
		/// </summary>
		NSWritingDirectionRightToLeft = 1,

		/// <summary>
		/// The writing direction is determined based on the specified language.
		/// </summary>
		NSWritingDirectionNatural = -1,
	}
}
