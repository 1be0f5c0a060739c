using System;
using System.Drawing;
using System.Xml;


namespace MineTro.Data.Graphics
{
    /// <summary>
    /// Cloud graphic, filled by default. It writes no XML data of its own beyond the base graphic.
    /// </summary>
    [Serializable()]
    public class NMCloud : NMGraphic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NMCloud"/> class.
        /// </summary>
        public NMCloud() : this(RectangleF.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NMCloud"/> class.
        /// </summary>
        /// <param name="rect">The rect.</param>
        public NMCloud(RectangleF rect) : base(rect)
        {
            DrawsFill = true;
        }

        public override GRAPHIC_CLASS GraphicClass
        {
            get { return GRAPHIC_CLASS.CLOUD; }
        }
        /// <summary>
        /// Writes the additional XML data.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteAdditionalXmlData(XmlWriter writer)
        {
        }
    }
}
