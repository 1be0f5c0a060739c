/*
 * Keeps a growable block of unmanaged tagTEXTMETRICW records, allocated, resized and freed through
 * Module1's calloc, realloc and free, and exposes its raw pointer. Capacity is the allocated
 * element count and Length the used count. Raising Length past Capacity grows the block in
 * granularity steps. Each allocation change adds or removes GC memory pressure equal to the
 * block's byte size, so pressure follows capacity.
 */
using System;

namespace NScribe
{
	public class MetricBuffer : IDisposable
	{
		/// <summary>
		/// Growth step in elements, fixed at construction as the larger of the starting capacity
		/// and 10, so new MetricBuffer(4) grows in steps of 10.
		/// </summary>
		private int granularity;
		private int capacity;
		private int length;
		private unsafe tagTEXTMETRICW* ptr;

		public unsafe int Capacity
		{
			get {return capacity;}
			set
			{
				if(value < 0)
					throw new ArgumentOutOfRangeException();
			
				// Example: with a 60-byte element, a value of 10 asks realloc for 600 bytes. A value
				// of 0 still keeps one byte, since realloc to 0 bytes frees the block.
				uint newSize = (uint)(value*sizeof(tagTEXTMETRICW));
				tagTEXTMETRICW* array = (tagTEXTMETRICW*)Module1.realloc((void*)this.ptr, Math.Max(newSize, 1u));
				if (array == null)
					throw new OutOfMemoryException();
				
				int oldSize = capacity;
				// Pressure for the old block is removed before the new size is added, so the total
				// matches the current allocation.
				if (oldSize > 0)
					GC.RemoveMemoryPressure((long)(uint)(oldSize * sizeof(tagTEXTMETRICW)));
				if (value > 0)
					GC.AddMemoryPressure((long)newSize);
				capacity = value;
				this.ptr = array;
				// Shrinking below the used count truncates Length so it never exceeds Capacity.
				if (length > value)
					length = value;
			}
		}
		public unsafe int Length
		{
			get {return length;}
			set
			{
				if(this.ptr == null)
					throw new ObjectDisposedException("internal ptr");
				if(value < 0)
					throw new ArgumentOutOfRangeException();
				if(value > capacity)
				{
					int newCapacity_granularity = granularity;
					// Rounds up to a multiple of granularity and adds one spare step: granularity
					// 10 and value 23 give (32 / 10 + 1) * 10 = 40.
					int count=(((value + newCapacity_granularity - 1) / newCapacity_granularity) + 1) * newCapacity_granularity;
					this.Capacity = count;
				}
				this.length = value;					
			}
		}

		public unsafe tagTEXTMETRICW* Ptr { get {return this.ptr;}}

		private unsafe void FreeMemory()
		{
			tagTEXTMETRICW* values = this.ptr;
			if(values != null)
			{
				Module1.free((void*)values);
				int capa = this.capacity;
				if(capa>0)
					GC.RemoveMemoryPressure((long)(uint)(capa * sizeof(tagTEXTMETRICW)));
			}
			// Nulling the pointer makes a second call skip the free, and Length then throws
			// ObjectDisposedException.
			this.ptr=null;
		}

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				FreeMemory();
			}
		}
		public void Dispose() {Dispose(true);GC.SuppressFinalize(this);}

		public MetricBuffer(int capacity) { Init(capacity, Math.Max(capacity,10)); }
		private unsafe void Init(int capacity, int alloc_size)
		{
			if(capacity < 0)
				throw new ArgumentOutOfRangeException("Capacity should be >= 0.");
			if(alloc_size < 1)
				throw new ArgumentOutOfRangeException("Granularity should be >= 1.");

			tagTEXTMETRICW* array = (tagTEXTMETRICW*)Module1.calloc((uint)capacity, (uint)sizeof(tagTEXTMETRICW));
			this.ptr = array;
			if (array == null)
				throw new OutOfMemoryException();
			
			if (capacity > 0)
				GC.AddMemoryPressure((long)(uint)(capacity * sizeof(tagTEXTMETRICW)));

			this.length = 0;
			this.granularity = alloc_size;
			this.capacity = capacity;
		}
	}
}
