using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using GNUstep.Foundation;
using MineTro.Data.Utils;
using MineTro.Utils;
using PowerGui.Text;

namespace MineTro.Data
{
    /// <summary>
    /// Rich text of a branch: a PowerGui Document whose edits are undone through the owning
    /// branch's undo manager and which tells its owner when it changes.
    /// </summary>
    public class NMRichText : IUndoSource
    {
        private const StyleFlag FontFlags = StyleFlag.Bold | StyleFlag.Italic | StyleFlag.Strikeout | StyleFlag.Underline | StyleFlag.EmSize | StyleFlag.FontFamily;

        private Document _text;

        public NMRichText(NMMapBranch owner) : this(owner, new Document())
        {
        }

        public NMRichText(NMMapBranch owner, Document text)
        {
            Owner = owner;
            Text = text;
        }

        internal NMMapBranch Owner { get; set; }

        public UndoManager UndoManager
        {
            get { return Owner != null ? Owner.UndoManager : null; }
        }

        public Document Text
        {
            get { return _text; }
            set
            {
                if (_text != null) _text.DocumentChanged -= _text_DocumentChanged;
                _text = value ?? new Document();
                _text.UndoSource = this;
                _text.DocumentChanged += _text_DocumentChanged;
            }
        }

        private void _text_DocumentChanged(object sender, DocumentEventArgs e)
        {
            if (Owner != null) Owner.IsDirty = true;
            if (Owner != null) Owner.OnFilterTextChanged();
            if (TextChanged != null) TextChanged(this, new GenericEventArgs<NMRichText>(this));
        }

        public event EventHandler<GenericEventArgs<NMRichText>> TextChanged;

        public int Length
        {
            get { return _text.Length; }
        }

        public int LineCount
        {
            get { return _text.LineCount; }
        }

        public string String
        {
            get { return _text.ToString(); }
            set { _text.Replace(0, _text.Length, value ?? ""); }
        }

        public void SetFont(Font font)
        {
            if (font == null) return;
            _text.ApplyTextStyles(0, _text.Length, new TextStyle(font).ToHashtable(FontFlags));
        }

        private IEnumerable<TextStyle> Styles()
        {
            foreach (AttributedRange.AttributedItem item in _text.TextStyle)
                if (item.Length > 0) yield return new TextStyle(item.ToHashtable());
        }

        /// <summary>The largest font used in the text; null for an empty text.</summary>
        public Font GetHeighestFont()
        {
            TextStyle highest = null;
            foreach (TextStyle style in Styles())
                if (highest == null || style.ActualEmSize > highest.ActualEmSize) highest = style;
            return highest == null ? null : highest.GetFont();
        }

        /// <summary>True when a run names a font family that is not installed.</summary>
        public bool HasUnknownFont()
        {
            foreach (TextStyle style in Styles())
            {
                if (style.FontFamily == null) continue;
                try
                {
                    new FontFamily(style.FontFamily).Dispose();
                }
                catch (ArgumentException)
                {
                    return true;
                }
            }
            return false;
        }

        #region Measuring

        private static readonly System.Drawing.Graphics Measurer = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));

        /// <summary>Width of each line (unwrapped) and its height.</summary>
        internal List<SizeF> MeasureLines()
        {
            List<SizeF> lines = new List<SizeF>();
            float width = 0, height = 0;
            lock (Measurer)
            {
                foreach (AttributedRange.AttributedItem item in _text.TextStyle)
                {
                    if (item.Length <= 0) continue;
                    using (Font font = new TextStyle(item.ToHashtable()).GetFont())
                    {
                        string[] pieces = _text.Text.GetText(item.Location, item.Length).Split('\n');
                        for (int i = 0; i < pieces.Length; i++)
                        {
                            if (i > 0)
                            {
                                lines.Add(new SizeF(width, height));
                                width = 0;
                                height = 0;
                            }
                            if (pieces[i].Length > 0)
                                width += Measurer.MeasureString(pieces[i], font, PointF.Empty, StringFormat.GenericTypographic).Width;
                            height = Math.Max(height, font.GetHeight(Measurer));
                        }
                    }
                }
                if (height == 0)
                    using (Font font = new TextStyle().GetFont()) height = font.GetHeight(Measurer);
            }
            lines.Add(new SizeF(width, height));
            return lines;
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the text and, for each styled run, its range, font, colour, underline and
        /// strikethrough.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("richText");
            writer.WriteStartElement("string");
            writer.WriteAttributeString("xml", "space", null, "preserve");
            writer.WriteString(String);
            writer.WriteEndElement();
            foreach (AttributedRange.AttributedItem item in _text.TextStyle)
            {
                if (item.Length <= 0) continue;
                TextStyle style = new TextStyle(item.ToHashtable());
                writer.WriteStartElement("run");
                writer.WriteNSRange("range", new NSRange((uint)item.Location, (uint)item.Length));
                if (style.FontFamily != null || style.EmSize > 0)
                    NMXmlHelper.WriteNMWinFont(writer, new NMWinFont { Name = style.ActualFamily.Name, Size = style.ActualEmSize, Bold = style.Bold, Italic = style.Italic });
                writer.WriteNSColor("color", style.ForeColor);
                writer.WriteString("underline", style.Underline.ToString());
                writer.WriteString("strikethrough", style.Strikeout.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads what WriteXml wrote; the navigator stands on the richText element.</summary>
        internal void ReadXml(XPathNavigator navigator)
        {
            Document doc = new Document(navigator.SelectSingleNode("string") != null ? navigator.SelectSingleNode("string").Value : "");
            foreach (XPathNavigator run in navigator.Select("run"))
            {
                XPathNavigator node = run.SelectSingleNode("range");
                if (node == null) continue;
                NSRange range = NMXmlHelper.ReadNSRange(node.ReadSubtree());
                if (range.location + range.length > doc.Length || range.length == 0) continue;
                Dictionary<string, object> attributes = new Dictionary<string, object>();
                node = run.SelectSingleNode("NMWinFont");
                if (node != null) attributes[NSStringDocument.NMWinFontAttributeName] = NMXmlHelper.ReadNMWinFont(node.ReadSubtree());
                node = run.SelectSingleNode("underline");
                attributes[NSStringDocument.NSUnderlineStyleAttributeName] = node != null ? node.ValueAsInt : 0;
                node = run.SelectSingleNode("strikethrough");
                attributes[NSStringDocument.NSStrikethroughStyleAttributeName] = node != null ? node.ValueAsInt : 0;
                Hashtable styles = new Hashtable();
                Font font = FontManager.InferFont(attributes, FontFamily.GenericSansSerif);
                if (font != null)
                {
                    foreach (DictionaryEntry entry in new TextStyle(font).ToHashtable(FontFlags)) styles[entry.Key] = entry.Value;
                    font.Dispose();
                }
                node = run.SelectSingleNode("color");
                if (node != null) styles[StyleFlag.ForeColor] = node.ReadSubtree().ReadColorElement();
                doc.ApplyTextStyles((int)range.location, (int)range.length, styles);
            }
            Text = doc;
        }

        #endregion
    }
}
