using System;
using System.Collections.Generic;
using System.IO;

namespace MineTro.Search
{
    /// <summary>
    /// Something that can be searched: its own text, as chunks, and the filters below it.
    /// </summary>
    public interface IFilter
    {
        IEnumerable<TextReader> GetTextChunks(FilterOptions options);
        IEnumerable<IFilter> GetChildFilters(FilterOptions options);

        /// <summary>Raised when the text of the filter's own chunks changes.</summary>
        event EventHandler FilterTextChanged;
    }

    /// <summary>
    /// A view that can show a search result.
    /// </summary>
    public interface ISearchResultNavigator
    {
        bool CanNavigateTo(SearchResultDescriptor obj);
        void NavigateTo(SearchResultDescriptor obj);
    }

    /// <summary>
    /// A filter whose text chunks can be edited by the <see cref="Replacer"/>.
    /// </summary>
    public interface ISearchReplaceTarget
    {
        /// <summary>
        /// Replaces length characters at offset of the chunk at chunkIndex (in the order of
        /// GetTextChunks) with the replacement.
        /// </summary>
        void ReplaceText(int chunkIndex, int offset, int length, string replacement);
    }
}
