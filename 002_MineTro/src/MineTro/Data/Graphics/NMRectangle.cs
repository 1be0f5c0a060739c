/*
 * Builds the outline path for a rectangle graphic. If the bounds have zero width or zero height,
 * the path is a single line from the top-left to the bottom-right corner. Rounded corners give a
 * rounded path whose radius is capped. Every other corner style gives a plain rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

using MineTro.Utils.Drawing.Drawing2D;

namespace MineTro.Data.Graphics
{
	[Serializable()]
	public class NMRectangle : NMGraphic
	{
		public NMRectangle()
			: this(RectangleF.Empty)
		{
		}

		public NMRectangle(RectangleF bounds) : base(bounds)
		{
		}

		public override GRAPHIC_CLASS GraphicClass
		{
			get { return GRAPHIC_CLASS.RECTANGLE; }
		}

		public override GraphicsPath GetGraphicsPath()
		{
			GraphicsPath _gp;
			RectangleF rect;
			float maxRadius, radius;


			if (Bounds.Width == 0 || Bounds.Height == 0) {
				_gp = new GraphicsPath();
				_gp.AddLine(Bounds.Location, new PointF(Bounds.Right, Bounds.Bottom));
				return _gp;
			}

			switch(CornerMode)
			{
				case CornerStyle.Rounded:
					rect = Bounds;
					// The radius is capped at half the shorter side. For example, bounds of 40 by
					// 100 with CornerAmount 30 give a radius of 20.
					maxRadius = (rect.Size.Height < rect.Size.Width ? rect.Size.Height : rect.Size.Width) / 2;
					radius = CornerAmount;
					if(radius > maxRadius) radius = maxRadius;
					
					return GraphicsPathHelper.GetRoundedRectanglePath(rect, radius);
				case CornerStyle.Angled:
				case CornerStyle.Square:
				default:
					_gp = new GraphicsPath();
					_gp.AddRectangle(Bounds);
					return _gp;
			}
		}

		public override void WriteAdditionalXmlData(XmlWriter writer)
		{
		}
	}
}
