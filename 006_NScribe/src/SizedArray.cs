using System;

namespace NScribe
{
	/// <summary>
	/// An array with a length of its own: Values may hold more slots than Length. The slot at
	/// index Length is still reachable, so a list can end with a closing element there (Itemize
	/// puts its end item in it).
	/// </summary>
	public class SizedArray<T>
	{
		private T[] values;
		private int length;

		public SizedArray() : this(16) {}
		public SizedArray(int capacity) { values = new T[capacity]; }

		public T[] Values {get {return values;}}

		/// <summary>
		/// Growing past the capacity keeps the contents and at least doubles the capacity.
		/// </summary>
		public int Length
		{
			get {return length;}
			set
			{
				if(value < 0)
					throw new ArgumentOutOfRangeException();
				if(value > values.Length)
					Array.Resize(ref values, Math.Max(value, values.Length * 2));
				length = value;
			}
		}

		public T this[int index]
		{
			get
			{
				if((uint)index > (uint)length)
					throw new IndexOutOfRangeException();
				return values[index];
			}
			set
			{
				if((uint)index > (uint)length)
					throw new IndexOutOfRangeException();
				values[index] = value;
			}
		}

		public void BlockCopy(int srcIndex, int count, SizedArray<T> dst, int dstIndex)
		{
			Array.Copy(values, srcIndex, dst.values, dstIndex, count);
		}
	}
}
