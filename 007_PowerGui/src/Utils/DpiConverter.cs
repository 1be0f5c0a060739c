/*
 * Converts lengths between a GraphicsUnit and device pixels at a given DPI, and reads the screen
 * DPI once and caches it. Each point, size and rectangle overload splits its value into single
 * axes, using dpi.Width for X or width and dpi.Height for Y or height. All of them funnel into the
 * two float methods, and overloads without a printing argument pass false. For each supported
 * unit, ToPixel and ToUnit undo each other.
 */
using System;
using System.Drawing;

namespace PowerGui.Utils {
	public static class DpiConverter {
		/// <summary>
		/// Cached screen DPI; SizeF.Empty means it has not been read yet.
		/// </summary>
		private static SizeF screenDpi;

		public static RectangleF ToPixel(GraphicsUnit unit, SizeF dpi, RectangleF value) {
			return new RectangleF(
				ToPixel(unit, dpi, false, value.Location),
				ToPixel(unit, dpi, false, value.Size)
			);
		}

		public static RectangleF ToPixel(GraphicsUnit unit, SizeF dpi, bool printing, RectangleF value) {
			return new RectangleF(
				ToPixel(unit, dpi, printing, value.Location),
				ToPixel(unit, dpi, printing, value.Size)
			);
		}

		public static SizeF ToPixel(GraphicsUnit unit, SizeF dpi, SizeF value) {
			return new SizeF(
				ToPixel(unit, dpi.Width, false, value.Width),
				ToPixel(unit, dpi.Height, false, value.Height)
			);
		}

		public static SizeF ToPixel(GraphicsUnit unit, SizeF dpi, bool printing, SizeF value) {
			return new SizeF(
				ToPixel(unit, dpi.Width, printing, value.Width),
				ToPixel(unit, dpi.Height, printing, value.Height)
			);
		}

		public static PointF ToPixel(GraphicsUnit unit, SizeF dpi, PointF value) {
			return new PointF(
				ToPixel(unit, dpi.Width, false, value.X),
				ToPixel(unit, dpi.Height, false, value.Y)
			);
		}

		public static PointF ToPixel(GraphicsUnit unit, SizeF dpi, bool printing, PointF value) {
			return new PointF(
				ToPixel(unit, dpi.Width, printing, value.X),
				ToPixel(unit, dpi.Height, printing, value.Y)
			);
		}

		/// <summary>
		/// Scales by dpi divided by the unit's count per inch: 1 for Inch, 300 for Document, 25.4
		/// for Millimeter and 72 for Point. For example, 12 points at 96 DPI gives 12*96/72 = 16
		/// pixels. Display passes through unchanged unless printing, where it is treated as 1/100
		/// inch. A dpi below 1 throws, and so does any unlisted unit such as World.
		/// </summary>
		public static float ToPixel(GraphicsUnit unit, float dpi, bool printing, float value) {
			if (dpi < 1f) {
				throw new ArgumentOutOfRangeException("dpi");
			}
			switch (unit) {
				case GraphicsUnit.Pixel:
					return value;
				case GraphicsUnit.Display:
					if (printing) {
						return (value * dpi / 100f);
					}
					return value;
				case GraphicsUnit.Document:
					return (value * dpi / 300f);
				case GraphicsUnit.Inch:
					return (value * dpi);
				case GraphicsUnit.Millimeter:
					return (value * dpi / 25.4f);
				case GraphicsUnit.Point:
					return (value * dpi / 72f);
			}
			throw new NotSupportedException();
		}

		public static RectangleF ToUnit(GraphicsUnit unit, SizeF dpi, RectangleF pixels) {
			return new RectangleF(
				ToUnit(unit, dpi, false, pixels.Location),
				ToUnit(unit, dpi, false, pixels.Size)
			);
		}

		public static RectangleF ToUnit(GraphicsUnit unit, SizeF dpi, bool printing, RectangleF pixels) {
			return new RectangleF(
				ToUnit(unit, dpi, printing, pixels.Location),
				ToUnit(unit, dpi, printing, pixels.Size)
			);
		}

		public static SizeF ToUnit(GraphicsUnit unit, SizeF dpi, SizeF pixels) {
			return new SizeF(
				ToUnit(unit, dpi.Width, false, pixels.Width),
				ToUnit(unit, dpi.Height, false, pixels.Height)
			);
		}

		public static SizeF ToUnit(GraphicsUnit unit, SizeF dpi, bool printing, SizeF pixels) {
			return new SizeF(
				ToUnit(unit, dpi.Width, printing, pixels.Width),
				ToUnit(unit, dpi.Height, printing, pixels.Height)
			);
		}

		public static PointF ToUnit(GraphicsUnit unit, SizeF dpi, PointF pixels) {
			return new PointF(
				ToUnit(unit, dpi.Width, false, pixels.X),
				ToUnit(unit, dpi.Height, false, pixels.Y)
			);
		}

		public static PointF ToUnit(GraphicsUnit unit, SizeF dpi, bool printing, PointF pixels) {
			return new PointF(
				ToUnit(unit, dpi.Width, printing, pixels.X),
				ToUnit(unit, dpi.Height, printing, pixels.Y)
			);
		}

		/// <summary>
		/// Reverses ToPixel: 16 pixels at 96 DPI in Point gives 16*72/96 = 12, and 96 pixels at 96
		/// DPI in Document gives 300.
		/// </summary>
		public static float ToUnit(GraphicsUnit unit, float dpi, bool printing, float pixels) {
			if (dpi < 1f) {
				throw new ArgumentOutOfRangeException("dpi");
			}
			switch (unit) {
				case GraphicsUnit.Pixel:
					return pixels;
				case GraphicsUnit.Display:
					if (printing) {
						return (pixels * 100f / dpi);
					}
					return pixels;
				case GraphicsUnit.Document:
					return (pixels * 300f / dpi);
				case GraphicsUnit.Inch:
					return (pixels / dpi);
				case GraphicsUnit.Millimeter:
					return (pixels * 25.4f / dpi);
				case GraphicsUnit.Point:
					return (pixels * 72f / dpi);
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Read from ScreenGraphics on first use and reused afterwards. A reading of 0x0 would
		/// equal SizeF.Empty, so the screen would be queried again on the next call.
		/// </summary>
		public static SizeF ScreenDPI {
			get {
				if (screenDpi.Equals(SizeF.Empty)) {
					using (ScreenGraphics g = new ScreenGraphics()) {
						screenDpi = new SizeF(g.Graphics.DpiX, g.Graphics.DpiY);
					}
				}
				return screenDpi;
			}
		}
	}
}
