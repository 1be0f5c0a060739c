// Stand-in for TZ4Net's OlsonTimeZone (the TZ4Net library is not served by any registry).
// Only the members MineTro.Data's NMXmlHelper calls; the work is handed to the framework's TimeZoneInfo.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TZ4Net
{
	public sealed class OlsonTimeZone
	{
		private readonly TimeZoneInfo _zone;

		private OlsonTimeZone(TimeZoneInfo zone) { _zone = zone; }

		/// <summary>The zone of the given id; ArgumentException when no such zone is known.</summary>
		public static OlsonTimeZone GetTimeZone(string name)
		{
			try { return new OlsonTimeZone(TimeZoneInfo.FindSystemTimeZoneById(name)); }
			catch (TimeZoneNotFoundException e) { throw new ArgumentException("unknown time zone " + name, e); }
			catch (InvalidTimeZoneException e) { throw new ArgumentException("invalid time zone " + name, e); }
		}

		public static IEnumerable<string> AllNames
		{
			get { return TimeZoneInfo.GetSystemTimeZones().Select(z => z.Id).ToArray(); }
		}

		public string StandardName { get { return _zone.StandardName; } }
		public string DaylightName { get { return _zone.DaylightName; } }
		public TimeSpan RawUtcOffset { get { return _zone.BaseUtcOffset; } }
	}
}
