/*
 * Exposes a collection of type G through a read-only surface. Count, Contains, CopyTo and
 * enumeration are all forwarded to the wrapped instance, which is never copied. Because of this,
 * later changes to the underlying collection show through the wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    public class ReadOnlyCollectionWrapper<T, G> : IReadOnlyCollection<T> where G : ICollection<T>
    {
        public ReadOnlyCollectionWrapper(G collection)
        {
            base_collec = collection;
        }

        /// <summary>
        /// Kept as the concrete type G rather than ICollection&lt;T&gt;, so derived wrappers can
        /// call its wider members, such as IndexOf and the indexer.
        /// </summary>
        protected G base_collec;

        #region IReadOnlyCollection<T> ÉÅÉìÉo

        public int Count
        {
            get { return base_collec.Count; }
        }

        public bool Contains(T item)
        {
            return base_collec.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            base_collec.CopyTo(array, arrayIndex);
        }

        #endregion

        #region IEnumerable<T> ÉÅÉìÉo

        public IEnumerator<T> GetEnumerator()
        {
            return base_collec.GetEnumerator();
        }

        #endregion

        #region IEnumerable ÉÅÉìÉo

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator is taken through a cast to IEnumerable, so both
            // enumerators come from the same collection.
            return ((System.Collections.IEnumerable)base_collec).GetEnumerator();
        }

        #endregion
    }
}
