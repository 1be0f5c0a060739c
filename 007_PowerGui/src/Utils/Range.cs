using System;

namespace PowerGui.Utils
{
	/// <summary>
	/// A closed range of integers [Minimum, Maximum]; the bounds may be given in either order.
	/// </summary>
	[Serializable]
	public struct Range : IComparable<Range>
	{
		readonly int minimum;
		readonly int maximum;

		public Range(int value)
			: this(value, value)
		{
		}

		public Range(int a, int b)
		{
			minimum = Math.Min(a, b);
			maximum = Math.Max(a, b);
		}

		public int Minimum { get { return minimum; } }
		public int Maximum { get { return maximum; } }

		/// <summary>
		/// Number of integers in the range, both bounds included.
		/// </summary>
		public int Length { get { return maximum - minimum + 1; } }

		public bool Contains(int value)
		{
			return value >= minimum && value <= maximum;
		}

		/// <summary>
		/// Orders by Minimum, then by Maximum.
		/// </summary>
		public int CompareTo(Range other)
		{
			int c = minimum.CompareTo(other.minimum);
			return c != 0 ? c : maximum.CompareTo(other.maximum);
		}

		public override string ToString()
		{
			return "[" + minimum + ", " + maximum + "]";
		}
	}
}
