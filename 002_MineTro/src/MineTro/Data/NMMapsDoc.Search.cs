using System;
using System.Collections.Generic;
using System.IO;
using MineTro.Search;

namespace MineTro.Data
{
    /// <summary>
    /// A document is searched through its maps.
    /// </summary>
    public partial class NMMapsDoc : MineTro.Search.IFilter
    {
        public IEnumerable<TextReader> GetTextChunks(FilterOptions options)
        {
            return new TextReader[0];
        }

        public IEnumerable<MineTro.Search.IFilter> GetChildFilters(FilterOptions options)
        {
            return Maps.ToArray();
        }

        public event EventHandler FilterTextChanged;
    }
}
