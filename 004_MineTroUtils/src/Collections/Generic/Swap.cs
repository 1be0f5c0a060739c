using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Exchanges the items at index0 and index1 of the list.
    /// </summary>
    public delegate void Swap<T>(IList<T> list, int index0, int index1);
}
