/*
 * Describes one run of a style: where it starts, how long it is, and the style. Only code in this
 * assembly can change a run, because the setters are internal.
 */
using System;
using System.Security.Cryptography;

namespace PowerGui.Text
{
  [Serializable]
  public class StyleItem<K>
  {
    K style;
    int location;
    int length;
    internal StyleItem( K t, int pos, int len )
    {
      Location = pos;
      Length = len;
      Style = t;
    }
    public int Location
    {
      get { return location; }
      internal set { location = value; }
    }
    public int Length
    {
      get { return length; }
      internal set { length = value; }
    }
    public K Style
    {
      get { return style; }
      internal set { style = value; }
    }
    public int NextLocation
    {
      get { return this.Location + this.Length; }
    }
  }
}
