/*
 * Generic dictionary subclass that adds no members of its own.
 */
using System.Collections.Generic;

namespace MineTro.Data.Collections
{
  public class DictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
  {
  }
}
