using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Unordered collection of unique items, compared by Equals/GetHashCode. Unlike
    /// <see cref="OrderedSet{T}"/> the items need no comparison.
    /// </summary>
    /// <typeparam name="T">Type of item</typeparam>
    public class Set<T> : HashSet<T>
    {
        /// <summary>
        /// Copies the items to a new array, in enumeration order.
        /// </summary>
        public T[] ToArray()
        {
            T[] array = new T[Count];
            CopyTo(array, 0);
            return array;
        }
    }
}
