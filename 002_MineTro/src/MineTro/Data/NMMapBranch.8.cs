namespace MineTro.Data {
	/// <summary>
	/// Rounded comes first, so it is the default value of a field of this type.
	/// </summary>
	public enum BoundaryCornerStyle {
		Rounded,
		Square,
		Chamfered
	}
	/// <summary>
	/// Values are implicit, 0 to 2, so reordering the members changes their numbers.
	/// </summary>
	public enum BranchExpands {
		Left,
		Right,
		BothSides
	}
	/// <summary>
	/// Values start at 1, so a default zero is not one of the named modes.
	/// </summary>
	public enum BranchOrderingMode {
		ClockwiseFromVertical = 1,
		ClockwiseFromHorizontal = 2,
		DownBothSidesRightFirst = 3,
		DownBothSidesLeftFirst = 4,
		Inherited = 5
	}
	/// <summary>
	/// Specifies the side of a child branch where the connection line from its parent attaches.
	/// </summary>
	public enum ConnectionSide {
		/// <summary>
		/// no override
		/// </summary>
		NoOverride,

		/// <summary>
		/// Connects the line using a natural side.
		/// </summary>
		Natural,

		/// <summary>
		/// Connects the line on the left side of child branch.
		/// </summary>
		Left,

		/// <summary>
		/// Connects the line on the right side of child branch.
		/// </summary>
		Right,

		/// <summary>
		/// Connects the line on the top of child branch.
		/// </summary>
		Top,

		/// <summary>
		/// Connects the line on the bottom of child branch.
		/// </summary>
		Bottom,

		/// <summary>
		/// Connects the line using vertical space.
		/// </summary>
		VerticalSpread,

		/// <summary>
		/// Connects the line using horizontal space.
		/// </summary>
		HorizontalSpread,
	}

	/// <summary>
	/// Specifies the connection line style for the connection of parent branch to its child branches.
	/// </summary>
	public enum ConnectionStyle {
		/// <summary>
		/// Not overriden.
		/// </summary>
		NoOverride,

		/// <summary>
		/// Hides the connection line.
		/// </summary>
		NoLine,

		/// <summary>
		/// Connects the line using a straight line.
		/// </summary>
		Straight,

		/// <summary>
		/// Connects the line using a arc.
		/// </summary>
		Arc,

		/// <summary>
		/// Connects the line using a curve.
		/// </summary>
		Curve,

		/// <summary>
		/// Connects the line using a elbow.
		/// </summary>
		Elbow,

		/// <summary>
		/// Connects the line using a rounded elbow.
		/// </summary>
		RoundedElbow,

		/// <summary>
		/// Connects the line using a sheared elbow.
		/// </summary>
		ShearedElbow,

		/// <summary>
		/// Connects the line using a angle.
		/// </summary>
		Angle,
	}
}
