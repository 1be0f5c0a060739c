using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;
using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// A link of a branch: a URL, a file, another map document or an e-mail address, with up to
    /// two arguments (title, or subject and body) and the colour of its indicator.
    /// </summary>
    public class NMHyperlink : ICommonDataObject
    {
        public NMHyperlinkLinkType LinkType { get; set; }
        public string LinkUrl { get; set; }
        public string LinkArg { get; set; }
        public string LinkArg2 { get; set; }
        public Color LinkColor { get; set; }

        public UndoManager UndoManager
        {
            get { return null; }
        }

        public string FriendlyName
        {
            get { return LinkUrl; }
        }

        /// <summary>Reads the content of a &lt;hyperlink&gt; element; the navigator stands on it.</summary>
        public void ReadXml(XPathNavigator navigator)
        {
            XPathNavigator node = navigator.SelectSingleNode("linkType");
            if (node != null) LinkType = NMXmlHelper.EnumReader<NMHyperlinkLinkType>.Read(node.ValueAsInt);
            node = navigator.SelectSingleNode("linkUrl");
            if (node != null) LinkUrl = node.Value;
            node = navigator.SelectSingleNode("linkArg");
            if (node != null) LinkArg = node.Value;
            node = navigator.SelectSingleNode("linkArg2");
            if (node != null) LinkArg2 = node.Value;
            node = navigator.SelectSingleNode("linkColor");
            if (node != null) LinkColor = node.ReadSubtree().ReadColorElement();
        }

        /// <summary>Writes the content only; the caller writes the enclosing element.</summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString("linkType", ((int)LinkType).ToString());
            writer.WriteString("linkUrl", LinkUrl);
            writer.WriteString("linkArg", LinkArg);
            writer.WriteString("linkArg2", LinkArg2);
            writer.WriteNSColor("linkColor", LinkColor);
        }
    }
}
