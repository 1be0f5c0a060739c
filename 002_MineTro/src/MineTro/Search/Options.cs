using System;

namespace MineTro.Search
{
    /// <summary>
    /// Passed by the <see cref="Searcher"/> to every filter it walks.
    /// </summary>
    public class FilterOptions
    {
    }

    [Flags]
    public enum SearchOptions
    {
        None = 0,
        CaseSenitive = 1
    }
}
