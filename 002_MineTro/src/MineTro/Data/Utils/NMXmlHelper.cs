/*
 * Static helpers convert fonts, ranges, dates, colors, booleans, sizes, points, bounds,
 * dictionaries and "inherited" settings to and from XML, with each value stored as named child
 * elements. Most readers loop on reader.Read() until their reader runs out, pick up children by
 * element name and ignore every other node, so they expect a reader that ends with the element
 * being decoded, such as one from ReadSubtree. The writers emit the same child names, and many
 * wrap them in an outer element only when a name is passed. GetGenericFromNSXml picks a reader by
 * element name for untyped dictionary and array values, and can recurse through
 * FillDictionaryFromNSDictionaryNode and ReadNSArray. Inherited values are encoded with sentinels:
 * -1 for numbers and enums, "2" for booleans, and no element at all for strings and colors.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using MineTro.Utils;
using MineTro.Utils.Logging;
using GNUstep.AppKit;
using GNUstep.Foundation;

using TZ4Net;

namespace MineTro.Data.Utils
{
	public static class NMXmlHelper
	{
		#region read/write core methods
        /// <summary>
        /// Reads the optional filename and data children until the reader ends. An element that
        /// never appears leaves its argument null for the NSTextAttachment constructor, and a data
        /// text that is not valid Base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public static NSTextAttachment ReadAttachedText(XmlReader reader)
		{
			string fileName = null;
			byte[] data = null;

			while(reader.Read())
			{
				if (reader.Name == "filename") fileName = reader.ReadElementContentAsString();

				if (reader.Name == "data")
				{
					string encodedData = reader.ReadElementContentAsString();
					data = Convert.FromBase64String(encodedData);
				}
			}

			return new NSTextAttachment(fileName, data);
		}
		
		/// <summary>
		/// Writes no wrapper element, and skips an empty file name or empty data, so
		/// ReadAttachedText sees null for whatever was skipped.
		/// </summary>
		public static void WriteAttachedText(XmlWriter writer, NSTextAttachment data)
		{
			if (!String.IsNullOrEmpty(data.FileName)) writer.WriteElementString("filename", data.FileName);

			if ((data.Data != null) && (data.Data.Length > 0))
			{
				writer.WriteElementString("data", Convert.ToBase64String(data.Data));
			}
		}

		/// <summary>
		/// The bold and italic flags come from a subtree reader scoped to their own element,
		/// because ReadBoolean consumes its reader to the end. A size that is not a valid float
		/// makes ReadElementContentAsFloat throw.
		/// </summary>
		public static NMWinFont ReadNMWinFont(XmlReader reader)
		{
			var result = new NMWinFont();
			
			while (reader.Read())
			{
				if (reader.Name == "name") result.Name = reader.ReadElementContentAsString();

				if (reader.Name == "size") result.Size = reader.ReadElementContentAsFloat();

				if (reader.Name == "bold") result.Bold = ReadBoolean(reader.ReadSubtree());

				if (reader.Name == "italic") result.Italic = ReadBoolean(reader.ReadSubtree());
			}

			return result;
		}

		/// <summary>
		/// Produces the NMWinFont element that GetGenericFromNSXml hands back to ReadNMWinFont,
		/// with the flags written as YES/NO.
		/// </summary>
		public static void WriteNMWinFont(XmlWriter writer, NMWinFont font)
		{
			writer.WriteStartElement("NMWinFont");

			writer.WriteElementString("name", font.Name);
			WriteFloat(writer, "size", font.Size);
			WriteBoolean(writer, "bold", font.Bold);
			WriteBoolean(writer, "italic", font.Italic);

			writer.WriteEndElement();
		}
		
		/// <summary>
		/// A null value writes no element at all, so a reader keeps its own default for that field.
		/// </summary>
		public static void WriteString(this XmlWriter writer, string name, string value)
		{
			if (value != null)
			{
				writer.WriteElementString(name, value);
			}
		}

		/// <summary>
		/// Non-string values are written through their ToString result, so the text depends on each
		/// type's own formatting.
		/// </summary>
		public static void WriteString(this XmlWriter writer, string name, object value)
		{

			if (value != null)
			{
				if (value is string)
				{
					writer.WriteElementString(name, value as string);
					return;
				}
				writer.WriteElementString(name, value.ToString());
			}
		}

		/// <summary>
		/// XmlConvert formats culture-invariantly, e.g. 0.5f becomes "0.5" on any machine locale.
		/// </summary>
		public static void WriteFloat(this XmlWriter writer, string name, float value)
		{
			writer.WriteElementString(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Reading the raw text first and parsing it through GetFloatFromString lets the "#IND"
		/// marker be stripped before conversion.
		/// </summary>
		public static float ReadFloatFromCurrentReaderPosition(XmlReader reader)
		{
			var text = reader.ReadElementContentAsString();
			return GetFloatFromString(text);
		}

		/// <summary>
		/// A null or empty string yields 1, not 0. Otherwise any "#IND" marker is removed and the
		/// rest is parsed with XmlConvert.ToSingle, which throws FormatException on text it
		/// rejects.
		/// </summary>
		public static float GetFloatFromString(string value)
		{
			float result = 1;
			if (!String.IsNullOrEmpty(value))
			{
				// floatvalues are stored in archives sometimes with the invalid characters
				// #IND
				if (value.IndexOf ("#IND") != -1)
				{
					value = value.Replace ("#IND","");
				}

				result = XmlConvert.ToSingle(value);
			}
			return result;
		}

		#region NSRange
		/// <summary>
		/// Both numbers are read as floats and then cast, so "3.7" becomes 3. A child that never
		/// appears stays 0.
		/// </summary>
		public static NSRange ReadNSRange(XmlReader reader)
		{
			uint location = 0;
			uint length = 0;

			while(reader.Read())
			{
				if (reader.Name == "location") location = (uint)reader.ReadElementContentAsFloat();
				if (reader.Name == "length") length = (uint)reader.ReadElementContentAsFloat();
			}

			return new NSRange(location, length);
		}

		/// <summary>
		/// With a null name the location and length children go straight into the element the
		/// writer is currently in.
		/// </summary>
		public static void WriteNSRange(this XmlWriter writer, string name, NSRange range)
		{
			if (name != null) writer.WriteStartElement(name);

			WriteString(writer, "location", range.location.ToString());
			WriteString(writer, "length", range.length.ToString());

			if (name != null) writer.WriteEndElement();
		}
		#endregion
		
		#region NSCalendarDate
		/// <summary>
		/// Returns the zone's standard and daylight names in that order. Where a name contains a
		/// parenthesised part, only the text inside the first pair of parentheses is kept, e.g.
		/// "Central European Time (CET)" becomes "CET". GetUTCOffset compares against these
		/// strings.
		/// </summary>
		private static string[] GetAbbreviation(OlsonTimeZone zone)
		{
			string[] zoneAbbr = new string[2];
			zoneAbbr[0] = zone.StandardName;
			zoneAbbr[1] = zone.DaylightName;
			
			Regex regex = new Regex(@"\(([^\)]+)\)");
			for (int i = 0; i<zoneAbbr.Length;i++)
			{
				Match m = regex.Match(zoneAbbr[i]);
				if (m.Success)
				{
					zoneAbbr[i] = m.Groups[1].Value;
				}
			}
			
			return zoneAbbr;
		}
		/// <summary>
		/// Same as the two-argument overload with ignoreInvalidData false, so a failed parse is
		/// logged as an error.
		/// </summary>
		public static DateTime? ReadElementAsNSCalendarDate(XmlReader reader)
		{
			return ReadElementAsNSCalendarDate(reader,false);
		}
				
		
		/// <summary>
		/// Each numeric child goes through int.TryParse, which leaves the field at 0 when the text
		/// fails, and empty elements are skipped. The parts are joined into an en-US "MM/dd/yyyy
		/// HH:mm:ss ±offset" string, parsed to UTC and then turned into local time. A month or day
		/// of 0 makes the parse fail. In that case the result is null whatever ignoreInvalidData
		/// says; the flag only changes the log severity.
		/// </summary>
		public static DateTime? ReadElementAsNSCalendarDate(XmlReader reader,bool ignoreInvalidData)
		{
			DateTime? result = new DateTime?();
			
			int year = 0;
			int month = 0;
			int day = 0;
			int hour = 0;
			int minute = 0;
			int second = 0;
			float utc = 0;
			string timeZoneKey = "";
			
			while(reader.Read())
			{
				if (!reader.IsEmptyElement)
				{
					if (reader.Name == "year") int.TryParse(reader.ReadElementContentAsString(), out year);
					if (reader.Name == "month") int.TryParse(reader.ReadElementContentAsString(), out month);
	
					if (reader.Name == "day") int.TryParse(reader.ReadElementContentAsString(), out day);
					if (reader.Name == "hour") int.TryParse(reader.ReadElementContentAsString(), out hour);
					if (reader.Name == "minute") int.TryParse(reader.ReadElementContentAsString(), out minute);
	
					if (reader.Name == "second") int.TryParse(reader.ReadElementContentAsString(), out second);
	
					if (reader.Name == "timeZone") timeZoneKey = reader.ReadElementContentAsString();
					if (reader.Name == "utc") utc = reader.ReadElementContentAsFloat();
				}
			}

			// sometimes previously damaged entries provided out of range hours
			if (hour < 0)
			{
				Logger.Shared.Log(LogSeverity.debug, "corrected NSCalendarDate hour from", hour, "to 0");
				hour = 0;
			}
			else if (hour > 23)
			{
				Logger.Shared.Log(LogSeverity.debug, "corrected NSCalendarDate hour from", hour, "to 23");
				hour = 23;
			}

			
			// sometimes the utc is not given (tee hee)
			// so we use the tzKey to guess
			double calcutc = utc;

			// A utc of 0 also covers an explicit zero offset. In that case a non-empty timeZone
			// naming another zone overrides it with that zone's offset.
			if (calcutc == 0)
			{
				try
				{
					calcutc = GetUTCOffset (timeZoneKey);
				}
				catch (ArgumentException e)
				{
					// An unknown or out-of-range zone key leaves calcutc at 0, so the date is read
					// as UTC.
					Logger.Shared.Log(LogSeverity.error, e, "using UTC 0 instead");
				}
			}

			// A negative offset already carries its '-' from ToString, so "+" is only prepended
			// for zero or positive values, e.g. -5 gives "-5" and 2 gives "+2".
			string valuetoparse = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2} {6}{7}", 
				                                month, day, year,
				                                hour, minute, second,
				                                (calcutc < 0)?"":"+", calcutc.ToString());
			
			DateTime univtime;
			IFormatProvider xx = new CultureInfo ("en-US");
			if (DateTime.TryParse(valuetoparse, xx, DateTimeStyles.AdjustToUniversal, out univtime))
			{
				// The returned value is in the local zone of the machine running the code, not the
				// zone stored in the XML.
				result = univtime.ToLocalTime();
			}
			else
			{
				if (ignoreInvalidData)
				{
					Logger.Shared.Log(LogSeverity.debug, "value couldn't be parsed as a DateTime", valuetoparse, "returnin empty datetime");
					return result;
				}
				else
				{
					Logger.Shared.Log(LogSeverity.error, "value couldn't be parsed as a DateTime", valuetoparse);	
				}

			}
			
			return result;
		}
		
		/// <summary>
		/// Tries these in order and stops at the first hit: empty gives 0; the GMT/UTC standard
		/// names give 0; a "GMT" or "UTC" prefix with an integer suffix from -12 to 12 (e.g.
		/// "GMT+3" gives 3, "UTC" alone gives 0); the lowercase name table; an Olson zone name; and
		/// finally a scan of every Olson abbreviation. Each failed stage throws ArgumentException.
		/// </summary>
		private static double GetUTCOffset(string timeZone)
		{
			// if its null or empty just return UTC
			if (timeZone == null || timeZone.Trim ().Length == 0)
			{
				Logger.Shared.Log(LogSeverity.debug, "trying to get UTCOffset from empty timzone", "returnin 0");
				return 0;
			}
			
			// These full names must be matched before the prefix check below, or "GMT Standard
			// Time" would reach int.TryParse(" Standard Time") and throw.
			if ((timeZone.ToUpper() == "GMT Standard Time".ToUpper())
			    || (timeZone.ToUpper() == "UTC Standard Time".ToUpper()))
			{
				return 0;
			}
			
			int intZone;
			// StartsWith is case-sensitive here, unlike the lowercase name table further down, so
			// "gmt+2" skips this branch.
			if ((timeZone.StartsWith("GMT")) || (timeZone.StartsWith("UTC")))
			{
				if (timeZone.Length > 3)
				{
					if (!int.TryParse(timeZone.Substring(3), out intZone))
					{
						throw new ArgumentException(string.Format("unknown timzone {0}", timeZone));
					}
	
					if ((intZone > 12) || (intZone < -12))
					{
						throw new ArgumentException(string.Format("incorrect value from timezone '{0}' --> '{1}' (should be between +12 and -12)", timeZone, intZone.ToString()));
					}
					
					return intZone;
				}
				else
				{
					return 0;
				}
			}
				
			var tz = timeZone.ToLower ();
				switch (tz)
				{
						case "pacific standard time":
						return -8;
						
						case "newfoundland standard time":
						// 3 hours plus 30 minutes gives 3.5 TotalHours, returned as -3.5; the
						// daylight case below gives -2.5.
						TimeSpan current = TimeSpan.FromHours (3);
						TimeSpan temp = current.Add (TimeSpan.FromMinutes (30));
						return (temp.TotalHours*-1);
						
						case "newfoundland daylight time":
						TimeSpan curr = TimeSpan.FromHours (2);
						TimeSpan tempp = curr.Add (TimeSpan.FromMinutes (30));
						return (tempp.TotalHours*-1);
						
						case "atlantic standard time":
						return -4;
						
						case "atlantic daylight time":
						return -3;
						
						case "eastern standard time":
						return -5;
						
						case "eastern daylight time":
						return -4;
						
						case "central standard time":
						return -6;
						
						case "central daylight time":
						return -5;
						
						case "mountain standard time":
						return -7;
						
						case "mountain daylight time":
						return -6;
						
						case "alaska standard time":
						return -9;
						
						case "alaska daylight time":
						return -8;
						
						case "hawaii-aleutian standard time":
						return -10;
						
						case "hawaii-aleutian daylight time":
						return -9;
						
						case "paris, madrid":
						return 1;
						
						case "jerusalem standard time":
						case "fle standard time":
						return 2;
						
						case "indian standard time":
						// 5 hours plus 30 minutes gives +5.5.
						TimeSpan tspan = TimeSpan.FromHours (5);
						TimeSpan chonky = tspan.Add (TimeSpan.FromMinutes (30));
						return chonky.TotalHours;

						case "aus eastern standard time":
						return 10;
						
						case "new zealand standard time":
						return 12;
						
						case "west-europa (standaardtijd)":
						return 1;
						
						default:
						break;
				}
			double offs;
				
				// must be added after the timezone checks above
				// as something like west-europa will wind up being
				// early daylight savings time instead of standard
				try
				{
					// TimeSpan.Hours takes only the whole-hour component of RawUtcOffset, so the
					// result here is always a whole number.
					var uzone = OlsonTimeZone.GetTimeZone(timeZone);
					offs = uzone.RawUtcOffset.Hours;
				}
				catch (ArgumentException)
				{
					// Walks every Olson zone and compares the input, case-sensitively, with each
					// standard and daylight abbreviation. The first zone that matches supplies the
					// offset.
					foreach (string key in OlsonTimeZone.AllNames)
					{
						string[] abbreviation = GetAbbreviation(OlsonTimeZone.GetTimeZone(key));
						
						for (int i = 0; i < abbreviation.Length; i++)
						{
							if (timeZone == abbreviation[i])
							{
								var utz = OlsonTimeZone.GetTimeZone(key);
								offs = utz.RawUtcOffset.Hours;
								return offs;
							}
						}
					}
					
					// Reached only when no abbreviation matched. ReadElementAsNSCalendarDate
					// catches this exception and falls back to offset 0.
					throw new ArgumentException(string.Format("could not get UTC offset from timezone {0}", timeZone));
				}
				return offs;
		}
		
		/// <summary>
		/// Writes the NSCalendarDate element with no outer wrapper.
		/// </summary>
		public static void WriteNSCalendarDate(this XmlWriter writer, DateTime dtm)
		{
			WriteNSCalendarDate(writer, null, dtm);
		}

		/// <summary>
		/// DateTime.MinValue means "no date" and writes nothing. The fields are dtm's own
		/// components, with the year padded to four digits and the rest unpadded. The utc child is
		/// the current machine zone's offset for that instant, which ReadElementAsNSCalendarDate
		/// uses to rebuild the same moment.
		/// </summary>
		public static void WriteNSCalendarDate(this XmlWriter writer, string name, DateTime dtm)
		{
			if (dtm == DateTime.MinValue) // ignore "no date" values
				return;

			if (name != null) writer.WriteStartElement(name);

			writer.WriteStartElement("NSCalendarDate");
			WriteString(writer, "year", dtm.Year.ToString("d4"));
			WriteString(writer, "month", dtm.Month.ToString());
			WriteString(writer, "day", dtm.Day.ToString());

			WriteString(writer, "hour", dtm.Hour.ToString());
			WriteString(writer, "minute", dtm.Minute.ToString());
			WriteString(writer, "second", dtm.Second.ToString());

			WriteFloat(writer, "utc", (float)TimeZone.CurrentTimeZone.GetUtcOffset(dtm).TotalHours);
			writer.WriteEndElement();
			if (name != null) writer.WriteEndElement();
		}
		#endregion

		#region NSColor
		/// <summary>
		/// Stored components are fractions from 0 to 1. Each is clamped to 0 to 255 and scaled by
		/// 255, so 0.5 becomes 127. Missing red, green or blue stays 0, while missing alpha
		/// defaults to 1, which is fully opaque (255). Empty elements are skipped.
		/// </summary>
		public static Color ReadColorElement(this XmlReader reader)
		{
			float redComp = 0.0f;
			float greenComp = 0.0f;
			float blueComp = 0.0f;
			float alphaComp = 1.0f;
						
			while(reader.Read())
			{
				if (!reader.IsEmptyElement)
				{
					if (reader.Name == "redComponent")
					{
						// sometimes in xml comes values less than zero
						redComp = ReadFloatFromCurrentReaderPosition(reader);
						redComp = Math.Min(Math.Max(0.0f, redComp), 255.0f);
					}
					if (reader.Name == "greenComponent") 
					{
						greenComp = ReadFloatFromCurrentReaderPosition(reader);
						greenComp = Math.Min(Math.Max(0.0f, greenComp), 255.0f);
					}
					if (reader.Name == "blueComponent") 
					{
						blueComp = ReadFloatFromCurrentReaderPosition(reader);
						blueComp = Math.Min(Math.Max(0.0f, blueComp), 255.0f);
					}
					if (reader.Name == "alphaComponent")
					{
						alphaComp = ReadFloatFromCurrentReaderPosition(reader);
						alphaComp = Math.Min(Math.Max(0.0f, alphaComp), 255.0f);
					}
				}
			}
			
			return System.Drawing.Color.FromArgb((int)(alphaComp*255), (int)(redComp*255), (int)(greenComp*255), (int)(blueComp*255));
		}
		
		public static void WriteNSColor(this XmlWriter writer, System.Drawing.Color color)
		{
			WriteNSColor(writer, null, color);
		}

		/// <summary>
		/// Color.Empty writes nothing at all. Each channel is written as a fraction, e.g. R = 51
		/// becomes 0.2, matching what ReadColorElement expects.
		/// </summary>
		public static void WriteNSColor(this XmlWriter writer, string name, System.Drawing.Color color)
		{
			if (color.IsEmpty) return;

			if (name != null) writer.WriteStartElement(name);

			writer.WriteStartElement("NSColor");
			WriteFloat(writer, "redComponent", color.R / 255f);
			WriteFloat(writer, "greenComponent", color.G / 255f);
			WriteFloat(writer, "blueComponent", color.B / 255f);
			WriteFloat(writer, "alphaComponent", color.A / 255f);
			writer.WriteEndElement();

			if (name != null) writer.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// Booleans are stored as the literal text YES or NO.
		/// </summary>
		public static void WriteBoolean(this XmlWriter writer, string element, bool value)
		{
			WriteString(writer, element, value ? "YES" : "NO");
		}

		/// <summary>
		/// Only nodes with a non-empty Value count, which in practice means text nodes. The first
		/// text equal to "YES" (case-sensitive) sets true, and the !result guard stops any later
		/// node from setting it back to false. Anything else, including "yes" or no text at all,
		/// gives false.
		/// </summary>
		public static bool ReadBoolean(XmlReader reader)
		{
			bool result = false;
			while (reader.Read())
			{
				if ((!result) && (!reader.IsEmptyElement))
				{
					string value = reader.Value;

					if (!String.IsNullOrEmpty(value))
					{
						result = value == "YES";
					}
				}
			}

			return result;
		}

		#region NSFont
		/// <summary>
		/// Returns null when fontName or size is missing or empty, or when size fails to parse.
		/// NumberStyles.AllowDecimalPoint alone rejects a sign or exponent, so "-12" returns null.
		/// </summary>
		public static Font ReadNSFontData(XmlReader reader)
		{
			string name = "";
			string size = "";

			while (reader.Read())
			{
				if (!reader.IsEmptyElement)
				{
					if (reader.Name == "fontName") name = reader.ReadElementContentAsString();
					if (reader.Name == "size") size = reader.ReadElementContentAsString();
				}
			}

			if (String.IsNullOrEmpty(name)) return null;
			if (String.IsNullOrEmpty(size)) return null;

			float fsize;
			if (!float.TryParse(size, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out fsize))
			{
				return null;
			}

			return FontManager.GetFont(name, fsize);
		}

		/// <summary>
		/// The font name is mapped through FontManager.GetMacOSXName. The size is written with
		/// XmlConvert, whose ordinary decimals the en-US parse in ReadNSFontData accepts.
		/// </summary>
		public static void WriteNSFontData(XmlWriter writer, Font font)
		{
			writer.WriteStartElement("NSFont");
			WriteString(writer, "fontName", FontManager.GetMacOSXName(font));
			WriteFloat(writer, "size", font.Size);
			writer.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// A child that never appears stays 0, and non-numeric content makes
		/// ReadElementContentAsFloat throw.
		/// </summary>
		public static SizeF ReadSizeF(this XmlReader reader)
		{
			float width = 0.0f;
			float height = 0.0f;

			while(reader.Read())
			{
				if (reader.Name == "width") width = reader.ReadElementContentAsFloat();
				if (reader.Name == "height") height = reader.ReadElementContentAsFloat();
			}

			return new SizeF(width, height);
		}

		/// <summary>
		/// Unlike the other writers, this always opens an element called name, with no null check.
		/// </summary>
		public static void WriteSizeF(this XmlWriter writer, string name, SizeF size)
		{
			writer.WriteStartElement(name);
			WriteFloat(writer, "width", size.Width);
			WriteFloat(writer, "height", size.Height);
			writer.WriteEndElement();
		}

		public static PointF ReadPointF(this XmlReader reader) 
		{
			float x = 0.0f;
			float y = 0.0f;
			
			while(reader.Read()) {
				if (reader.Name == "x") x = NumericConverter.ConvertTo<float>(reader.ReadElementContentAsString());
				if (reader.Name == "y") y = NumericConverter.ConvertTo<float>(reader.ReadElementContentAsString());
			}
			
			return new PointF(x, y);
		}
		
		/// <summary>
		/// With a null name, x and y are written directly into the current element.
		/// </summary>
		public static void WritePointF(this XmlWriter writer, string name, PointF value) 
		{
			if (name != null) writer.WriteStartElement(name);
			WriteFloat(writer, "x", value.X);
			WriteFloat(writer, "y", value.Y);
			if (name != null) writer.WriteEndElement();
		}
		
		/// <summary>
		/// Expects key and value elements in document order, as WriteNSDictionary emits them inside
		/// each dictionaryItem. key is cleared once used, so a value with no key before it is
		/// logged and skipped. A duplicate key keeps the first value and logs the new one, and it
		/// sets keyatelement so the next value that arrives without a key is passed over without a
		/// log entry.
		/// </summary>
		public static void FillDictionaryFromNSDictionaryNode(IDictionary<string, string> target, XmlReader reader)
		{
			bool keyatelement=false;
			string key = null;
			while(reader.Read())
			{
				if (reader.Name == "key")
				{
					key = reader.ReadElementContentAsString();
				}

				if (reader.Name == "value")
				{
					if (key == null)
					{
						if (!keyatelement)
						{
							Logger.Shared.Log(LogSeverity.debug, "unexpected data when parsing NSDictionary", 
							                  string.Format("no key was found before reading value: {0}", reader.ReadElementContentAsString()), "value was ignored");
						}
						else
						{
							keyatelement = false;
						}
					}
					else if (target.ContainsKey(key))
					{
						Logger.Shared.Log(LogSeverity.debug, "unexpected data when parsing NSDictionary", 
						                  string.Format("the key '{0}' was already in dictionary - existing value '{1}' - new value '{2}'", key, target[key], reader.ReadElementContentAsString()), "new value was ignored");
						key = null;
						keyatelement = true;
					}
					else
					{
						// ReadElementContentAsString moves past </value>, so the next loop turn
						// starts after this entry.
						target[key] = reader.ReadElementContentAsString();
						key = null;
					}
				}
			}
		}
		
		public static void FillDictionaryFromNSDictionaryNode(IDictionary<string, object> target, XmlReader reader)
		{
			bool keyatelement=false;
			string key = null;
			while(reader.Read())
			{
				if (reader.Name == "key")
				{
					key = reader.ReadElementContentAsString();
				}

				// The element-type check keeps the closing </value> tag from being handled as a
				// second value.
				if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "value"))
				{
					if (key == null)
					{
						if (!keyatelement)
						{
							Logger.Shared.Log(LogSeverity.debug, "unexpected data when parsing NSDictionary", 
							                  "no key was found before reading value", "value was ignored");
						}
						else
						{
							keyatelement = false;
						}
					}
					else if (target.ContainsKey(key))
					{
						Logger.Shared.Log(LogSeverity.debug, "unexpected data when parsing NSDictionary", 
						                  string.Format("the key '{0}' was already in dictionary ", key, target[key]), "new value was ignored");
						key = null;
						keyatelement = true;
					}
					else
					{
						try
						{
							// Without a schema, plain text content comes back as a string. When
							// this throws XmlException, as it does for a value holding child
							// elements, the value is rebuilt from a subtree reader by
							// GetGenericFromNSXml.
							target[key] = reader.ReadElementContentAsObject();
						}
						catch (XmlException)
						{
							var obj = GetGenericFromNSXml(reader.ReadSubtree());
							if (obj != null)
							{
								target[key] = obj;
								// Moves the outer reader on once more after the nested value has
								// been read through the subtree reader.
								reader.Read();
							}
							else
							{
								Logger.Shared.Log(LogSeverity.debug, "could not get value fron item", reader.Name);
							}
						}
						key = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Uses do-while so the node the reader is already on is checked before advancing. Each
		/// non-empty arrayItem adds either its text as a string or a nested object, which can be
		/// null. Empty arrayItem elements add nothing.
		/// </summary>
		private static object[] ReadNSArray(XmlReader reader)
		{
			var list = new List<object>();
			
			do
			{
				if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement) && (reader.Name == "arrayItem"))
				{
					try
					{
						list.Add(reader.ReadElementContentAsObject());
					}
					catch (XmlException)
					{
						list.Add(GetGenericFromNSXml(reader.ReadSubtree()));
					}
				}	
			} while (reader.Read());
			
			return list.ToArray();
		}
		
		/// <summary>
		/// Decodes the last non-empty NSData element the reader reaches. If there is none, an empty
		/// array is returned rather than null.
		/// </summary>
		private static byte[] ReadNSData(XmlReader reader)
		{
			var data = new byte[]{};
			
			do
			{
				if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement) && (reader.Name == "NSData"))
				{
					var b64 = reader.ReadElementContentAsString();
					data = Convert.FromBase64String(b64);
				}	
			} while (reader.Read());
			
			return data;
		}
		
		/// <summary>
		/// Returns on the first element whose name it recognises, or null if the reader ends first.
		/// NSNumber values always come back as float. Unrecognised elements are skipped, and the
		/// search continues into their children.
		/// </summary>
		private static object GetGenericFromNSXml(XmlReader reader)
		{
			do
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "NSDictionary")
					{
						var dict = new Dictionary<string, object>();
						FillDictionaryFromNSDictionaryNode(dict, reader);
						return dict;
					}
					
					if (reader.Name == "NSArray")
					{
						return ReadNSArray(reader);
					}
					
					if (reader.Name == "NSNumber")
					{
						return NumericConverter.ConvertTo<float>(reader.ReadElementContentAsString());
					}

					if (reader.Name == "NSColor")
					{
						return ReadColorElement(reader);
					}
					
					if (reader.Name == "NSFont")
					{
						return ReadNSFontData(reader);
					}

					if (reader.Name == "NMWinFont")
					{
						return ReadNMWinFont(reader);
					}
					
					if (reader.Name == "NSData")
					{
						return ReadNSData(reader);
					}
				}
			} while (reader.Read());

			return null;
		}
		
		public static void WriteNSDictionary(XmlWriter writer, IDictionary<string, string> dictionary)
		{
			WriteNSDictionary(writer, null, dictionary);
		}
		
		/// <summary>
		/// A null or empty dictionary writes nothing, not even the wrapper, so a later read leaves
		/// the target dictionary untouched.
		/// </summary>
		public static void WriteNSDictionary(XmlWriter writer, string name, IDictionary<string, string> dictionary)
		{
			if ((dictionary != null) && (dictionary.Count>0))
			{
				if (name != null) writer.WriteStartElement(name);

				writer.WriteStartElement("NSDictionary");
				foreach (var k in dictionary)
				{
					writer.WriteStartElement("dictionaryItem");
					writer.WriteElementString("key", k.Key);
					writer.WriteElementString("value", k.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				if (name != null) writer.WriteEndElement();
			}
		}
		
		/// <summary>
		/// Always writes a bounds element containing x, y, width and height.
		/// </summary>
		public static void WriteBounds(XmlWriter writer, RectangleF value)
		{
			writer.WriteStartElement("bounds");
			WriteFloat(writer, "x", value.X);
			WriteFloat(writer, "y", value.Y);
			WriteFloat(writer, "width", value.Width);
			WriteFloat(writer, "height", value.Height);
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Values go through GetFloatFromString, so an element with no text reads as 1 while an
		/// element that never appears leaves 0.
		/// </summary>
		public static RectangleF ReadBounds(XmlReader reader)
		{
			var result = new RectangleF();
			while (reader.Read())
			{
				if (reader.Name == "x")
					result.X = GetFloatFromString(reader.ReadElementContentAsString()); 
				if (reader.Name == "y") result.Y = GetFloatFromString(reader.ReadElementContentAsString());
				if (reader.Name == "width") result.Width = GetFloatFromString(reader.ReadElementContentAsString());
				if (reader.Name == "height") result.Height = GetFloatFromString(reader.ReadElementContentAsString());
			}

			return result;
		}

		#region Inherited Object handling

		public static void InitDefaultInheritedInt(System.Xml.XPath.XPathNavigator node, InheritedObject<int> obj)
		{
			InitDefaultInheritedInt(node, b => obj.Inherits = b, i => obj.Value = i);
		}

		/// <summary>
		/// -1 is the inherit sentinel that WriteDefaultInheritedInt writes. On -1 neither setter is
		/// called, so the target keeps whatever state it had.
		/// </summary>
		public static void InitDefaultInheritedInt(System.Xml.XPath.XPathNavigator node, Action<bool> setinherits, Action<int> setvalue)
		{
			if (node == null)
				return;
			
			int nvalue = node.ValueAsInt;

			if (nvalue != -1)
			{
				setvalue(nvalue);
			}
		}
		
		public static void InitDefaultInheritedFloat(System.Xml.XPath.XPathNavigator node, InheritedObject<float> obj)
		{
			InitDefaultInheritedFloat(node, b => obj.Inherits = b, f => obj.Value = f);
		}
		
		/// <summary>
		/// The comparison is an exact float match against -1, the value written when inherits is
		/// true.
		/// </summary>
		public static void InitDefaultInheritedFloat(System.Xml.XPath.XPathNavigator node , Action<bool> setinherits, Action<float> setvalue)
		{
			if (node == null)
				return;
			
			float fvalue = (float)node.ValueAsDouble;
			
			if (fvalue != -1) setvalue(fvalue);
		}
		
		public static void WriteDefaultInheritedFloat(XmlWriter writer, string name, InheritedObject<float> obj)
		{
			WriteDefaultInheritedFloat(writer, name, obj.Inherits,obj.Value);
		}
		
		public static void WriteDefaultInheritedFloat(XmlWriter writer, string name, bool inherits, float fvalue)
		{
			// Inheriting values are stored as -1 in place of the real number.
			float toWrite = inherits ? -1 : fvalue;
			NMXmlHelper.WriteFloat(writer, name, toWrite);
		}
		
		/// <summary>
		/// Writes obj.InternalValue, not obj.Value.
		/// </summary>
		public static void WriteDefaultInheritedInt(XmlWriter writer, string name, InheritedObject<int> obj)
		{
			WriteDefaultInheritedInt(writer, name, obj.Inherits,obj.InternalValue);	
		}

		public static void WriteDefaultInheritedInt(XmlWriter writer, string name, bool inherits, int intValue)
		{
			string toWriteInt = inherits ? "-1" : intValue.ToString();
			NMXmlHelper.WriteString(writer, name, toWriteInt);
		}

		public static void InitDefaultInheritedBool(System.Xml.XPath.XPathNavigator node, InheritedObject<bool> obj)
		{
			InitDefaultInheritedBool(node, b => obj.Inherits = b, b => obj.Value = b);
		}
		
		/// <summary>
		/// Accepts YES/NO in any case, or 1/0, and sets only the value. "2" sets only the inherit
		/// flag. Any other text is logged and changes nothing.
		/// </summary>
		public static void InitDefaultInheritedBool(System.Xml.XPath.XPathNavigator node, Action<bool> setinherit, Action<bool> setvalue)
		{

			if (node == null)
				return;
			var defaultAlign = node.Value;
			switch (defaultAlign.ToUpper())
			{
				case "YES":
				case "NO":
					setvalue((defaultAlign.ToUpper() == "YES") ? true : false);
					break;
				case "1":
				case "0":
					setvalue((defaultAlign == "1") ? true : false);
					break;
				case "2":
					setinherit(true);
					break;
				default:
					Logger.Shared.Log(LogSeverity.error,
					                  string.Format("unexpected value for inherited bool object: {0}", defaultAlign));
					break;
			}			
		}
		
		public static void WriteDefaultInheritedBool(XmlWriter writer, string name, InheritedObject<bool> obj)
		{
			WriteDefaultInheritedBool(writer, name, obj.Inherits, obj.InternalValue);
		}
		
		public static void WriteDefaultInheritedBool(XmlWriter writer, string name, bool inherits, bool value)
		{
			// Encodes inherits as "2", otherwise "1" or "0", matching the cases
			// InitDefaultInheritedBool accepts.
			string toWriteBool = inherits ? "2" : (value ? "1" : "0");
			NMXmlHelper.WriteString(writer, name, toWriteBool);
		}

		/// <summary>
		/// Strings carry no inherit marker. Any node present sets Value, even with empty text.
		/// </summary>
		public static void InitDefaultInheritedString(System.Xml.XPath.XPathNavigator node, InheritedObject<string> obj)
		{
			if (node != null)
			{
				obj.Value = node.Value;
			}
		}
				
		/// <summary>
		/// An inheriting string writes no element, so on the next read the node is absent and obj
		/// is left unchanged.
		/// </summary>
		public static void WriteDefaultInheritedString(XmlWriter writer, string name, InheritedObject<string> obj)
		{
			if (obj.Inherits)
				return;
			
			WriteString(writer, name, obj.Value);
		}
		
		public static void InitDefaultInheritedColor(System.Xml.XPath.XPathNavigator node, InheritedObject<Color> obj)
		{
			InitDefaultInheritedColor(node, b => obj.Inherits = b, c => obj.Value = c);
		}
		
		/// <summary>
		/// Reads the node's children as NSColor components; setinherits is never called.
		/// </summary>
		public static void InitDefaultInheritedColor(System.Xml.XPath.XPathNavigator node, Action<bool> setinherits, Action<Color> setvalue)
		{
			if (node == null)
				return;
			
			setvalue(ReadColorElement(node.ReadSubtree()));	
		}

		public static void WriteDefaultInheritedColor(XmlWriter writer, string name, InheritedObject<Color> obj)
		{
			WriteDefaultInheritedColor(writer, name, obj.Inherits, obj.Value);
		}

		public static void WriteDefaultInheritedColor(XmlWriter writer, string name, bool inherits, Color value)
		{
			// colors don't have inherited values
			if (!inherits)
				WriteNSColor(writer, name, value);
		}
		
		#endregion
		#endregion


		/// <summary>
		/// Converts a raw value to T's underlying type and accepts it only if Enum.IsDefined finds
		/// a declared member. Undefined values, such as an OR of flags not declared on its own, are
		/// logged and replaced by default(T), as is null. A number outside the underlying type's
		/// range makes Convert.ChangeType throw OverflowException.
		/// </summary>
		public static class EnumReader<T>
		{
			public static T Read(object value)
			{
				if (!typeof(T).IsEnum)
						throw new ArgumentException(string.Format("T ({0}) is not an Enum", typeof(T).ToString()));

				if (value != null)
				{
					value = Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)));

					if (Enum.IsDefined(typeof(T), value)) 
					{
						return (T)(object)value;
					}

					Logger.Shared.Log(LogSeverity.debug, string.Format("value '{0}' is not defined in enum of type '{1}'", value, typeof(T).ToString()), 
					                                                    string.Format("value was ignored (default value '{0}' was used instead)", (default(T)).ToString()));
				}
				return default(T);
			}
		}

		public class InheritedEnumHelper<T>
		{
			public static void InitFromNode(System.Xml.XPath.XPathNavigator node, InheritedObject<T> obj)
			{
				InitFromNode(node, b => obj.Inherits = b, t => obj.Value = t);
			}
			
			/// <summary>
			/// -1 sets only the inherit flag. Any other integer becomes the value after going
			/// through EnumReader, so an undefined number still calls setvalue, with default(T).
			/// </summary>
			public static void InitFromNode(System.Xml.XPath.XPathNavigator node, Action<bool> setinherit , Action<T> setvalue)
			{
				if (node == null)
					return;
				
				int ovalue = node.ValueAsInt;
				if (ovalue == -1)
				{
					setinherit(true);
				}
				else
				{
					// default value not set because value is provided
					setvalue(EnumReader<T>.Read(ovalue));
				}
			}

			public static void Write(XmlWriter writer, string name, InheritedObject<T> obj)
			{
				Write(writer, name, obj.Inherits, obj.Value);
			}

			/// <summary>
			/// Writes "-1" both when inheriting and when t is not a declared member, so an
			/// undefined value reads back as inherited. Otherwise the member's integer value is
			/// written.
			/// </summary>
			public static void Write(XmlWriter writer, string name, bool inherits, T t)
			{
				string toWriteValue = "-1";

				// if inherits is set the default (-1) will ensue
				if (!inherits)
				{
					Type genType = typeof(T);
					
					// if the enum value is defined put that value here
					if (Enum.IsDefined(genType, t))
					{
						toWriteValue = Convert.ToInt32(t).ToString();
					}
				}
				NMXmlHelper.WriteString(writer, name, toWriteValue);
			}
		}
	}
}
