using System.Collections.Generic;

namespace MineTro.Search
{
    public static class Replacer
    {
        /// <summary>
        /// Replaces the match of result in target, then moves the related results of the same
        /// chunk that stand after it, so they still point at their words.
        /// </summary>
        public static void Replace(ISearchReplaceTarget target, SearchResultDescriptor result, string replacement, List<SearchResultDescriptor> related)
        {
            target.ReplaceText(result.ChunkIndex, result.Offset, result.Length, replacement);

            int shift = replacement.Length - result.Length;
            foreach (SearchResultDescriptor other in related)
                if (other != result && other.ChunkIndex == result.ChunkIndex && other.Offset > result.Offset)
                    other.Offset += shift;
        }
    }
}
