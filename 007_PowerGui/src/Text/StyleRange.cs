/*
 * Divides a text length into consecutive style runs sorted by Location. Each run starts at the
 * previous run's NextLocation, and the list always holds at least one run, even when the length is
 * zero. Edits first Slice runs at their bounds and then work on whole runs; restyling edits
 * afterwards merge neighbours whose styles are equal. uniqueStyles is updated alongside every run
 * that is added, restyled or dropped.
 */
using System;
using System.Collections.Generic;

namespace PowerGui.Text
{
  [Serializable]
  public class StyleRange<T> : IEnumerable<StyleItem<T>>
    where T : class, IStyle
  {
    int length;
    List<StyleItem<T>> styles = new List<StyleItem<T>>();

    [NonSerialized]
    SingleInstance<T> uniqueStyles = new SingleInstance<T>();
    public StyleRange( T style ) : this( style, 0 ) { }
    public StyleRange( T style, int length )
    {
      if (length < 0) {
        throw new ArgumentOutOfRangeException();
      }
      styles.Add( new StyleItem<T>( style, 0, length ) );
      uniqueStyles.Add( style );
      this.length = length;
    }

    [System.Runtime.Serialization.OnDeserialized]
    void OnDeserialized( System.Runtime.Serialization.StreamingContext context )
    {
      // uniqueStyles is not serialized, so it is rebuilt from every run, and the instance that Add
      // returns is stored back into the run.
      uniqueStyles = new SingleInstance<T>();
      foreach (StyleItem<T> styleItem in styles) {
        styleItem.Style = uniqueStyles.Add( styleItem.Style );
      }
    }

    public ICollection<T> AllStyles
    {
      get { return uniqueStyles.Instances; }
    }

    public void CopyTo( StyleItem<T>[] array, int arrayIndex )
    {
      styles.CopyTo( array, arrayIndex );
    }

    public IEnumerator<StyleItem<T>> GetEnumerator()
    {
      return styles.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public StyleItem<T> this[int index]
    {
      get
      {
        return styles[index];
      }
    }

    public int Count
    {
      get
      {
        return styles.Count;
      }
    }

    public int Length
    {
      get { return length; }
      // Shrinking removes the tail and growing widens the last run. For example, with a length of
      // 10, setting 7 calls Remove(7, 3) and setting 12 calls Insert(10, 2).
      set
      {
        if (value < 0) {
            throw new ArgumentOutOfRangeException();
        } else if (value < length) {
          Remove( value, length - value );
        } else if (value > length) {
          Insert( length, value - length );
        }
      }
    }

    public void Clear()
    {
      // Keeps only the first run, shrunk to zero length, so the one required run and its style
      // remain.
      length = 0;
      styles.RemoveRange( 1, styles.Count - 1 );
      styles[0].Length = 0;
      uniqueStyles.Clear();
      uniqueStyles.Add( styles[0].Style );
    }

    public StyleItem<T> GetStyleAt( int offset )
    {
      return styles[GetIndexAt( offset )];
    }
    /// <summary>
    /// Positions at or before 0 map to the first run, and positions at or past the end map to the
    /// last run; everything else is found by binary search. For runs [0,4) [4,9) [9,12) and pos 5,
    /// m starts at 1, and 4 &lt;= 5 &lt; 9 returns 1. A pos equal to a Location belongs to the run
    /// that starts there.
    /// </summary>
    public int GetIndexAt( int pos )
    {
      if (pos <= 0) {
        return 0;
      } else if (pos >= length) {
        return styles.Count - 1;
      } else {
        int lo = 0;
        int hi = styles.Count - 1;
        int m = hi / 2;
        while (lo < hi) {
          StyleItem<T> styleItem = styles[m];
          if (pos < styleItem.Location) {
            hi = m - 1;
          } else if (pos >= styleItem.NextLocation) {
            lo = m + 1;
          } else {
            return m;
          }
          m = ( lo + hi ) / 2;
        }
        return lo;
      }
    }

    /// <summary>
    /// Widens the run found at offset and shifts every later run right by len. At a boundary the
    /// run starting there grows, and at the end the last run grows.
    /// </summary>
    public void Insert( int offset, int len )
    {
      if (offset < -1 || offset > length || len < 0) {
          throw new ArgumentOutOfRangeException();
      }
      if (len == 0) {
        return;
      }
      int index = GetIndexAt( offset );
      styles[index].Length += len;
      for (index += 1; index < styles.Count; index++) {
        styles[index].Location += len;
      }
      length += len;
    }

    public void Remove( int offset, int len )
    {
      if (offset < 0 || len < 0 || offset + len > length) {
          throw new ArgumentOutOfRangeException();
      }
      if (len == 0 || offset == length) {
        return;
      }
      // The two slices put offset and offset+len on run boundaries, so whole runs are removed.
      Slice( offset );
      Slice( offset + len );
      RemoveIndexes( GetIndexAt( offset ), GetIndexAt( offset + len - 1 ) );
    }

    /// <summary>
    /// If every run is dropped, an empty run with the old first style is put back so the list is
    /// never empty.
    /// </summary>
    void RemoveIndexes( int firstIndex, int lastIndex )
    {
      StyleItem<T> first = styles[0];
      int len = 0;
      for (int i = firstIndex; i <= lastIndex; i++) {
        StyleItem<T> styleItem = styles[i];
        length -= styleItem.Length;
        len += styleItem.Length;
        uniqueStyles.Remove( styleItem.Style );
      }
      for (int i = lastIndex + 1; i < styles.Count; i++) {
        styles[i].Location -= len;
      }
      styles.RemoveRange( firstIndex, lastIndex - firstIndex + 1 );
      if (styles.Count == 0) {
        length = 0;
        styles.Add( new StyleItem<T>( first.Style, 0, 0 ) );
        uniqueStyles.Clear();
        uniqueStyles.Add( first.Style );
      }
    }

    /// <summary>
    /// Splits the run containing pos at pos and does nothing when pos already starts that run. For
    /// example, [4,9) sliced at 6 becomes [4,6) and [6,9), both with the same style.
    /// </summary>
    void Slice( int pos )
    {
      int index = GetIndexAt( pos );
      StyleItem<T> styleItem = styles[index];
      if (styleItem.Location >= pos || styleItem.NextLocation <= pos) {
        return;
      }
      StyleItem<T> item = new StyleItem<T>(styleItem.Style, pos, styleItem.NextLocation - pos );
      styles.Insert( index + 1, item );
      styleItem.Length = pos - styleItem.Location;
      uniqueStyles.Add( styleItem.Style );
    }

    /// <summary>
    /// Folds runs index0+1..index1 into index0, summing their lengths and keeping index0's style.
    /// </summary>
    void Merge( int index0, int index1 )
    {
      if (index1 <= index0) {
        return;
      }
      StyleItem<T> styleItem = styles[index0];
      for (int i = index0 + 1; i <= index1; i++) {
        StyleItem<T> item = styles[i];
        styleItem.Length += item.Length;
        uniqueStyles.Remove( item.Style );
      }
      styles.RemoveRange( index0 + 1, index1 - index0 );
    }

    /// <summary>
    /// The right neighbour is checked first, because merging it keeps index pointing at the same
    /// run for the left check.
    /// </summary>
    void MergeNeighbor( int index )
    {
      if (index < styles.Count - 1 && object.Equals( styles[index].Style, styles[index + 1].Style ) ){
        Merge( index, index + 1 );
      }
      if (index > 0 && object.Equals( styles[index - 1].Style, styles[index].Style ) ) {
        Merge( index - 1, index );
      }
    }

    /// <summary>
    /// Slices at both ends, merges the covered runs into one, gives it t, and joins it with
    /// equal-styled neighbours.
    /// </summary>
    public virtual void SetStyle( T t, int pos, int len )
    {
      if (len <= 0) {
        return;
      }
        if (pos < 0 || len < 0 || pos + len > length)
        {
            throw new ArgumentOutOfRangeException();
            
        }
      Slice( pos );
      Slice( pos + len );
      int index0 = GetIndexAt( pos );
      Merge( index0, GetIndexAt( pos + len - 1 ) );
      t = uniqueStyles.Add( t );
      uniqueStyles.Remove( styles[index0].Style );
      styles[index0].Style = t;
      MergeNeighbor( index0 );
    }

    /// <summary>
    /// Unlike SetStyle, each covered run combines style through its own Apply, and a run with no
    /// style simply takes style. Merging walks downward so that merges do not shift the indexes
    /// still to visit.
    /// </summary>
    public void Apply(int offset, int len, T style, object flag)
    {
      if (style == null) {
        return;
      }
      if( len < 1) {
        return;
      }
      Slice( offset );
      Slice( offset + len );
      int index0 = GetIndexAt( offset );
      int index1 = GetIndexAt( offset + len - 1 );
      for (int i = index0; i <= index1; i++) {
        StyleItem<T> styleItem = styles[i];
        T t;
        if (styleItem.Style == null) {
          t = style;
        } else {
          t = ( T )styleItem.Style.Apply( style, flag );
        }
        t = uniqueStyles.Add( t );
        uniqueStyles.Remove( styleItem.Style );
        styleItem.Style = t;
      }
      for (int i = index1; i >= index0; i--) {
        MergeNeighbor( i );
      }
    }

    public virtual void SetStyle( int pos, StyleRange<T> sr )
    {
        if (sr == null)
        {
            throw new ArgumentNullException();
        }
        if (pos < 0 || pos + sr.Length > length)
        {
            throw new ArgumentOutOfRangeException();
        }

      for (int i = 0; i < sr.styles.Count; i++) {
        StyleItem<T> styleItem = sr.styles[i];
        SetStyle( styleItem.Style, pos + styleItem.Location, styleItem.Length  );
      }
    }

    /// <summary>
    /// For runs [0,4) A and [4,9) B, Subrange(2,5) starts as 5 of A; last is the run at 7, so B is
    /// set at 2 for 7-4=3, giving [0,2) A and [2,5) B.
    /// </summary>
    public StyleRange<T> Subrange( int pos, int len )
    {
        if (pos < 0 || len < 0 || pos + len > this.Length)
        {
            throw new ArgumentOutOfRangeException();
        }
      int first = GetIndexAt( pos );
      StyleRange<T> sr = new StyleRange<T>( styles[first].Style, len );
      if (len == 0) {
        return sr;
      }
      int last = GetIndexAt( pos + len );
      for (int i = first + 1; i <= last; i++) {
        StyleItem<T> styleItem = styles[i];
        int l = styleItem.Length;
        if (i == last) {
          l = pos + len - styleItem.Location;
        }
        sr.SetStyle( styleItem.Style, styleItem.Location - pos, l );
      }
      return sr;
    }
  }
}
