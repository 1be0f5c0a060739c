/*
 * Extends the read-only wrapper with index-based access for any IList<T>. The non-generic class
 * fixes G to List<T> for convenience.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace MineTro.Utils.Collections.Generic
{
    public class ReadOnlyListWrapper<T, G> : ReadOnlyCollectionWrapper<T, G>,
        IReadOnlyList<T> where G : IList<T>
    {
        public ReadOnlyListWrapper(G collection)
            : base(collection)
        {
        }

        #region IReadOnlyList<T> ÉÅÉìÉo

        public int IndexOf(T item)
        {
            // Returns whatever the list returns, which by the IList<T> contract is -1 when the
            // item is absent.
            return base_collec.IndexOf(item);
        }

        public T this[int index]
        {
            get
            {
                // An out-of-range index throws exactly as the wrapped list does; no check is made
                // here.
                return base_collec[index];
            }
        }

        #endregion
    }

    /// <summary>
    /// ReadOnly List
    /// </summary>
    public class ReadOnlyListWrapper<T> :
        ReadOnlyListWrapper<T, List<T>>, IReadOnlyList<T>
    {
        public ReadOnlyListWrapper(List<T> collection)
            : base(collection)
        {
        }
    }
}
