using System;
using System.Collections.Generic;
using System.IO;
using MineTro.Search;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// A branch is searched in its text (chunk 0) and its notes (one chunk each, in order), then
    /// in its child branches. It is also where a find result is replaced.
    /// </summary>
    public partial class NMMapBranch : MineTro.Search.IFilter, ISearchReplaceTarget
    {
        private NMRichText SearchableText(int chunkIndex)
        {
            return chunkIndex == 0 ? EnclosedTextArea.Text : BranchNotes[chunkIndex - 1].Text;
        }

        public IEnumerable<TextReader> GetTextChunks(FilterOptions options)
        {
            List<TextReader> chunks = new List<TextReader>();
            for (int i = 0; i <= BranchNotes.Count; i++)
                chunks.Add(new StringReader(SearchableText(i).String));
            return chunks;
        }

        public IEnumerable<MineTro.Search.IFilter> GetChildFilters(FilterOptions options)
        {
            return Children.ToArray();
        }

        public event EventHandler FilterTextChanged;

        /// <summary>Called by the branch's texts (its own and its notes') when they change.</summary>
        internal void OnFilterTextChanged()
        {
            if (FilterTextChanged != null)
                FilterTextChanged(this, EventArgs.Empty);
        }

        /// <summary>One undo step, with the relayout the new text brings.</summary>
        public void ReplaceText(int chunkIndex, int offset, int length, string replacement)
        {
            using (UndoManager.BeginGroup(this, string.Format(MsgStr.ChangeX, "Text")))
                SearchableText(chunkIndex).Text.Replace(offset, length, replacement);
        }
    }
}
