namespace NScribe
{
	/// <summary>
	/// A native script properties record: two 32-bit words of flags (see ScriptProperties).
	/// </summary>
	public struct SCRIPT_PROPERTIES
	{
		private uint bits1;
		private uint bits2;
	}

	/// <summary>
	/// The native GDI text metrics record (60 bytes).
	/// </summary>
	public struct tagTEXTMETRICW
	{
		public int tmHeight, tmAscent, tmDescent, tmInternalLeading, tmExternalLeading;
		public int tmAveCharWidth, tmMaxCharWidth, tmWeight, tmOverhang;
		public int tmDigitizedAspectX, tmDigitizedAspectY;
		public char tmFirstChar, tmLastChar, tmDefaultChar, tmBreakChar;
		public byte tmItalic, tmUnderlined, tmStruckOut, tmPitchAndFamily, tmCharSet;
	}
}
