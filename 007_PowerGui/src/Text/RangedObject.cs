/*
 * Keeps a sparse list of values attached to positions within a range of given Length. Each
 * InnerObject marks where a value starts; IndexAtOffset's binary search finds the entry governing
 * a position, and Insert, Remove, Subrange and Replace use it to shift, drop or copy entries as
 * positions are added or removed. Entries stay ordered by Location with at most one per position.
 * ReadOnlyRangedObject wraps an instance without copying it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Collections;

namespace PowerGui.Text
{
	/// <summary>
	/// An ordered sequence (_range) of object pointers.
	/// Can be used to manage attributes for strings.
	/// </summary>
	[Serializable]
	public class RangedObject : IEnumerable<RangedObject.InnerObject>, ICloneable
	{
		[Serializable]
		public class InnerObject : ICloneable
		{
			private int offset;
			private object _value;
			
			public InnerObject(int offset, object val)
			{
				this.offset = offset;
				this._value = val;
			}
			
			public int Location {
				get { return offset; }
				internal set { offset = value; }
			}
			
			public object Value {
				get { return _value; }
				internal set { _value = value; }
			}
			
			public object Clone() {
				// Copies the position and the value reference; the value object itself is shared
				// with the original.
				return MemberwiseClone();
			}
			
			public override string ToString() {
				return string.Format("{0}: {1}", offset, _value);
			}
			
			public override bool Equals(object obj)
			{
				if (!(obj is InnerObject))
					return false;
				InnerObject o = (InnerObject)obj;
				return offset == o.offset && object.Equals(_value, o._value);
			}
			
			public override int GetHashCode() {
				return (offset ^ _value.GetHashCode());
			}
		}
		
		/// <summary>
		/// Length of the covered range; entry Locations lie from 0 up to, but not including, it.
		/// </summary>
		int length;
		List<InnerObject> objects = new List<InnerObject>();
		
		public RangedObject() {
		}
		
		/// <summary>
		/// Create a new pointer array of given length.
		/// </summary>
		public RangedObject(int len) : this()
		{
			Insert(0, len);
		}
		
		public int Count {
			get { return objects.Count; }
		}
		public InnerObject this[int index] {
			get { return objects[index]; }
		}
		
		public int Length {
			get { return length; }
		}
		
		public IEnumerator<InnerObject> GetEnumerator() {
			return objects.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		
		/// <summary>
		/// Move everything starting with the given location.
		/// Does not add any subranges.
		/// </summary>
		public void Insert(int offset, int len)
		{
			if (offset < 0 || len < 0 || offset > Length)
				throw new ArgumentOutOfRangeException();
			if (len == 0)
				return;
			
			// Entries starting exactly at offset move along with later ones; an entry before
			// offset stays. Example: entries at 5 and 10, Insert(7, 3) keeps 5 and moves 10 to 13,
			// and Length 20 becomes 23.
			int index = IndexAtOffset(offset);
			if (index >= 0 && objects[index].Location == offset)
				index--;
			
			for (int i = index+1; i < objects.Count; i++) {
				objects[i].Location += len;
			}
			
			length += len;
		}
		
		public void Remove(int offset, int len)
		{
			if (offset < 0 || len < 0 || offset+len > Length)
				throw new ArgumentOutOfRangeException();
			if (len == 0)
				return;
			
			if (offset == 0 && len == Length) {
				// remove all
				objects.Clear();
				length = 0;
				return;
			}
			
			// start index, inclusive
			int startIndex = IndexAtOffset(offset);
			// An entry at exactly offset starts inside the span, so it is removed too.
			if (startIndex >= 0 && objects[startIndex].Location == offset)
				startIndex--;
			
			// end index, non-inclusive
			int endIndex = IndexAtOffset(offset+len);
			// An entry at exactly offset+len lies past the span and is kept and shifted.
			if (endIndex >= 0 && objects[endIndex].Location == offset+len)
				endIndex--;
			
			// move rest
			for (int i = endIndex+1; i < objects.Count; i++) {
				objects[i].Location -= len;
			}
			
			// Entries starting in [offset, offset+len) are dropped. Example: entries at 5 and 13,
			// Length 23, Remove(10, 8) drops 13, keeps 5, Length 15.
			if (endIndex != startIndex) {
				objects.RemoveRange(startIndex+1, endIndex-startIndex);
			}
			
			length -= len;
		}
		
		public void Set(int offset, object innerObject)
		{
			// Positions must lie in [0, Length). Null clears the entry there; otherwise the entry
			// is replaced, or a new one inserted after the last earlier entry.
			if (offset < 0 || offset >= Length)
				throw new ArgumentOutOfRangeException();
			
			int index = IndexAtOffset(offset);
			if (index >= 0 && objects[index].Location == offset) {
				if (innerObject == null) {
					objects.RemoveAt(index);
				} else {
					objects[index].Value = innerObject;
				}
			} else {
				if (innerObject != null)
					objects.Insert(index+1, new InnerObject(offset, innerObject));
			}
		}
		
		/// <summary>
		/// Removes entries starting in [offset, offset+len) without shifting others or changing
		/// Length. Example: entries at 5 and 13, Reset(5, 8) removes only 5.
		/// </summary>
		public void Reset(int offset, int len)
		{
			int index = IndexAtOffset(offset);
			if (index < 0 || objects[index].Location < offset)
				++index;
			int endIndex = IndexAtOffset(offset+len);
			if (endIndex < 0 || objects[endIndex].Location != offset+len)
				++endIndex;
			
			if (endIndex > index)
				objects.RemoveRange(index, endIndex-index);
		}
		
		/// <summary>
		/// Returns the index of the last entry starting at or before offset, -1 if none, and
		/// Count-1 for offsets at or beyond Length; entries at 5 and 10 give 0 for 7.
		/// </summary>
		public int IndexAtOffset(int offset)
		{
			if (offset >= Length)
				return objects.Count-1;
			
			if (offset < 0 || objects.Count == 0 || offset < objects[0].Location)
				return -1;
			
			int i = 0;
			int j = objects.Count - 1;
			int k = j/2;
			
			for (; i < j ; k = (i + j)/2) {
				if (offset < objects[k].Location) {
					j = k - 1;
				} else if (k+1 < objects.Count && offset >= objects[k + 1].Location) {
					i = k + 1;
				} else {
					return k;
				}
			}
			
			return i;
		}
		
		public void Clear() {
			length = 0;
			objects.Clear();
		}
		
		/// <summary>
		/// Returns a whole new RangedObject, not a 'view'.
		/// </summary>
		public RangedObject Subrange(int offset, int len)
		{
			if (offset < 0 || length < 0 || offset+len > Length)
				throw new ArgumentOutOfRangeException();

			if (len == 0)
				return new RangedObject();
			
			// Collects entries starting in [offset, offset+len), relocated relative to offset,
			// e.g. an entry at 13 copied by Subrange(10, 5) lands at 3; value objects are shared.
			RangedObject sub = new RangedObject();
			sub.length = len;
			
			int startIndex = IndexAtOffset(offset);
			if (startIndex >= 0 && objects[startIndex].Location == offset)
				startIndex--;
			int endIndex = IndexAtOffset(offset+len);
			if (endIndex >= 0 && objects[endIndex].Location == offset+len)
				endIndex--;
			
			for (int i = startIndex+1; i <= endIndex; i++) {
				sub.objects.Add(new InnerObject(objects[i].Location - offset, objects[i].Value));
			}
			
			return sub;
		}
		
		public void Replace(int offset, int len, ReadOnlyRangedObject subrange)
		{
			Replace(offset, len, subrange.rObject);
		}
		public void Replace(int offset, int len, RangedObject subrange)
		{
			if (offset < 0 || len < 0 || offset+len > Length)
				throw new ArgumentOutOfRangeException();
			if (subrange == null)
				throw new ArgumentNullException();
			
			// Removing and reinserting first leaves a gap of subrange.Length positions, which Set
			// then fills at the subrange's relative offsets, e.g. an entry at 2 in the subrange
			// lands at offset+2.
			Remove(offset, len);
			Insert(offset, subrange.Length);
			for (int i = 0; i < subrange.Count; i++) {
				Set(offset + subrange[i].Location, subrange[i].Value);
			}
		}
		
		#region ICloneable Members
		/// <summary>
		/// Clones this RangedObject.
		/// </summary>
		public virtual Object Clone()
		{
			// The list is rebuilt with cloned entries so edits to either copy don't shift the
			// other's positions; the values are still shared.
			RangedObject clone = (RangedObject) MemberwiseClone();
			clone.objects = new List<InnerObject>();
			foreach (InnerObject i in objects)
				clone.objects.Add((InnerObject)i.Clone());
			return clone;
		}
		#endregion

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			b.Append("RangedObject(");
			b.AppendFormat("[0 - {0}]", Length);
			foreach(InnerObject obj in objects) {
				b.Append(", ");
				b.Append(obj);
			}
			b.Append(")");
			return b.ToString();
		}
		
		/// <summary>
		/// Calls to this method are compiled only into builds defining DEBUG. It prints each step,
		/// ending with the entry at 5 removed.
		/// </summary>
		[Conditional("DEBUG")]
		public static void SimpleTest_1()
		{
			RangedObject l = new RangedObject();
			Console.WriteLine(l);
			
			l.Insert(0, 20);
			Console.WriteLine(l);
			
			l.Set(5, "un");
			l.Set(10, "deux");
			Console.WriteLine(l);
			
			l.Insert(7, 3);
			Console.WriteLine(l);
			
			l.Remove(10, 8);
			Console.WriteLine(l);
			
			l.Set(5, "trois");
			Console.WriteLine(l);
			
			l.Set(5, null);
			Console.WriteLine(l);
		}
	}

	/// <summary>
	/// Provides a readonly interface to a RangedObject.
	/// </summary>
	public class ReadOnlyRangedObject : IEnumerable<RangedObject.InnerObject>
	{
		internal RangedObject rObject;
		
		/// <summary>
		/// Throws on null after the assignment; the wrapper sees later changes to the wrapped
		/// instance.
		/// </summary>
		public ReadOnlyRangedObject(RangedObject rObject) {
			this.rObject = rObject;
			if (rObject == null)
				throw new ArgumentNullException();
		}
		
		public int Count {
			get { return rObject.Count; }
		}
		public RangedObject.InnerObject this[int index] {
			get { return rObject[index]; }
		}
		
		public int Length {
			get { return rObject.Length; }
		}

		public IEnumerator<RangedObject.InnerObject> GetEnumerator() {
			return rObject.GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
			return GetEnumerator();
		}
		
		public int IndexAtOffset(int offset) {
			return rObject.IndexAtOffset(offset);
		}
		
		public RangedObject Subrange(int offset, int len)
		{
			return rObject.Subrange(offset, len);
		}
		
		public override string ToString() {
			return "ReadOnly" + rObject.ToString();
		}
		
		/// <summary>
		/// A null instance converts to null instead of throwing.
		/// </summary>
		public static explicit operator ReadOnlyRangedObject(RangedObject ro)
		{
			if (ro == null)
				return null;
			else
				return new ReadOnlyRangedObject(ro);
		}
	}
}
