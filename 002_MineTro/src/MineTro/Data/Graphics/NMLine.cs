/*
 * A map graphic drawn as a horizontal line along the bottom edge of its bounds. Its path, hit area
 * and connection points all derive from that edge. Fill and flipping are fixed off, and their
 * setters ignore input. It adds no extra XML data.
 */
namespace MineTro.Data.Graphics {
	using System;
	#region Using Directives

	using System.Linq;
	using MineTro.Data.Utils;
	using SD = System.Drawing;
    using System.Xml;

	#endregion

	[Serializable]
	public class NMLine : NMGraphic {
		#region Constructors

		public NMLine() {
		}

		public NMLine(SD.RectangleF rect)
			: base(rect) {
		}

		#endregion

		public override GRAPHIC_CLASS GraphicClass {
			get {
				return GRAPHIC_CLASS.LINE;
			}
		}

        public override void WriteAdditionalXmlData(XmlWriter writer)
        {

        }

        /// <summary>
        /// The line runs from the bottom-left to the bottom-right corner of Bounds, so the height
        /// moves the line only through Bottom.
        /// </summary>
        public override SD.Drawing2D.GraphicsPath GetGraphicsPath() {
			SD.Drawing2D.GraphicsPath path = new SD.Drawing2D.GraphicsPath();
			path.AddLine(new SD.PointF(this.Bounds.Left, this.Bounds.Bottom), new SD.PointF(this.Bounds.Right, this.Bounds.Bottom));
			return path;
		}

		public override Boolean FlippedHorizontally {
			get {
				return false;
			}
			set {
			}
		}

		public override Boolean FlippedVertically {
			get {
				return false;
			}
			set {
			}
		}

		public override Boolean CanDrawFill() {
			return false;
		}

		public override Boolean DrawsFill {
			get {
				return false;
			}
			set {
			}
		}

		/// <summary>
		/// A selected line also counts a hit on any of its knobs. A box thinner than 10 is padded
		/// equally above and below: with Y 100, height 0 and stroke 2, it becomes Y 95 with height
		/// 10, a band from 95 to 105 around the line at 100.
		/// </summary>
		public override Boolean HitTest(SD.PointF point, Boolean isSel) {
			if (isSel && this.KnobAt(point) != NMKnob.None) {
				return true;
			}
			var b = this.Bounds;
			if (b.Height < 10) {
				b.Height += this.StrokeWidth + 8;
				b.Y -= this.StrokeWidth * 0.5f + 4;
			}
			return b.Contains(point);
		}

		public override TEXT_POSITION TextPosition {
			get {
				return TEXT_POSITION.ON_TOP;
			}
		}

		/// <summary>
		/// Only the middle-left and middle-right knobs are offered, unless the owning branch has an
		/// enclosed image.
		/// </summary>
		public override NMKnobMasks KnobMask() {
			if (Branch != null && Branch.EnclosedImage != null) {
				return NMKnobMasks.AllKnobs;
			}
			return NMKnobMasks.MiddleLeft | NMKnobMasks.MiddleRight;
		}

		public override SD.PointF GetConnectionPoint(RectSide side, float position) {
			SD.RectangleF r = Bounds;
			// A zero-height rectangle on the bottom edge makes connections attach to the drawn
			// line.
			r = new SD.RectangleF(new SD.PointF(r.X, r.Bottom), new SD.SizeF(r.Width, 0));
			return NMGraphic.GetConnectionPoint(side, position, r);
		}
	}
}
