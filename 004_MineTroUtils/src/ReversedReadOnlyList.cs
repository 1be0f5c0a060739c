using System;
using System.Collections.Generic;

namespace MineTro.Utils
{
    /// <summary>
    /// A read-only view of a list from its last item to its first. It follows later changes of the list.
    /// </summary>
    public class ReversedReadOnlyList<T> : IEnumerable<T>
    {
        private List<T> _list;

        public ReversedReadOnlyList(List<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            _list = list;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public T this[int index]
        {
            get { return _list[_list.Count - 1 - index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = _list.Count - 1; i >= 0; i--)
                yield return _list[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
