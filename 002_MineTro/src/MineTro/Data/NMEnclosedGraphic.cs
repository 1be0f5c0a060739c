using System.Xml;
using System.Xml.XPath;
using MineTro.Data.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// A small graphic shown inside a branch beside its text: an adornment image or the branch's
    /// outline number.
    /// </summary>
    public class NMEnclosedGraphic
    {
        private NMMapBranch _branch;

        public NMEnclosedGraphic()
        {
        }

        public NMEnclosedGraphic(NMGraphic graphic)
        {
            Graphic = graphic;
        }

        public NMGraphic Graphic { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsOutlineNumber { get; set; }

        public NMMapBranch Branch
        {
            get { return _branch; }
            internal set
            {
                _branch = value;
                if (Graphic == null) return;
                Graphic.Branch = value;
                // A graphic never placed yet starts inside its branch, not at the canvas origin.
                if (value != null && value.MainGraphic != null && Graphic.Location.IsEmpty)
                    Graphic.Location = value.MainGraphic.Location;
            }
        }

        /// <summary>An outline number shows only while its branch shows outline numbers.</summary>
        public bool IsVisible
        {
            get { return Graphic != null && (!IsOutlineNumber || (Branch != null && Branch.ShowOutlineNumber)); }
        }

        /// <summary>Reads a subtree rooted at &lt;NMEnclosedGraphic&gt;.</summary>
        public void ReadXml(XmlReader reader)
        {
            XPathNavigator navigator = new XPathDocument(reader).CreateNavigator();
            XPathNavigator node = navigator.SelectSingleNode("NMEnclosedGraphic/name");
            if (node != null) Name = node.Value;
            node = navigator.SelectSingleNode("NMEnclosedGraphic/path");
            if (node != null) Path = node.Value;
            node = navigator.SelectSingleNode("NMEnclosedGraphic/isOutlineNumber");
            if (node != null) IsOutlineNumber = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            node = navigator.SelectSingleNode("NMEnclosedGraphic/graphic/NMGraphic");
            if (node != null) Graphic = NMGraphic.InitFromXml(node.ReadSubtree());
        }

        public void WriteXml(XmlWriter writer, string wrapper)
        {
            writer.WriteStartElement(wrapper);
            writer.WriteStartElement("NMEnclosedGraphic");
            writer.WriteString("name", Name);
            writer.WriteString("path", Path);
            writer.WriteBoolean("isOutlineNumber", IsOutlineNumber);
            if (Graphic != null) Graphic.WriteXml(writer, "graphic");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
