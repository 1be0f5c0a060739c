/*
 * Holds a character style as public fields and moves it between several forms: a System.Drawing
 * Font, a dictionary keyed by StyleFlag, a binary stream, and back into a Font. Flag masks choose
 * which fields ToHashtable copies out and which fields Apply merges in. Apply returns a changed
 * copy and leaves the receiver as it was. Colors with zero alpha fall back to the fore color and
 * then to black through the Active properties. GetFont resolves the family and size with fallbacks
 * before it builds a Font, and ToSubscript and ToSuperscript measure that Font to return a copy
 * with a new size and baseline offset.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;
using PowerGui.Utils;
using NScribe;

namespace PowerGui.Text {
	[Serializable]
	public class TextStyle: IStyle, ICloneable {
		public bool Bold;
		public bool Italic;
		/// <summary>
		/// Strikeout and Underline are bytes rather than flags: GetFont treats any nonzero value as
		/// on, and ToString prints values other than 1 as numbers.
		/// </summary>
		public byte Strikeout;
		public byte Underline;
		public float Kerning;
		/// <summary>
		/// A value of zero or less counts as unset, and ActualEmSize then gives 12.
		/// </summary>
		public float EmSize;
		public float BaseLineOffset;
		/// <summary>
		/// A color with alpha 0, Color.Empty included, counts as unset for the Active properties
		/// below.
		/// </summary>
		public Color ForeColor;
		public Color UnderlineColor;
		public Color StrikeoutColor;
		/// <summary>
		/// The family name is stored as given, and ActualFamily resolves it against the installed
		/// fonts.
		/// </summary>
		public string FontFamily;
		public string Link;

		public TextStyle() {
		}

		/// <summary>
		/// Copies only the style bits, the point size and the family name, so Kerning,
		/// BaseLineOffset, the colors and Link stay at their defaults. A null font leaves every
		/// field at its default.
		/// </summary>
		public TextStyle(Font model): this() {
			if (model != null) {
				Bold = (model.Style & FontStyle.Bold) != 0;
				Italic = (model.Style & FontStyle.Italic) != 0;
				Strikeout = (byte) ((model.Style & FontStyle.Strikeout) != 0? 1: 0);
				Underline = (byte) ((model.Style & FontStyle.Underline) != 0? 1: 0);
				EmSize = model.SizeInPoints;
				FontFamily = model.FontFamily.Name;
			}
		}

		/// <summary>
		/// Reads only the keys that are present. Bool, byte, Color and string values must already
		/// have that exact boxed type, or the cast throws. The float fields go through
		/// Convert.ToSingle, so any convertible number works; for example, a boxed int 10 becomes
		/// 10f.
		/// </summary>
		public TextStyle(IDictionary dict) {
			if (dict.Contains(StyleFlag.Bold)) Bold = (bool) dict[StyleFlag.Bold];
			if (dict.Contains(StyleFlag.Italic)) Italic = (bool) dict[StyleFlag.Italic];
			if (dict.Contains(StyleFlag.Strikeout)) Strikeout = (byte) dict[StyleFlag.Strikeout];
			if (dict.Contains(StyleFlag.Underline)) Underline = (byte) dict[StyleFlag.Underline];
			if (dict.Contains(StyleFlag.Kerning)) Kerning = Convert.ToSingle(dict[StyleFlag.Kerning]);
			if (dict.Contains(StyleFlag.EmSize)) EmSize = Convert.ToSingle(dict[StyleFlag.EmSize]);
			if (dict.Contains(StyleFlag.BaseLineOffset)) BaseLineOffset = Convert.ToSingle(dict[StyleFlag.BaseLineOffset]);
			if (dict.Contains(StyleFlag.ForeColor)) ForeColor = (Color) dict[StyleFlag.ForeColor];
			if (dict.Contains(StyleFlag.UnderlineColor)) UnderlineColor = (Color) dict[StyleFlag.UnderlineColor];
			if (dict.Contains(StyleFlag.StrikeoutColor)) StrikeoutColor = (Color) dict[StyleFlag.StrikeoutColor];
			if (dict.Contains(StyleFlag.FontFamily)) FontFamily = (string) dict[StyleFlag.FontFamily];
			if (dict.Contains(StyleFlag.Link)) Link = (string) dict[StyleFlag.Link];
		}

		/// <summary>
		/// Writes all twelve fields, so the table holds every key even when a field is default or
		/// null.
		/// </summary>
		public Hashtable ToHashtable() {
			Hashtable dict = new Hashtable();
			dict[StyleFlag.Bold] = Bold;
			dict[StyleFlag.Italic] = Italic;
			dict[StyleFlag.Strikeout] = Strikeout;
			dict[StyleFlag.Underline] = Underline;
			dict[StyleFlag.Kerning] = Kerning;
			dict[StyleFlag.EmSize] = EmSize;
			dict[StyleFlag.BaseLineOffset] = BaseLineOffset;
			dict[StyleFlag.ForeColor] = ForeColor;
			dict[StyleFlag.UnderlineColor] = UnderlineColor;
            dict[StyleFlag.StrikeoutColor] = StrikeoutColor;
			dict[StyleFlag.FontFamily] = FontFamily;
			dict[StyleFlag.Link] = Link;
			return dict;
		}

		/// <summary>
		/// Adds a key only when its bit is set in flags, so a flags value of zero gives an empty
		/// table.
		/// </summary>
		public Hashtable ToHashtable(StyleFlag flags) {
			Hashtable dict = new Hashtable();
			if ((flags & StyleFlag.Bold) != 0) dict[StyleFlag.Bold] = Bold;
			if ((flags & StyleFlag.Italic) != 0) dict[StyleFlag.Italic] = Italic;
			if ((flags & StyleFlag.Strikeout) != 0) dict[StyleFlag.Strikeout] = Strikeout;
			if ((flags & StyleFlag.Underline) != 0) dict[StyleFlag.Underline] = Underline;
			if ((flags & StyleFlag.Kerning) != 0) dict[StyleFlag.Kerning] = Kerning;
			if ((flags & StyleFlag.EmSize) != 0) dict[StyleFlag.EmSize] = EmSize;
			if ((flags & StyleFlag.BaseLineOffset) != 0) dict[StyleFlag.BaseLineOffset] = BaseLineOffset;
			if ((flags & StyleFlag.ForeColor) != 0) dict[StyleFlag.ForeColor] = ForeColor;
			if ((flags & StyleFlag.UnderlineColor) != 0) dict[StyleFlag.UnderlineColor] = UnderlineColor;
			if ((flags & StyleFlag.StrikeoutColor) != 0) dict[StyleFlag.StrikeoutColor] = StrikeoutColor;
			if ((flags & StyleFlag.FontFamily) != 0) dict[StyleFlag.FontFamily] = FontFamily;
			if ((flags & StyleFlag.Link) != 0) dict[StyleFlag.Link] = Link;
			return dict;
		}
		
		/// <summary>
		/// Shallow copy: every field is a value type or a string, so the copy shares nothing that
		/// can be changed in place.
		/// </summary>
		public virtual object Clone() {
			return MemberwiseClone();
		}

		/// <summary>
		/// The layout is a zero Int32 tag, two bools, two bytes, three singles, three ARGB Int32
		/// colors, and then a 1 or 0 marker byte. When the marker is 1, the family follows as a
		/// length-prefixed UTF-8 string. Read must consume fields in this same order. The writer is
		/// not disposed, so the stream stays open for the caller.
		/// </summary>
		public void Write(Stream s) {
			BinaryWriter w = new BinaryWriter(s, Encoding.UTF8);
			w.Write(0);	// version
			w.Write(Bold);
			w.Write(Italic);
			w.Write(Strikeout);
			w.Write(Underline);
			w.Write(Kerning);
			w.Write(EmSize);
			w.Write(BaseLineOffset);
			w.Write(ForeColor.ToArgb());
			w.Write(UnderlineColor.ToArgb());
			w.Write(StrikeoutColor.ToArgb());
			if (FontFamily != null) {
				w.Write((byte) 1);
				w.Write(FontFamily);
			} else {
				w.Write((byte) 0);
			}
		}

		public void Read(Stream s) {
			BinaryReader r = new BinaryReader(s, Encoding.UTF8);
			// Skips the leading tag that Write puts out, without checking it.
			r.ReadInt32();
			Bold = r.ReadBoolean();
			Italic = r.ReadBoolean();
			Strikeout = r.ReadByte();
			Underline = r.ReadByte();
			Kerning = r.ReadSingle();
			EmSize = r.ReadSingle();
			BaseLineOffset = r.ReadSingle();
			// Colors come back from ARGB values only, so a named color such as Color.Red reads
			// back as an unnamed color that compares unequal under ==.
			ForeColor = Color.FromArgb(r.ReadInt32());
			UnderlineColor = Color.FromArgb(r.ReadInt32());
			StrikeoutColor = Color.FromArgb(r.ReadInt32());
			// FontFamily is assigned only when the marker byte is nonzero.
			byte flg = r.ReadByte();
			if (flg > 0) FontFamily = r.ReadString();
		}

		/// <summary>
		/// When the strikeout color is fully transparent, this falls back to ActiveForeColor, so an
		/// unset strikeout color follows the text color.
		/// </summary>
		public Color ActiveStrikeoutColor {
			get {
				if (StrikeoutColor.A == 0) {
					return ActiveForeColor;
				} else {
					return StrikeoutColor;
				}
			}
		}

		public Color ActiveUnderlineColor {
			get {
				if (UnderlineColor.A == 0) {
					return ActiveForeColor;
				} else {
					return UnderlineColor;
				}
			}
		}

		/// <summary>
		/// Any ForeColor with alpha 0 renders as black.
		/// </summary>
		public Color ActiveForeColor {
			get {
				if (ForeColor.A == 0) {
					return Color.Black;
				} else {
					return ForeColor;
				}
			}
		}

		/// <summary>
		/// Measures the current font through a Graphics on a 1x1 bitmap. Returns a copy whose
		/// EmSize is the font's subscript height and whose BaseLineOffset grows by the subscript Y
		/// offset. The receiver does not change, and every drawing object is disposed before the
		/// method returns.
		/// </summary>
		public TextStyle ToSubscript() {
			TextStyle style = (TextStyle) Clone();
			using (Bitmap image = new Bitmap(1, 1)) {
				using (Graphics g = Graphics.FromImage(image)) {
					using (GdiGraphics gi = new GdiGraphics(GdiUnit.Document, FontQuality.GridFit, g)) {
						using (Font font = GetFont()) {
							using (GdiFont gdi = new GdiFont(gi, font)) {
								OutlineTextMetric m = gdi.GetOutlineMetric(gi);
								style.EmSize = m.SubscriptSize.Height;
								style.BaseLineOffset += m.SubscriptOffset.Y;
							}
						}
					}
				}
			}
			return style;
		}

		/// <summary>
		/// Works like ToSubscript but uses the superscript size and offset.
		/// </summary>
		public TextStyle ToSuperscript() {
			TextStyle style = (TextStyle) Clone();
			using (Bitmap image = new Bitmap(1, 1)) {
				using (Graphics g = Graphics.FromImage(image)) {
					using (GdiGraphics gi = new GdiGraphics(GdiUnit.Document, FontQuality.GridFit, g)) {
						using (Font font = GetFont()) {
							using (GdiFont gdi = new GdiFont(gi, font)) {
								OutlineTextMetric m = gdi.GetOutlineMetric(gi);
								style.EmSize = m.SuperscriptSize.Height;
								style.BaseLineOffset += m.SuperscriptOffset.Y;
							}
						}
					}
				}
			}
			return style;
		}

		/// <summary>
		/// Interface entry point: the flag must be a StyleFlag and the model a TextStyle, or the
		/// casts throw.
		/// </summary>
		IStyle IStyle.Apply(IStyle model, object flag) {
			return Apply((StyleFlag) flag, (TextStyle) model);
		}

		/// <summary>
		/// Returns a copy of this style in which each flagged field comes from model, while
		/// unflagged fields keep this style's values. For example, applying Bold|EmSize from a bold
		/// 14pt model to a regular 10pt style gives bold 14pt with this style's own color and
		/// family.
		/// </summary>
		public TextStyle Apply(StyleFlag flag, TextStyle model) {
			TextStyle style = (TextStyle) MemberwiseClone();
			if ((flag & StyleFlag.Bold) != 0) style.Bold = model.Bold;
			if ((flag & StyleFlag.Italic) != 0) style.Italic = model.Italic;
			if ((flag & StyleFlag.Strikeout) != 0) style.Strikeout = model.Strikeout;
			if ((flag & StyleFlag.Underline) != 0) style.Underline = model.Underline;
			if ((flag & StyleFlag.Kerning) != 0) style.Kerning = model.Kerning;
			if ((flag & StyleFlag.EmSize) != 0) style.EmSize = model.EmSize;
			if ((flag & StyleFlag.BaseLineOffset) != 0) style.BaseLineOffset = model.BaseLineOffset;
			if ((flag & StyleFlag.ForeColor) != 0) style.ForeColor = model.ForeColor;
			if ((flag & StyleFlag.UnderlineColor) != 0) style.UnderlineColor = model.UnderlineColor;
			if ((flag & StyleFlag.StrikeoutColor) != 0) style.StrikeoutColor = model.StrikeoutColor;
			if ((flag & StyleFlag.FontFamily) != 0) style.FontFamily = model.FontFamily;
			return style;
		}

		/// <summary>
		/// Unlike ActiveUnderlineColor, only Color.Empty counts as unset here, and the fallback is
		/// ForeColor itself rather than black. Equals and GetHashCode use this method, so an empty
		/// underline color equals one set to the fore color.
		/// </summary>
		public Color GetUnderlineColor() {
			if (UnderlineColor == Color.Empty) {
				return ForeColor;
			} else {
				return UnderlineColor;
			}
		}

		public Color GetStrikeColor() {
			if (StrikeoutColor == Color.Empty) {
				return ForeColor;
			} else {
				return StrikeoutColor;
			}
		}

		/// <summary>
		/// When the family lacks the requested italic/bold pair, this first tries flipping italic,
		/// then flipping bold, then flipping both, and throws InvalidOperationException if none is
		/// available. For example, Bold+Italic on a family with only Regular and Bold ends on Bold.
		/// With withStroke false, strikeout and underline are left out. The caller owns the
		/// returned Font.
		/// </summary>
		public Font GetFont(bool withStroke) {
			FontFamily family = ActualFamily;
			FontStyle style = GetStyle(Italic, Bold);
			if (!family.IsStyleAvailable(style)) {
				if (family.IsStyleAvailable(GetStyle(!Italic, Bold))) {
					style = GetStyle(!Italic, Bold);
				} else if (family.IsStyleAvailable(GetStyle(Italic, !Bold))) {
					style = GetStyle(Italic, !Bold);
				} else if (family.IsStyleAvailable(GetStyle(!Italic, !Bold))) {
					style = GetStyle(!Italic, !Bold);
				} else {
					throw new InvalidOperationException();
				}
			}
			if (withStroke) {
				if (Strikeout != 0) style |= FontStyle.Strikeout;
				if (Underline != 0) style |= FontStyle.Underline;
			}
			return new Font(family, ActualEmSize, style);
		}

		public Font GetFont() {
			return GetFont(true);
		}

		public static FontStyle GetStyle(bool italic, bool bold) {
			FontStyle style = FontStyle.Regular;
			if (italic) style |= FontStyle.Italic;
			if (bold) style |= FontStyle.Bold;
			return style;
		}

		public float ActualEmSize {
			get {
				float size = EmSize;
				if (size <= 0) size = 12;
				return size;
			}
		}

		/// <summary>
		/// Tries the exact name first. If the name is unknown, the FontFamily constructor throws
		/// ArgumentException, and the installed family with the highest StringSearch.ListMatch
		/// score wins, the first one on ties. A null name, or no family scoring above -1, gives the
		/// generic sans serif family.
		/// </summary>
		public FontFamily ActualFamily {
			get {
				FontFamily result = null;
				if (FontFamily != null) {
					try {
						result = new FontFamily(FontFamily);
					} catch (ArgumentException) {
						FontFamily[] installedFonts = System.Drawing.FontFamily.Families;
						int score = -1;
						foreach (FontFamily fam in installedFonts) {
							int value = StringSearch.ListMatch(FontFamily, fam.Name, 4);
							if (value > score) {
								score = value;
								result = fam;
							}
						}
					}
				}
				if (result == null) result = System.Drawing.FontFamily.GenericSansSerif;
				return result;
			}
		}

		/// <summary>
		/// Calls GetFont, so it builds a Font and can throw InvalidOperationException when no style
		/// fits the family.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			builder.Append("Style(");
			builder.Append(GetFont().Name);
			if (Bold) {
				builder.Append(", ");
				builder.Append("Bold");
			}
			if (Italic) {
				builder.Append(", ");
				builder.Append("Italic");
			}
			builder.Append(", ");
			builder.AppendFormat("ForeColor({0})", ForeColor);
			if (Strikeout != 0) {
				builder.Append(", ");
				if (Strikeout == 1) {
					if (StrikeoutColor != Color.Empty) {
						builder.AppendFormat("Strikeout({0})", StrikeoutColor);
					} else {
						builder.Append("Strikeout");
					}
				} else {
					if (StrikeoutColor != Color.Empty) {
						builder.AppendFormat("Strikeout {0} ({1})", Strikeout, StrikeoutColor);
					} else {
						builder.AppendFormat("Strikeout {0}", Strikeout);
					}
				}
			}
			if (Underline != 0) {
				builder.Append(", ");
				if (UnderlineColor != Color.Empty) {
					builder.AppendFormat("Underline({0}, {1})", Underline, UnderlineColor);
				} else {
					builder.AppendFormat("Underline({0})", Underline);
				}
			}
			if (Kerning != 0f) {
				builder.Append(", ");
				builder.AppendFormat("Kerning({0})", Kerning);
			}
			builder.Append(", ");
			builder.AppendFormat("EmSize({0})", EmSize);
			if (BaseLineOffset != 0f) {
				builder.Append(", ");
				builder.AppendFormat("BaseLineOffset({0})", BaseLineOffset);
			}
			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// Compares underline and strikeout colors through their fallbacks and compares family
		/// names as exact, case-sensitive strings. Link is not compared.
		/// </summary>
		public override bool Equals(object obj) {
			if (!(obj is TextStyle)) {
				return false;
			}
			TextStyle m = (TextStyle) obj;
			return Bold == m.Bold 
				&& Italic == m.Italic 
				&& Strikeout == m.Strikeout 
				&& Underline == m.Underline
				&& Kerning == m.Kerning 
				&& EmSize == m.EmSize
				&& BaseLineOffset == m.BaseLineOffset
				&& ForeColor == m.ForeColor
				&& GetUnderlineColor() == m.GetUnderlineColor()
				&& GetStrikeColor() == m.GetStrikeColor()
				&& FontFamily == m.FontFamily;
		}

		/// <summary>
		/// Combines the same fields that Equals uses, color fallbacks included, so equal styles
		/// hash alike. Bold and Italic flip bits 24 and 25, and Strikeout and Underline are shifted
		/// into place from bits 16 and 18.
		/// </summary>
		public override int GetHashCode() {
			int h = 0;
			if (FontFamily != null) {
				h = FontFamily.GetHashCode();
			}
			if (Bold) h ^= 0x01000000;
			if (Italic) h ^= 0x02000000;
			h ^= ForeColor.GetHashCode();
			h ^= GetUnderlineColor().GetHashCode();
			h ^= GetStrikeColor().GetHashCode();
			h ^= EmSize.GetHashCode();
			h ^= Kerning.GetHashCode();
			h ^= (Strikeout << 16) | (Underline << 18);
			h ^= BaseLineOffset.GetHashCode();
			return h;
		}
	}
}
