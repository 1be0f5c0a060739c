using System.Globalization;
using Usp10;

namespace NScribe
{
	/// <summary>
	/// A culture's digit substitution, as Script.ApplyDigitSubstitution applies it.
	/// </summary>
	public class ScriptDigitSubstitute
	{
		internal SCRIPT_DIGITSUBSTITUTE Value;

		/// <summary>A null culture stands for the current culture.</summary>
		public ScriptDigitSubstitute(CultureInfo culture)
		{
			int hr = Uniscribe.ScriptRecordDigitSubstitution((culture ?? CultureInfo.CurrentCulture).LCID, out Value);
			if(hr < 0)
				throw Script.ErrorResult(hr);
		}
	}
}
