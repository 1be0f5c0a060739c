/*
 * Wraps a StyleRange and exposes only its reading members, passing each call straight through.
 * Holders can enumerate, index and look up runs, but they cannot insert, remove or restyle. The
 * wrapped range is held by reference, so later edits to it show through here.
 */
using System;
using System.Collections.Generic;

namespace PowerGui.Text
{
  public class ReadonlyStyleRange<T> : IEnumerable<StyleItem<T>>
    where T : class, IStyle, new()
  {
    StyleRange<T> range;

    public ReadonlyStyleRange( StyleRange<T> range )
    {
      // A null range is rejected here so that no later pass-through call fails on it.
      if (range == null) {
          throw new ArgumentNullException();
      }
      this.range = range;
    }

    public ICollection<T> AllStyles
    {
      get { return range.AllStyles; }
    }

    public IEnumerator<StyleItem<T>> GetEnumerator()
    {
      return range.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public StyleItem<T> this[int index]
    {
      get {
        return range[index];
      }
    }

    public int Count
    {
      get { return range.Count; }
    }

    public int Length
    {
      get { return range.Length;  }
    }

    public int GetIndexAt( int pos )
    {
      return range.GetIndexAt( pos );
    }

    public StyleItem<T> GetStyleAt( int offset )
    {
      return range.GetStyleAt( offset );
    }

    public void CopyTo( StyleItem<T>[] array, int arrayIndex )
    {
      range.CopyTo( array, arrayIndex );
    }
  }
}
