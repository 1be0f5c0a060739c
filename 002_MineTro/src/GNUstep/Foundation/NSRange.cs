/*
 * Value type for a span given by an unsigned location and length. It has value equality, so it can
 * serve as the attribute dictionary key in NSMutableAttributedString, and an overlap test.
 */
using System;

namespace GNUstep.Foundation
{
    [Serializable]
	public struct NSRange : IEquatable<NSRange>
	{
		public uint location;
		public uint length;
		
		public NSRange(uint loc, uint len)
		{
			location = loc;
			length = len;
		}
        public bool IsInRange(NSRange range)
        {
            // check for intersections
            uint rangeEndLocation = location + length;
            uint rangeEndLocation2 = range.location + range.length;
            if ( this == range)
            {
                return true;
            }
            // End points are exclusive. For (0,5) and (5,5) the ends are 5 and 10, and 5 > 5
            // fails, so adjacent ranges do not count as overlapping, while (0,10) and (5,10) do.
            if ((rangeEndLocation2 <= rangeEndLocation && rangeEndLocation2 > location) ||
                (rangeEndLocation <= rangeEndLocation2 && rangeEndLocation > range.location))
            {
                // if there is overlap between the ranges
                return true;
            }
            // This catches empty ranges that the overlap test misses. With (0,10) and (0,0), end 0
            // is not greater than 0, but 0..0 lies within 0..10.
            if ((range.location >= location && rangeEndLocation2 <= rangeEndLocation) ||
                (location >= range.location && rangeEndLocation <= rangeEndLocation2))
            {
                // if there is a totally engulfing range match
                return true;
            }
            return false;
        }
        public override bool Equals(object obj)
        {
            return obj is NSRange && Equals((NSRange)obj);
        }

        public bool Equals(NSRange other)
        {
            if (this.location == other.location &&
                this.length == other.length)
            {
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // The << operator binds tighter than ^, so this is (location << 16) ^ length; equal
            // ranges always hash alike, which matches Equals.
            return this.location.GetHashCode() << 16 ^ this.length.GetHashCode();
        }
        public static bool operator != (NSRange one, NSRange two)
        {
            return !one.Equals(two);
        }
        public static bool operator == (NSRange one, NSRange two)
        {
            return one.Equals(two);
        }
    }
}
