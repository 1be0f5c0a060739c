using System;
using System.Collections.Generic;
using System.IO;
using MineTro.Search;

namespace MineTro.Data
{
    /// <summary>
    /// A map is searched through its branches, from the root down.
    /// </summary>
    public partial class NMMap : MineTro.Search.IFilter
    {
        public IEnumerable<TextReader> GetTextChunks(FilterOptions options)
        {
            return new TextReader[0];
        }

        public IEnumerable<MineTro.Search.IFilter> GetChildFilters(FilterOptions options)
        {
            return new MineTro.Search.IFilter[] { Root };
        }

        public event EventHandler FilterTextChanged;
    }
}
