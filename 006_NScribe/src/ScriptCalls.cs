using System;
using Usp10;

namespace NScribe
{
	/// <summary>
	/// The calls into usp10. Each checks the ranges it is given, pins the arrays, and turns a
	/// failed result into a UniscribeException. The SizedArrays that receive results get their
	/// Length set to the count written.
	/// </summary>
	public partial class Script
	{
		private static void Check(int hr)
		{
			if(hr < 0)
				throw ErrorResult(hr);
		}

		private static void CheckRange(int length, int pos, int len)
		{
			if(pos < 0 || len < 0 || pos > length - len)
				throw new ArgumentOutOfRangeException();
		}

		private static void CheckRange(Array array, int pos, int len)
		{
			if(array == null)
				throw new ArgumentNullException();
			CheckRange(array.Length, pos, len);
		}

		/// <summary>
		/// Splits text[pos, pos+len) into items of one direction and script. items.Length is the
		/// item count; items[items.Length] is the closing item, whose CharPos is len.
		/// </summary>
		public static unsafe void Itemize(char[] text, int pos, int len,
			ScriptControl sc, ScriptState ss, SizedArray<ScriptItem> items)
		{
			CheckRange(text, pos, len);
			// Room for one item per character and the closing item.
			items.Length = len + 1;
			int count;
			fixed(char* pText = text)
			fixed(ScriptItem* pItems = items.Values)
				Check(Uniscribe.ScriptItemize(pText + pos, len, items.Values.Length,
					(SCRIPT_CONTROL*)&sc, (SCRIPT_STATE*)&ss, (SCRIPT_ITEM*)pItems, out count));
			items.Length = count;
		}

		public static unsafe void Break(char[] text, int pos, int len,
			ScriptAnalysis sa, ScriptLogAttr[] psla, int index)
		{
			CheckRange(text, pos, len);
			CheckRange(psla, index, len);
			fixed(char* pText = text)
			fixed(ScriptLogAttr* pAttr = psla)
				Check(Uniscribe.ScriptBreak(pText + pos, len, (SCRIPT_ANALYSIS*)&sa, (SCRIPT_LOGATTR*)pAttr + index));
		}

		/// <summary>
		/// Returns false when the font lacks a glyph for some character (glyph 0); the glyphs are
		/// filled all the same.
		/// </summary>
		public static unsafe bool Shape(GdiGraphics g, ScriptCache cache, char[] text, int pos, int len,
			ref ScriptAnalysis psa, SizedArray<ushort> glyphs, SizedArray<ushort> logClust,
			SizedArray<ScriptVisattr> psva)
		{
			CheckRange(text, pos, len);
			// usp10 makes one glyph per character here.
			glyphs.Length = len;
			psva.Length = len;
			logClust.Length = len;
			int count;
			fixed(char* pText = text)
			fixed(ScriptAnalysis* pSa = &psa)
			fixed(ushort* pGlyphs = glyphs.Values, pClust = logClust.Values)
			fixed(ScriptVisattr* pVa = psva.Values)
				Check(Uniscribe.ScriptShape(g.Hdc, ref cache.Handle, pText + pos, len, glyphs.Values.Length,
					(SCRIPT_ANALYSIS*)pSa, pGlyphs, pClust, (SCRIPT_VISATTR*)pVa, out count));
			glyphs.Length = count;
			psva.Length = count;
			for(int i = 0; i < count; i++)
				if(glyphs[i] == 0)
					return false;
			return true;
		}

		public static unsafe void Place(GdiGraphics g, ScriptCache cache, SizedArray<ushort> glyphs,
			SizedArray<ScriptVisattr> psva, ref ScriptAnalysis psa, SizedArray<float> piAdvance,
			SizedArray<GOffset> pGoffset, out ABC pABC)
		{
			int count = glyphs.Length;
			piAdvance.Length = count;
			pGoffset.Length = count;
			pABC = new ABC();
			fixed(ushort* pGlyphs = glyphs.Values)
			fixed(ScriptVisattr* pVa = psva.Values)
			fixed(ScriptAnalysis* pSa = &psa)
			fixed(float* pAdv = piAdvance.Values)
			fixed(GOffset* pOff = pGoffset.Values)
			fixed(ABC* pAbc = &pABC)
				Check(Uniscribe.ScriptPlace(g.Hdc, ref cache.Handle, pGlyphs, count, (SCRIPT_VISATTR*)pVa,
					(SCRIPT_ANALYSIS*)pSa, pAdv, (GOFFSET*)pOff, (Usp10.ABC*)pAbc));
		}

		/// <summary>
		/// Draws glyphs[glyphPos, glyphPos+glyphLen) with the selected font and colour, (x, y) being
		/// the top left of the first. A null piJustify draws at the advances.
		/// </summary>
		public static unsafe void TextOut(GdiGraphics g, ScriptCache cache, float x, float y,
			ScriptAnalysis sa, SizedArray<ushort> glyphs, int glyphPos, int glyphLen,
			SizedArray<float> piAdvance, SizedArray<float> piJustify, SizedArray<GOffset> pGoffset)
		{
			CheckRange(glyphs.Length, glyphPos, glyphLen);
			fixed(ushort* pGlyphs = glyphs.Values)
			fixed(float* pAdv = piAdvance.Values, pJustify = piJustify != null ? piJustify.Values : null)
			fixed(GOffset* pOff = pGoffset.Values)
				Check(Uniscribe.ScriptTextOut(g.Hdc, ref cache.Handle, x, y, (SCRIPT_ANALYSIS*)&sa,
					pGlyphs + glyphPos, glyphLen, pAdv + glyphPos, pJustify == null ? null : pJustify + glyphPos,
					(GOFFSET*)pOff + glyphPos));
		}

		/// <summary>
		/// The character at x from the run's left edge; trailing is 0 on its leading half, else
		/// the number of characters in its cluster.
		/// </summary>
		public static unsafe void XToCP(float x, SizedArray<ushort> logClust,
			SizedArray<ScriptVisattr> psva, SizedArray<float> piAdvance, ScriptAnalysis sa,
			out int cp, out int trailing)
		{
			fixed(ushort* pClust = logClust.Values)
			fixed(ScriptVisattr* pVa = psva.Values)
			fixed(float* pAdv = piAdvance.Values)
				Check(Uniscribe.ScriptXtoCP(x, logClust.Length, piAdvance.Length, pClust, (SCRIPT_VISATTR*)pVa,
					pAdv, (SCRIPT_ANALYSIS*)&sa, out cp, out trailing));
		}

		public static unsafe void CPToX(int cp, bool trailing, SizedArray<ushort> logClust,
			SizedArray<ScriptVisattr> psva, SizedArray<float> piAdvance, ScriptAnalysis sa, out float x)
		{
			fixed(ushort* pClust = logClust.Values)
			fixed(ScriptVisattr* pVa = psva.Values)
			fixed(float* pAdv = piAdvance.Values)
				Check(Uniscribe.ScriptCPtoX(cp, trailing, logClust.Length, piAdvance.Length, pClust,
					(SCRIPT_VISATTR*)pVa, pAdv, (SCRIPT_ANALYSIS*)&sa, out x));
		}

		/// <summary>
		/// Writes one width per character into piDX from index.
		/// </summary>
		public static unsafe void GetLogicalWidths(ScriptAnalysis sa, SizedArray<ushort> logClust,
			SizedArray<float> piAdvance, SizedArray<ScriptVisattr> psva, float[] piDX, int index)
		{
			CheckRange(piDX, index, logClust.Length);
			fixed(ushort* pClust = logClust.Values)
			fixed(ScriptVisattr* pVa = psva.Values)
			fixed(float* pAdv = piAdvance.Values, pDx = piDX)
				Check(Uniscribe.ScriptGetLogicalWidths((SCRIPT_ANALYSIS*)&sa, logClust.Length, piAdvance.Length,
					pAdv, pClust, (SCRIPT_VISATTR*)pVa, pDx + index));
		}

		/// <summary>
		/// Turns the character widths in piDx from index into glyph advances in piJustify.
		/// </summary>
		public static unsafe void ApplyLogicalWidth(float[] piDx, int index, SizedArray<ushort> pwLogClust,
			SizedArray<ScriptVisattr> psva, SizedArray<float> piAdvance, ref ScriptAnalysis psa,
			SizedArray<float> piJustify)
		{
			CheckRange(piDx, index, pwLogClust.Length);
			piJustify.Length = piAdvance.Length;
			fixed(float* pDx = piDx, pAdv = piAdvance.Values, pJustify = piJustify.Values)
			fixed(ushort* pClust = pwLogClust.Values)
			fixed(ScriptVisattr* pVa = psva.Values)
			fixed(ScriptAnalysis* pSa = &psa)
				Check(Uniscribe.ScriptApplyLogicalWidth(pDx + index, pwLogClust.Length, piAdvance.Length, pClust,
					(SCRIPT_VISATTR*)pVa, pAdv, (SCRIPT_ANALYSIS*)pSa, pJustify));
		}

		public static unsafe bool IsComplex(char[] text, int pos, int len, SicFlag flags)
		{
			CheckRange(text, pos, len);
			int hr;
			fixed(char* pText = text)
				hr = Uniscribe.ScriptIsComplex(pText + pos, len, (uint)flags);
			Check(hr);
			return hr == Uniscribe.S_OK;
		}

		public static unsafe void ApplyDigitSubstitution(ScriptDigitSubstitute sds,
			ref ScriptControl sc, ref ScriptState ss)
		{
			fixed(SCRIPT_DIGITSUBSTITUTE* pSds = &sds.Value)
			fixed(ScriptControl* pSc = &sc)
			fixed(ScriptState* pSs = &ss)
				Check(Uniscribe.ScriptApplyDigitSubstitution(pSds, (SCRIPT_CONTROL*)pSc, (SCRIPT_STATE*)pSs));
		}

		/// <summary>
		/// The table of script properties, read once; ScriptAnalysis indexes it by script id.
		/// </summary>
		internal static unsafe ScriptPropertiesArray GetProperties()
		{
			if(ScriptPropertiesArray.allProperties == null)
			{
				ScriptPropertiesArray all = new ScriptPropertiesArray();
				IntPtr table;
				Check(Uniscribe.ScriptGetProperties(out table, out all.maxScript));
				all.g_ppScriptProperties = (SCRIPT_PROPERTIES**)table;
				ScriptPropertiesArray.allProperties = all;
			}
			return ScriptPropertiesArray.allProperties;
		}

		public static string ErrorString(int err)
		{
			switch((ErrorCode)err)
			{
				case ErrorCode.InvalidArgument: return "An argument is invalid.";
				case ErrorCode.OutOfMemory: return "The output buffer is too small.";
				case ErrorCode.Pending: return "The script cache is empty and no device context was given.";
				default: return string.Format("Uniscribe error 0x{0:X8}.", err);
			}
		}
	}
}
