namespace MineTro.Search
{
    /// <summary>
    /// One match: the filter it is in, the chunk of that filter (in the order of GetTextChunks)
    /// and where the match stands in the chunk's text.
    /// </summary>
    public class SearchResultDescriptor
    {
        internal SearchResultDescriptor(IFilter sourceObject, int chunkIndex, int offset, int length, string text)
        {
            SourceObject = sourceObject;
            ChunkIndex = chunkIndex;
            Offset = offset;
            Length = length;
            Text = text;
        }

        public IFilter SourceObject { get; private set; }
        public int ChunkIndex { get; private set; }

        /// <summary>Moved by the <see cref="Replacer"/> when an earlier match of the chunk is replaced.</summary>
        public int Offset { get; internal set; }
        public int Length { get; private set; }

        /// <summary>The line of the chunk that holds the match, as it read when found.</summary>
        public string Text { get; private set; }

        /// <summary>The find window's result list shows this.</summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
