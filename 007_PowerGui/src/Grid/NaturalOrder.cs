/*
 * Represents the identity ordering 0 to length-1 as a read-only list that stores no elements. The
 * indexer, IndexOf and the enumerator return the index or position itself, and every member that
 * would change the list throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace PowerGui.Grid
{
	class NaturalOrder : IList<int>
	{
		int length;

		public NaturalOrder(int length)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException("length");
			this.length = length;
		}
		#region IList<int> Members

		public int this[int index]
		{
			get { return index; }
		}

		public int Length { get { return length; } }

		/// <summary>
		/// Returns the inverse permutation, which maps each value of order back to its position. A
		/// NaturalOrder is returned unchanged because it is its own inverse; for example, [2, 0, 1]
		/// inverts to [1, 2, 0].
		/// </summary>
		public static IList<int> Invert(IList<int> order)
		{
			if (order is NaturalOrder)
				return order;
			var bool_array = new int[order.Count];

			// Create list of sorted indexes
			for (int i = 0; i < bool_array.Length; i++)
			{
				// -1 marks a slot that has not been filled yet, so a value that appears twice in
				// order is caught and rejected with ArgumentException.
				bool_array[i] = -1;
			}

			for (int i = 0; i < bool_array.Length; i++)
			{
				int pos = order[i];
				if (bool_array[pos] != -1)
				{
					throw new ArgumentException();
				}
				bool_array[pos] = i;
			}
			return bool_array;
		}
		#endregion


		#region IList<int> Explicit Implementation
		int IList<int>.IndexOf(int item)
		{
			return item;
		}
		void IList<int>.Insert(int index, int item)
		{
			throw new NotSupportedException();
		}
		void IList<int>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
		int IList<int>.this[int index] { get { return this[index]; } set { throw new NotSupportedException(); } }
		void ICollection<int>.Add(int item)
		{
			throw new NotSupportedException();
		}
		void ICollection<int>.Clear()
		{
			throw new NotSupportedException();
		}
		bool ICollection<int>.Contains(int item)
		{
			// Accepts exactly the values the enumerator yields, 0 through length-1.
			return item >= 0 && item < length;
		}
		void ICollection<int>.CopyTo(int[] array, int arrayIndex)
		{
			for (int i = 0; i < length; i++)
				array[arrayIndex++] = i;
		}
		int ICollection<int>.Count
		{
			get { return Length; }
		}
		bool ICollection<int>.IsReadOnly
		{
			get { return true; }
		}
		bool ICollection<int>.Remove(int item)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region IEnumerable<int> Members

		public IEnumerator<int> GetEnumerator()
		{
			for (int i = 0; i < length; i++)
				yield return i;
		}
		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

	}
}
