/*
 * Keeps a branch's note as rich text, read from and written to an NMAttachedText element whose
 * only content is a richText element.
 */
using System.Xml;
using System.Xml.XPath;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// A note attached to a branch: rich text stored as &lt;NMAttachedText&gt;.
    /// </summary>
    public class NMAttachedText : ICommonDataObject
    {
        private NMMapBranch _branch;
        private NMRichText _text;

        public NMMapBranch Branch
        {
            get { return _branch; }
            internal set
            {
                _branch = value;
                // Keeps the text's owner in step with the branch it is attached to.
                if (_text != null) _text.Owner = value;
            }
        }

        public NMRichText Text
        {
            get
            {
                // Lazily created with the current branch as owner, which may be null when the note
                // is detached.
                if (_text == null) _text = new NMRichText(Branch);
                return _text;
            }
            set { _text = value; }
        }

        public UndoManager UndoManager
        {
            // A detached note has no undo manager.
            get { return Branch != null ? Branch.UndoManager : null; }
        }

        public string FriendlyName
        {
            get { return "Note"; }
        }

        /// <summary>Reads a subtree rooted at &lt;NMAttachedText&gt;.</summary>
        public void ReadXml(XmlReader reader)
        {
            // Loads the whole subtree from the reader into memory, so the reader is consumed.
            XPathNavigator node = new XPathDocument(reader).CreateNavigator().SelectSingleNode("NMAttachedText/richText");
            // Without a richText element the existing text is kept.
            if (node == null) return;
            NMRichText text = new NMRichText(Branch);
            text.ReadXml(node);
            Text = text;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("NMAttachedText");
            Text.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
