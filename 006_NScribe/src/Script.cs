/*
 * Static helpers that adapt convenient arguments, such as a string, a whole char array or a
 * culture, to fuller overloads of the same names. Some of them also set the Length of SizedArray
 * outputs before those overloads fill them from index 0. Digit substitution is recorded for a
 * culture into a ScriptDigitSubstitute and then applied to a ScriptControl and ScriptState passed
 * by reference.
 */
using System;
using System.Security;
using Microsoft.Win32;
using System.Globalization;

namespace NScribe
{
	public partial class Script
	{
		public static ScriptDigitSubstitute RecordDigitSubstitution(CultureInfo culture)
		{
			return new ScriptDigitSubstitute(culture);
		}
		public static ScriptDigitSubstitute RecordDigitSubstitution()
		{
			return Script.RecordDigitSubstitution(null);
		}

		public static bool IsComplex(char[] text, SicFlag flags)
		{
			if(text==null)
				throw new ArgumentNullException();
			return Script.IsComplex(text, 0, text.Length, flags);
		}

		public static bool IsComplex(string str, SicFlag flags)
		{
			if(str==null)
				throw new ArgumentNullException();
			// The string is copied to a char array and passed with offset 0 and its full length.
			char[] text = str.ToCharArray();
			return Script.IsComplex(text, 0, text.Length, flags);
		}

		public static void ApplyDigitSubstitution(CultureInfo culture,
			ref ScriptControl sc, ref ScriptState ss)
		{
			Script.ApplyDigitSubstitution(
				Script.RecordDigitSubstitution(culture), ref sc, ref ss);
		}

		public static void ApplyDigitSubstitution(ref ScriptControl sc, ref ScriptState ss)
		{
			Script.ApplyDigitSubstitution(
				Script.RecordDigitSubstitution(null), ref sc, ref ss);
		}

		public static void Break(char[] text, int pos, int len,
			ScriptAnalysis sa, SizedArray<ScriptLogAttr> psla)
		{
			// Length is set to len before Values is handed over, so the output is filled from
			// index 0 with len entries in view.
			psla.Length = len;
			Script.Break(text, pos, len, sa, psla.Values, 0);
		}

		public static ScriptFontProperties GetFontProperties(GdiGraphics g, ScriptCache cache)
		{
			return new ScriptFontProperties(g, cache);
		}

		public static void GetLogicalWidths(ScriptAnalysis sa,
			SizedArray<ushort> logClust, SizedArray<float> piAdvance,
			SizedArray<ScriptVisattr> psva, SizedArray<float> piDX)
		{
			// piDX takes the same Length as logClust before its Values are filled from index 0.
			piDX.Length = logClust.Length;
			Script.GetLogicalWidths(sa, logClust, piAdvance, psva, piDX.Values, 0);
		}

		public static void ApplyLogicalWidth(SizedArray<float> piDx,
			SizedArray<ushort> pwLogClust, SizedArray<ScriptVisattr> psva,
			SizedArray<float> piAdvance, ref ScriptAnalysis psa,
			SizedArray<float> piJustify)
		{
			piDx.Length = pwLogClust.Length;
			Script.ApplyLogicalWidth(piDx.Values,
				0, pwLogClust, psva, piAdvance, ref psa, piJustify);
		}

		/// <summary>
		/// Returns the exception rather than throwing it; the int code becomes an ErrorCode and
		/// ErrorString supplies its message.
		/// </summary>
		internal static UniscribeException ErrorResult(int err)
		{
			return new UniscribeException((ErrorCode)err, ErrorString(err));
		}

	}
}
