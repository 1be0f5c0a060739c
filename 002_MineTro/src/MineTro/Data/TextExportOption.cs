using PowerGui.Text;

namespace MineTro.Data
{
    /// <summary>
    /// What a text export of a map includes, and whether it is plain text indented with tabs.
    /// </summary>
    public class TextExportOption
    {
        public TextExportOption()
        {
            IncludeBranchText = true;
            IncludeAttachedText = true;
        }

        public bool IncludeHiddenBranches { get; set; }
        public bool PlainText { get; set; }
        public bool IncludeBranchText { get; set; }
        public bool IncludeAttachedText { get; set; }
        public bool IncludeSWScript { get; set; }

        /// <summary>
        /// Adds one level of indentation to plain text; the first level starts a new line when
        /// the text so far does not end one.
        /// </summary>
        public void Indent(Document doc)
        {
            if (doc.Length > 0)
            {
                char last = doc.Text[doc.Length - 1];
                if (last != '\t' && last != '\n') doc.Append("\n");
            }
            doc.Append("\t");
        }
    }
}
