/*
 * Finds every occurrence of a query in a tree of filters, depth-first: each filter's own chunks
 * first, then its children. Results come from an iterator, so searching happens only as Results is
 * enumerated, and each enumeration starts over with a fresh visited set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MineTro.Search
{
    /// <summary>
    /// Finds every occurrence of a query in a filter and the filters below it. Results are found
    /// while they are enumerated; each filter is searched once, even when it is reached twice
    /// (a selected branch and its selected parent).
    /// </summary>
    public class Searcher
    {
        private readonly string _query;
        private readonly IFilter _target;
        private readonly StringComparison _comparison;

        public Searcher(string query, IFilter target, SearchOptions options)
        {
            _query = query;
            _target = target;
            _comparison = (options & SearchOptions.CaseSenitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        public IEnumerable<SearchResultDescriptor> Results
        {
            get
            {
                // Without this guard, an empty query would loop forever below, since IndexOf finds
                // it again at the same position.
                if (string.IsNullOrEmpty(_query) || _target == null)
                    return new SearchResultDescriptor[0];
                return Search(_target, new FilterOptions(), new HashSet<IFilter>());
            }
        }

        private IEnumerable<SearchResultDescriptor> Search(IFilter filter, FilterOptions options, HashSet<IFilter> searched)
        {
            // Add returns false for a filter already visited, so one reached twice is searched
            // once.
            if (!searched.Add(filter))
                yield break;

            int chunkIndex = 0;
            foreach (TextReader chunk in filter.GetTextChunks(options))
            {
                string text;
                using (chunk)
                    text = chunk.ReadToEnd();
                // The next search starts after the match, so matches never overlap: "aa" in "aaaa"
                // gives offsets 0 and 2.
                for (int at = text.IndexOf(_query, _comparison); at >= 0; at = text.IndexOf(_query, at + _query.Length, _comparison))
                    yield return new SearchResultDescriptor(filter, chunkIndex, at, _query.Length, LineAt(text, at));
                chunkIndex++;
            }

            foreach (IFilter child in filter.GetChildFilters(options))
                foreach (SearchResultDescriptor result in Search(child, options, searched))
                    yield return result;
        }

        private static string LineAt(string text, int offset)
        {
            // For offset 4 in "ab\ncd\nef": start is 2+1=3 and end is 5, giving "cd". With no
            // earlier newline, start is -1+1=0.
            int start = text.LastIndexOf('\n', offset) + 1;
            int end = text.IndexOf('\n', offset);
            return text.Substring(start, (end < 0 ? text.Length : end) - start).Trim();
        }
    }
}
