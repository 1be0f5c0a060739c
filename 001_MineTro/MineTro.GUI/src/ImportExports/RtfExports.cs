using MineTro.Data;
using PowerGui.Text;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// The document's text export written as RTF.
    /// </summary>
    public static class RtfExports
    {
        /// <summary>
        /// The text document of every map, with what include asks for, as RTF. Notes and attached
        /// text areas go together, as the text export takes them in one option.
        /// </summary>
        public static string ToRtf(NMMapsDoc doc, TX_INCL include)
        {
            TextExportOption o = new TextExportOption();
            o.IncludeBranchText = (include & TX_INCL.BR_TEXT) != 0;
            o.IncludeAttachedText = (include & (TX_INCL.LONG_TEXT | TX_INCL.ATTACHED_GR_TEXT)) != 0;
            o.IncludeSWScript = (include & TX_INCL.SW_SCRIPT) != 0;
            o.IncludeHiddenBranches = (include & TX_INCL.HIDDEN) != 0;
            return DocExchange.GetRtf(doc.ToTextDocument(o));
        }
    }
}
