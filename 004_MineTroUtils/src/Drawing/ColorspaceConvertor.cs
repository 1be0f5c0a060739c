#region Using Directives

using System;
using System.Drawing;

#endregion

namespace MineTro.Utils.Drawing {

	/// <summary>
	/// Groups the convertion methods for colorspaces.
	/// </summary>
	public static class ColorspaceConvertor {
		/// <summary>
		/// Converts a HSVA color to a <see cref="Color"/> structure.
		/// </summary>
		/// <param name="color">HSVA color representation to be converted.</param>
		/// <returns>The converted color.</returns>
		public static System.Drawing.Color HsvaToColor(HsvaColor color) {
			return HsvaToColor(color.Hue, color.Saturation, color.Value, color.Alpha);
		}

		/// <summary>
		/// Converts a HSVA color to the respective <see cref="Color"/> instance.
		/// </summary>
		/// <param name="hue">Specifies the color's hue angle in decimal degree.
		/// The range must be 0..360.</param>
		/// <param name="saturation">Specifies the color's saturation as a percentage from
		/// 0..100.</param>
		/// <param name="value">Specifies the color's value as a percentage from
		/// 0..100.</param>
		/// <returns>The converted color.</returns>
		public static System.Drawing.Color HsvaToColor(float hue, float saturation, float value) {
			return HsvaToColor(hue, saturation, value, 255);
		}
		/// <summary>
		/// Converts a HSVA color to the respective <see cref="Color"/> instance.
		/// </summary>
		/// <param name="hue">Specifies the color's hue angle in decimal degree.
		/// The range must be 0..360.</param>
		/// <param name="saturation">Specifies the color's saturation as a percentage from
		/// 0..100.</param>
		/// <param name="value">Specifies the color's value as a percentage from
		/// 0..100.</param>
		/// <param name="alpha">Specifies the color's alpha channel as an integer value
		/// from 0..255.</param>
		/// <returns>The converted color.</returns>
		public static System.Drawing.Color HsvaToColor(float hue, float saturation, float value, float alpha) {
			return HsvaToColor(hue, saturation, value, alpha, HsvScalingMode.H360_S100_V100);
		}

		/// <summary>
		/// Converts a HSVA color to the respective <see cref="Color"/> instance.
		/// </summary>
		/// <param name="hue">Specifies the color's hue angle in decimal degree.</param>
		/// <param name="saturation">Specifies the color's saturation as a percentage from
		/// 0..100.</param>
		/// <param name="value">Specifies the color's value as a percentage from
		/// 0..100.</param>
		/// <param name="alpha">Specifies the color's alpha channel as an integer value
		/// from 0..255.</param>
		/// <param name="mode">Specifies the valid range of values of the specified
		/// arguments hue, saturation and value, respectively.</param>
		/// <returns>The converted color.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If any of the specified values
		/// are not in their range.</exception>
		public static System.Drawing.Color HsvaToColor(float hue, float saturation, float value, float alpha, HsvScalingMode mode) {
			CheckValues(hue, saturation, value, alpha, mode);

			double h = 0, s = 0, v = 0;
			double r = 0, g = 0, b = 0;
			int sector; // selected sector
			double m, n, p, k; // temporary variables

			switch(mode) {
				case HsvScalingMode.H255_S255_V255:
					// 0..255 maps onto 0..360 degrees; 255 gives 360 % 360 = 0, the same hue as 0.
					h = (hue / 255d * 360) % 360;
					s = saturation / 255d;
					v = value / 255d;
					break;
				default:
				case HsvScalingMode.H360_S100_V100:
					// Hue 360 passes CheckValues and becomes 0, the same colour.
					h = hue % 360d;
					s = saturation / 100d;
					v = value / 100d;
					break;
			}

			// Zero saturation is grey: every channel equals value and hue is ignored.
			if(s == 0) {
				r = v;
				g = v;
				b = v;
			} else {
				// Each sector spans 60 degrees and k is the position inside it. h stays below 360
				// after the modulo, so sector is 0..5.
				double dh = (h / 60.0);
				sector = (int)(Math.Floor(dh));
				k = dh - sector;

				// Example: h=90, s=1, v=1 gives sector 1, k=0.5, m=0, n=0.5, p=0.5, so r=0.5, g=1,
				// b=0, which is (127, 255, 0).
				m = v * (1 - s); // m = v * (1 - s)
				n = v * (1 - s * k); // n = v * (1 - s*k)
				p = v * (1 - s * (1 - k)); // p = v * (1 - s*(1-k))

				switch(sector) {
					case 0:
						r = v;
						g = p;
						b = m;
						break;
					case 1:
						r = n;
						g = v;
						b = m;
						break;
					case 2:
						r = m;
						g = v;
						b = p;
						break;
					case 3:
						r = m;
						g = n;
						b = v;
						break;
					case 4:
						r = p;
						g = m;
						b = v;
						break;
					case 5:
						r = v;
						g = m;
						b = n;
						break;
				}
			}

			// Channels and alpha are truncated, not rounded: 0.5 * 255 = 127.5 becomes 127.
			return System.Drawing.Color.FromArgb((int)alpha, (int)(r * 255), (int)(g * 255), (int)(b * 255));
		}

		static void CheckValues(float hue, float saturation, float value, float alpha, HsvScalingMode mode) {
			string ofRangeString = "must be in the range [{0}, {1}]";

			// All bounds are inclusive, and alpha is checked the same way in both modes.
			if((alpha < 0) || (alpha > 255)) {
				throw new ArgumentOutOfRangeException("alpha", 
					string.Format(ofRangeString, 0, 255));
			}

			// Any unlisted mode is checked against the 360/100/100 ranges, matching the
			// conversion's default branch.
			switch(mode) {
				case HsvScalingMode.H255_S255_V255:
					if((hue < 0) || (hue > 255)) {
						throw new ArgumentOutOfRangeException("hue", 
							string.Format(ofRangeString, 0, 255));
					}

					if((saturation < 0) || (saturation > 255)) {
						throw new ArgumentOutOfRangeException("saturation", 
							string.Format(ofRangeString, 0, 255));
					}

					if((value < 0) || (value > 255)) {
						throw new ArgumentOutOfRangeException("value", 
							string.Format(ofRangeString, 0, 255));
					}
					break;
				default:
				case HsvScalingMode.H360_S100_V100:
					if((hue < 0) || (hue > 360)) {
						throw new ArgumentOutOfRangeException("hue", 
							string.Format(ofRangeString, 0, 360));
					}

					if((saturation < 0) || (saturation > 100)) {
						throw new ArgumentOutOfRangeException("saturation", 
							string.Format(ofRangeString, 0, 100));
					}

					if((value < 0) || (value > 100)) {
						throw new ArgumentOutOfRangeException("value", 
							string.Format(ofRangeString, 0, 100));
					}
					break;
			}
		}

		/// <summary>
		/// Converts the specified <see cref="Color"/> to a the respective
		/// <see cref="HsvaColor"/> representation.
		/// </summary>
		/// <param name="color">Color to be converted.</param>
		/// <returns>The converted color.</returns>
		/// <exception cref="Exception">If the color conversion fails.</exception>
		public static HsvaColor ColorToHsva(System.Drawing.Color color) {
			return RgbaToHsva(color.R, color.G, color.B, color.A);
		}
		/// <summary>
		/// Converts the specified RGBA colors to <see cref="HsvaColor"/> representation.
		/// </summary>
		/// <param name="red">The red part of the color. Must from within [0, 256)</param>
		/// <param name="green">The green part of the color. Must from within [0, 256)</param>
		/// <param name="blue">The blue part of the color. Must from within [0, 256)</param>
		/// <returns>The converted color.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If the specific colors are not in the specified range.</exception>
		/// <exception cref="Exception">If the color conversion fails.</exception>
		public static HsvaColor RgbaToHsva(float red, float green, float blue) {
			return RgbaToHsva(red, green, blue, 255);
		}
		/// <summary>
		/// Converts the specified RGBA colors to <see cref="HsvaColor"/> representation.
		/// </summary>
		/// <param name="red">The red part of the color. Must from within [0, 256)</param>
		/// <param name="green">The green part of the color. Must from within [0, 256)</param>
		/// <param name="blue">The blue part of the color. Must from within [0, 256)</param>
		/// <param name="alpha">The alpha part of the color. Must from within [0, 256)</param>
		/// <returns>The converted color.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If the specific colors are not in the specified range.</exception>
		/// <exception cref="Exception">If the color conversion fails.</exception>
		public static HsvaColor RgbaToHsva(float red, float green, float blue, float alpha) {
			return RgbaToHsva(red, green, blue, alpha, HsvScalingMode.H360_S100_V100);
		}

		/// <summary>
		/// Specifies the values of red, green, blue and alpha, respectively, and also the
		/// range of the resulting values.
		/// </summary>
		/// <param name="red">The red part of the color. Must from within [0, 256)</param>
		/// <param name="green">The green part of the color. Must from within [0, 256)</param>
		/// <param name="blue">The blue part of the color. Must from within [0, 256)</param>
		/// <param name="alpha">Alpha part of the color.</param>
		/// <param name="mode">The resulting values scale.</param>
		/// <returns>The converted color.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If the specific colors are not in the specified range.</exception>
		/// <exception cref="Exception">If the color conversion fails.</exception>
		public static HsvaColor RgbaToHsva(float red, float green, float blue, float alpha, HsvScalingMode mode) {
			double r, g, b;
			double min, max;
			double delta;

			r = red / 255d;
			g = green / 255d;
			b = blue / 255d;

			min = Math.Min(Math.Min(r, g), b);
			max = max = Math.Max(Math.Max(r, g), b);

			double h, s;
			double v = max;
			delta = max - min;

			// Black (max 0) or grey (delta 0) gives hue and saturation 0, which also avoids
			// dividing by zero.
			if((max == 0) || (delta == 0)) {
				// grey
				s = 0;
				h = 0;
			} else {
				s = delta / max;

				// Hue comes out in sector units: red maximum gives -1..1, green 1..3, blue 3..5. A
				// tie such as r == g picks the first branch; both give the same hue.
				if(r == max) {
					h = (g - b) / delta;
				} else if(g == max) {
					h = 2 + (b - r) / delta;
				} else {
					h = 4 + (r - g) / delta;
				}
			}

			// Example: RGB(255, 128, 0) gives delta 1, h = 0.502 * 60 = 30.1, s = 1, v = 1, so
			// (30.1, 100, 100).
			h *= 60;
			// Negative hues from the red branch, for example -30, wrap to 330.
			if(h < 0)
				h += 360;

			switch(mode) {
				case HsvScalingMode.H255_S255_V255:
					// Alpha is passed through unscaled in both modes; only hue, saturation and
					// value are rescaled.
					return new HsvaColor((float)((h / 360) * 255), (float)(s * 255), (float)(v * 255), alpha, HsvScalingMode.H255_S255_V255);
				default:
				case HsvScalingMode.H360_S100_V100:
					return new HsvaColor((float)h, (float)(s * 100), (float)(v * 100), alpha, HsvScalingMode.H360_S100_V100);
			}
		}
	}
}
