/*
 * Event-argument types carrying one typed value, optionally with the previous value, in two
 * parallel families. One family derives directly from EventArgs. The routed family derives from
 * NMEventArg, whose Target and Source elements can be set only inside this assembly.
 */
using System;

namespace MineTro.Utils
{
  public class GenericEventArgs<T> : EventArgs
  {
    T _value;

    public GenericEventArgs(T value)
    {
      _value = value;
    }

    public T Value { get { return _value; } }
  }

  public class GenericOldNewValueEventArgs<T> : GenericEventArgs<T>
  {
    T _oldValue;

    /// <summary>
    /// The new value goes to the base class and is exposed as Value; the old value is kept
    /// separately as OldValue.
    /// </summary>
    public GenericOldNewValueEventArgs(T oldValue, T newValue) : base (newValue)
    {
      _oldValue = oldValue;
    }
    
    public T OldValue { get { return _oldValue; } }
  }

  public class NMEventArg : EventArgs 
  {
    ElementBase _target;
    ElementBase _source;

    public ElementBase Target { get { return _target; } internal set { _target = value; } }
    public ElementBase Source { get { return _source; } internal set { _source = value; } }

    public NMEventArg()
    {
    }
  }

  public class GenericRoutedEventArgs<T> : NMEventArg
  {
    T _value;

    public GenericRoutedEventArgs(T value)
    {
      _value = value;
    }

    public T Value { get { return _value; } }
  }

  public class GenericRoutedOldNewValueEventArgs<T> : GenericRoutedEventArgs<T>
  {
    T _oldValue;

    public GenericRoutedOldNewValueEventArgs(T oldValue, T newValue) : base (newValue)
    {
      _oldValue = oldValue;
    }
    
    public T OldValue { get { return _oldValue; } }
  }

}
