/*
 * Holds a shadow's blur radius, color and offset, and round-trips them through XML. The Set/Shadow
 * accessor methods and the properties read and write the same three backing fields, so either
 * style of access sees the same values. WriteXml emits the three values as named child elements,
 * and ReadXml picks them back up by those same element names.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using MineTro.Data.Utils;

namespace GNUstep.AppKit
{
    [Serializable]
    public class NSShadow
    {
        // instance variables
        private float _blurRadius;
        /// <summary>
        /// Stays an empty Color until it is set or read from XML.
        /// </summary>
        private Color _color;
        /// <summary>
        /// Stays a zero SizeF until it is set or read from XML.
        /// </summary>
        private SizeF _offset;

        // methods
        public NSShadow()
        {
        }

        public virtual void SetShadowBlurRadius(float _val)
        {
            BlurRadius = _val;
        }

        public virtual void SetShadowOffset(SizeF _offset)
        {
            Offset = _offset;
        }

        public virtual void SetShadowColor(Color color)
        {
            Color = color;
        }

        public virtual SizeF ShadowOffset()
        {
            return Offset;
        }

        public virtual float ShadowBlurRadius()
        {
            return BlurRadius;
        }

        public virtual Color ShadowColor()
        {
            return Color;
        }

        #region Properties

        public float BlurRadius
        {
            get { return _blurRadius; }
            set { _blurRadius = value; }
        }
        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public SizeF Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }
        #endregion

        #region Loading/Saving
        /// <summary>
        /// Reads to the end of the reader and sets a field whenever it meets an element with one of
        /// the names WriteXml uses. Other elements are passed over, and a field whose element is
        /// absent keeps its current value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                // get blur radius
                if (reader.Name == "shadowBlurRadius")
                    BlurRadius = reader.ReadElementContentAsFloat();
                // These are separate ifs, not else-ifs. ReadElementContentAsFloat leaves the
                // reader on the following node, so the next element can still be matched in the
                // same pass.
                if (reader.Name == "shadowColor")
                    Color = NMXmlHelper.ReadColorElement(reader.ReadSubtree());
                if (reader.Name == "shadowOffset")
                    Offset = NMXmlHelper.ReadSizeF(reader.ReadSubtree());
            }
        }

        /// <summary>
        /// The child element names written here must stay identical to the ones ReadXml matches.
        /// ReadXml never checks the wrapper element's name.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("NSRadius");
            NMXmlHelper.WriteFloat(writer, "shadowBlurRadius", BlurRadius);
            NMXmlHelper.WriteNSColor(writer, "shadowColor", Color);
            NMXmlHelper.WriteSizeF(writer, "shadowOffset", Offset);
            writer.WriteEndElement();
        }
        #endregion
    }
}
