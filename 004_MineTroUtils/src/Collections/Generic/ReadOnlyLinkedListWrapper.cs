/*
 * Read-only view of a LinkedList<T>; it fixes G to LinkedList<T> and adds nothing else.
 */
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// ReadOnly LinkedList
    /// </summary>
    public class ReadOnlyLinkedListWrapper<T> :
        ReadOnlyCollectionWrapper<T, LinkedList<T>>
    {
        public ReadOnlyLinkedListWrapper(LinkedList<T> collection)
            : base(collection)
        {
        }
    }
}
