using System;
using System.Collections.Generic;
using System.IO;

namespace MineTro.Search
{
    /// <summary>
    /// A filter with no text of its own whose children are the registered filters (a search scope
    /// such as all open documents or the selected branches).
    /// </summary>
    public class CombinedFilter : IFilter
    {
        private readonly List<IFilter> _filters = new List<IFilter>();

        public void Register(IFilter filter)
        {
            lock (_filters)
                _filters.Add(filter);
        }

        public void Unregister(IFilter filter)
        {
            lock (_filters)
                _filters.Remove(filter);
        }

        public IEnumerable<TextReader> GetTextChunks(FilterOptions options)
        {
            return new TextReader[0];
        }

        /// <summary>A copy, as the search walks it on its own thread.</summary>
        public IEnumerable<IFilter> GetChildFilters(FilterOptions options)
        {
            lock (_filters)
                return _filters.ToArray();
        }

        public event EventHandler FilterTextChanged;
    }
}
