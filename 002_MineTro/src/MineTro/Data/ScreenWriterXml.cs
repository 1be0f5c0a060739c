using System;
using System.Text;
using System.Xml;
using PowerGui.Text;

namespace MineTro.Data
{
    /// <summary>
    /// Screenplay text: each line of a Document carries its screenplay style as a line style.
    /// Stored as &lt;screenplay&gt;&lt;line style="..."&gt;text&lt;/line&gt;...&lt;/screenplay&gt;.
    /// </summary>
    public static class ScreenWriterXml
    {
        public enum SWStyle
        {
            Undefined,
            General,
            Scene,
            Action,
            CharacterName,
            Parenthetical,
            Dialogue,
            Transition,
            Shot,
            Title
        }

        private const string StyleKey = "ScreenWriterStyle";

        public static SWStyle GetStyle(Document doc, int line)
        {
            return GetStyle(doc.LineStyle.GetAttributes(line));
        }

        public static SWStyle GetStyle(AttributedRange.AttributedItem item)
        {
            object value = item.Attributes[StyleKey];
            return value is SWStyle ? (SWStyle)value : SWStyle.Undefined;
        }

        /// <summary>Gives the lines that the character range touches the style.</summary>
        public static void SetStyle(Document doc, int offset, int length, SWStyle style)
        {
            doc.SetLineStyle(offset, length, StyleKey, style);
        }

        public static string ToXmlString(Document doc)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("screenplay");
                for (int i = 0; i < doc.LineCount; i++)
                {
                    string line = doc.Text.GetLine(i).ToString().TrimEnd('\n');
                    writer.WriteStartElement("line");
                    writer.WriteAttributeString("style", GetStyle(doc, i).ToString());
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                    writer.WriteString(line);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        public static Document FromXmlString(string xml)
        {
            XmlDocument source = new XmlDocument();
            source.LoadXml(xml);
            XmlNodeList lines = source.SelectNodes("screenplay/line");
            string[] texts = new string[lines.Count];
            for (int i = 0; i < lines.Count; i++) texts[i] = lines[i].InnerText;
            Document doc = new Document(string.Join("\n", texts));
            for (int i = 0; i < lines.Count; i++)
            {
                XmlAttribute style = lines[i].Attributes["style"];
                if (style != null && Enum.IsDefined(typeof(SWStyle), style.Value))
                    SetStyle(doc, doc.Text.GetLineOffset(i), 0, (SWStyle)Enum.Parse(typeof(SWStyle), style.Value));
            }
            return doc;
        }
    }
}
