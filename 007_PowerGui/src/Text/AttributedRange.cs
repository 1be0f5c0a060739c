using System;
using System.Collections;
using System.Collections.Generic;

namespace PowerGui.Text
{
	/// <summary>
	/// A sequence of attribute sets (<see cref="ReadonlyHashtable"/>) over a range of Length
	/// positions: characters for text styles, lines for line styles. It is a
	/// <see cref="StyleRange{T}"/> of hashtables, so runs are kept back to back, equal neighbours
	/// are merged, and there is always at least one run, even when Length is 0.
	/// </summary>
	[Serializable]
	public class AttributedRange : IEnumerable<AttributedRange.AttributedItem>
	{
		/// <summary>
		/// One run: the attributes that hold from Location for Length positions.
		/// </summary>
		public class AttributedItem
		{
			readonly StyleItem<ReadonlyHashtable> item;

			internal AttributedItem(StyleItem<ReadonlyHashtable> item)
			{
				this.item = item;
			}

			public int Location { get { return item.Location; } }
			public int Length { get { return item.Length; } }
			public int NextLocation { get { return item.NextLocation; } }
			public ReadonlyHashtable Attributes { get { return item.Style; } }

			public Hashtable ToHashtable()
			{
				return item.Style.ToHashtable();
			}

			public override string ToString()
			{
				return string.Format("{0}+{1}: {2}", Location, Length, Attributes);
			}
		}

		StyleRange<ReadonlyHashtable> runs;

		public AttributedRange(int length, IDictionary attrs)
			: this(new StyleRange<ReadonlyHashtable>(new ReadonlyHashtable().Set(attrs), length))
		{
		}

		AttributedRange(StyleRange<ReadonlyHashtable> runs)
		{
			this.runs = runs;
		}

		public int Length { get { return runs.Length; } }
		public int Count { get { return runs.Count; } }

		public AttributedItem this[int index]
		{
			get { return new AttributedItem(runs[index]); }
		}

		/// <summary>
		/// Index of the run holding offset; an offset on a boundary belongs to the later run, and
		/// offsets out of range clamp to the first or last run.
		/// </summary>
		public int IndexAtOffset(int offset)
		{
			return runs.GetIndexAt(offset);
		}

		public AttributedItem GetAttributes(int offset)
		{
			return this[IndexAtOffset(offset)];
		}

		/// <summary>
		/// Returns a copy of the runs of [offset, offset+len[, moved to start at 0.
		/// </summary>
		public AttributedRange Subrange(int offset, int len)
		{
			return new AttributedRange(runs.Subrange(offset, len));
		}

		public void SetAttributes(int offset, int len, IDictionary attrs)
		{
			runs.SetStyle(new ReadonlyHashtable().Set(attrs), offset, len);
		}

		public void SetAttribute(int offset, int len, object key, object value)
		{
			runs.Apply(offset, len, new ReadonlyHashtable(key, value), new object[] { key });
		}

		public void AddAttributes(int offset, int len, IDictionary attrs)
		{
			runs.Apply(offset, len, new ReadonlyHashtable(attrs), attrs.Keys);
		}

		/// <summary>
		/// Replaces the attributes of every run in [offset, offset+len[ by what change returns for them.
		/// </summary>
		public void ChangeAttributes(int offset, int len, Converter<ReadonlyHashtable, ReadonlyHashtable> change)
		{
			if (len <= 0)
				return;
			StyleRange<ReadonlyHashtable> old = runs.Subrange(offset, len);
			foreach (StyleItem<ReadonlyHashtable> item in old)
				runs.SetStyle(change(item.Style), offset + item.Location, item.Length);
		}

		public void Remove(int offset, int len)
		{
			runs.Remove(offset, len);
		}

		/// <summary>
		/// Replaces [offset, offset+len[ by the runs of range.
		/// </summary>
		public void Replace(int offset, int len, AttributedRange range)
		{
			runs.Remove(offset, len);
			runs.Insert(offset, range.Length);
			runs.SetStyle(offset, range.runs);
		}

		public IEnumerator<AttributedItem> GetEnumerator()
		{
			foreach (StyleItem<ReadonlyHashtable> item in runs)
				yield return new AttributedItem(item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public static explicit operator ReadOnlyAttributedRange(AttributedRange range)
		{
			return range == null ? null : new ReadOnlyAttributedRange(range);
		}
	}

	/// <summary>
	/// A read only view of an <see cref="AttributedRange"/>; changes to the range show through.
	/// </summary>
	public class ReadOnlyAttributedRange : IEnumerable<AttributedRange.AttributedItem>
	{
		readonly AttributedRange range;

		public ReadOnlyAttributedRange(AttributedRange range)
		{
			if (range == null)
				throw new ArgumentNullException();
			this.range = range;
		}

		public int Count { get { return range.Count; } }
		public int Length { get { return range.Length; } }

		public AttributedRange.AttributedItem this[int index]
		{
			get { return range[index]; }
		}

		public AttributedRange.AttributedItem GetAttributes(int offset)
		{
			return range.GetAttributes(offset);
		}

		public int IndexAtOffset(int offset)
		{
			return range.IndexAtOffset(offset);
		}

		/// <summary>
		/// Widens [start, start+length[ to the neighbouring runs whose values for keys equal those
		/// of the run at start.
		/// </summary>
		public void GetCoverRangeForKeys(ref int start, ref int length, object[] keys)
		{
			int first = IndexAtOffset(start);
			int last = IndexAtOffset(length > 0 ? start + length - 1 : start);
			ReadonlyHashtable model = range[first].Attributes;
			while (first > 0 && SameKeys(range[first - 1].Attributes, model, keys))
				first--;
			while (last < Count - 1 && SameKeys(range[last + 1].Attributes, model, keys))
				last++;
			start = range[first].Location;
			length = range[last].NextLocation - start;
		}

		static bool SameKeys(ReadonlyHashtable a, ReadonlyHashtable b, object[] keys)
		{
			foreach (object key in keys)
			{
				if (!object.Equals(a[key], b[key]))
					return false;
			}
			return true;
		}

		public IEnumerator<AttributedRange.AttributedItem> GetEnumerator()
		{
			return range.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return "ReadOnlyAttributedRange(" + Length + ")";
		}
	}
}
