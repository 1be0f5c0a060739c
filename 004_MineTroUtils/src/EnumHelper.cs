#region Using Directives

using System;
using System.Collections.Generic;
using MineTro.Utils.Logging;

#endregion

namespace MineTro.Utils {

	/// <summary>
	/// Groups Enum helper methods.
	/// </summary>
	/// <typeparam name="T">A valid enum type.</typeparam>
	public static class EnumHelper<T> {
		/// <summary>
		/// Checked at run time because a C# generic constraint cannot require an enum type.
		/// </summary>
		static void CheckInputType() {
			if(typeof(T).IsEnum == false)
				throw new ArgumentException(string.Format("T ({0}) is not of type Enum", typeof(T).ToString()));
		}

		/// <summary>
		/// Continually invoking this method enumerates the values of T. When T's last value is
		/// obtained, the first value doesn't follow.
		/// </summary>
		/// <param name="value">A valid value of T.</param>
		/// <returns>The next value of T. If T doesn't define a next value relative to the
		/// specified value, this method returns the specified one.</returns>
		public static T NextValue(T value) {
			// An empty array excludes nothing.
			return NextValue(value, new T[0]);
		}

		/// <summary>
		/// Continually invoking this method enumerates the values of T. When T's last value is
		/// obtained, the first value doesn't follow.
		/// </summary>
		/// <param name="value">A valid value of T.</param>
		/// <param name="excludeValues">Values that must be excludes when enumerating T's next value.</param>
		/// <returns>The next value of T. If T doesn't define a next value relative to the
		/// specified value, this method returns the specified one.</returns>
		public static T NextValue(T value, params T[] excludeValues) {
			CheckInputType();

			// Enum.GetValues returns values ordered by their underlying value, and names that
			// share a value appear once per name. The next value after such a name can therefore
			// be the same value.
			List<T> allValues = new List<T>((T[])Enum.GetValues(typeof(T)));
			if(excludeValues != null && excludeValues.Length > 0)
				allValues.RemoveAll(obj => ((IList<T>)excludeValues).Contains(obj));

			return NextValueInSet(value, allValues);
		}

		/// <summary>
		/// Continually invoking this method enumerates the values in set <paramref name="set"/>
		/// of type T. When the last value is obtained, the first value doesn't follow.
		/// </summary>
		/// <param name="value">A valid value inside the set (parameter <paramref name="set"/>).</param>
		/// <param name="set">Set of possible values of type T.</param>
		/// <returns>The next value in the set T. If T doesn't define a next value relative to the
		/// specified value, this method returns the specified one.</returns>
		public static T NextValueInSet(T value, params T[] set) {
			return NextValueInSet(value, (IEnumerable<T>)set);
		}

		/// <summary>
		/// Continually invoking this method enumerates the values in set <paramref name="set"/>
		/// of type T. When the last value is obtained, the first value doesn't follow.
		/// </summary>
		/// <param name="value">A valid value inside the set (parameter <paramref name="set"/>).</param>
		/// <param name="set">Set of possible values of type T.</param>
		/// <returns>The next value in the set T. If T doesn't define a next value relative to the
		/// specified value, this method returns the specified one.</returns>
		public static T NextValueInSet(T value, IEnumerable<T> set) {
			CheckInputType();

			var values = new List<T>(set);
			int pos = values.IndexOf(value);
			if(pos != -1) {
				// After the last value the same value is returned: in {A, B, C}, C gives C.
				pos = (pos + 1 < values.Count) ? pos + 1 : pos;
				return values[pos];
			}

			// A value missing from the set, including an excluded one, is logged and returned
			// unchanged.
			Logger.Shared.Log(LogSeverity.O5_Error, 
				"value isn't contained in the filtered array",
				"returning same value");

			return value;
		}
	}
}
