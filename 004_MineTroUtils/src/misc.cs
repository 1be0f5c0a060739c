using System;
using System.Collections.Generic;
using System.Threading;

namespace MineTro.Utils
{
	/// <summary>
	/// A static helpe for collections.
	/// </summary>
	/// <typeparam name="T"> Type of the element of the collection.</typeparam>
	public static class CollectionHelper<T>
	{
		public static bool AreAllSameValue(IEnumerable<T> objects, Converter<T, object> getTarget)
		{
			object value;
			// Values are compared with Object.Equals, so boxed equal values count as the same.
			return AreAllSameValue<object>(objects, delegate(T obj) { return getTarget(obj); }, out value);
		}

		public static bool AreAllSameValue<K>(IEnumerable<T> objects, Converter<T, K> getValue, out K value)
		{
			value = default(K);
			bool hastarget;
			return AreAllSameValue(objects, delegate(T t) { return true; }, out hastarget, getValue, delegate(K k1, K k2) { return Object.Equals(k1, k2) ? 0 : 1; }, out value);
		}

		public static bool AreAllSameValue<K>(IEnumerable<T> objects, Converter<T, K> getValue, Comparison<K> cmp, out K value)
		{
			value = default(K);
			bool hastarget;
			return AreAllSameValue(objects, delegate(T t) { return true; }, out hastarget, getValue, cmp, out value);
		}

		public static bool AreAllSameValue<K>(IEnumerable<T> objects, Predicate<T> istarget, out bool hastarget, Converter<T, K> getValue, out K value)
		{
			return AreAllSameValue(objects, istarget, out hastarget, getValue, delegate(K k1, K k2) { return Object.Equals(k1, k2)?0:1; }, out value);
		}

		/// <summary>
		/// Returns true when no item matches, with hastarget false and value left at default. Only
		/// items passing istarget are compared against the first match's value; cmp must return 0
		/// for equal.
		/// </summary>
		public static bool AreAllSameValue<K>(IEnumerable<T> objects, Predicate<T> istarget, out bool hastarget, Converter<T, K> getvalue, Comparison<K> cmp, out K value)
		{
			hastarget = false;
			value = default(K);
			foreach (T o in objects)
			{
				if (istarget(o))
				{
					K v = getvalue(o);
					if (hastarget)
					{
						// The first difference ends the scan early with false; value keeps the
						// first target's value.
						if (cmp(value, v) == 0)
						{
						}
						else
							return false;
					}
					else
					{
						hastarget = true;
						value = v;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Provides thread-local storage of data.
	/// </summary>
	/// <typeparam name="T"> Type of data.</typeparam>
	public class ThreadLocal<T>
	{
		/// <summary>
		/// Allocates an unnamed data slot.
		/// </summary>
		private LocalDataStoreSlot slot = Thread.AllocateDataSlot();

		/// <summary>
		/// Gets or sets the value for the current thread.
		/// </summary>
		public virtual T Value
		{
			// On a thread that never set a value, the slot holds null, so the default value
			// of T is returned.
			get { object data = Thread.GetData(slot); return data == null ? default(T) : (T)data; }
			set { Thread.SetData(slot, value); }
		}

	}
}
