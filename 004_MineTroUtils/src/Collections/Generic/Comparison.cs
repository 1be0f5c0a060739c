namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Compares a search key with an item of the collection, like System.Comparison&lt;T&gt;.
    /// </summary>
    public delegate int Comparison<K, T>(K key, T item);
}
