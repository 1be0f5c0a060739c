/*
 * Graphic that reports the CUSTOM graphic class; its XML override writes nothing and does not call
 * the base version.
 */
using System.Drawing;

namespace MineTro.Data.Graphics
{
  public class NMCustomBranchShape : NMGraphic
  {
    public NMCustomBranchShape() : base()
    {
    }

    public NMCustomBranchShape(RectangleF rect) : base(rect)
    {
    }

    public override GRAPHIC_CLASS GraphicClass
    {
      get { return GRAPHIC_CLASS.CUSTOM; }
    }

    #region Xml Serialization
    public override void WriteAdditionalXmlData(System.Xml.XmlWriter writer)
    {
    }
    #endregion
  }
}
