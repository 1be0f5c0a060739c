namespace NScribe
{
	/// <summary>
	/// The native SCRIPT_STATE word: bits 0-4 the bidi level, bit 8 digit substitution, bit 11
	/// Arabic number context.
	/// </summary>
	public struct ScriptState
	{
		private ushort _value;

		public BidiLevel BidiLevel
		{
			get {return (BidiLevel)(_value & 0x1F);}
			set {_value = (ushort)((_value & ~0x1F) | ((int)value & 0x1F));}
		}
		public bool ArabicNumContext
		{
			get {return (_value & 0x0800)!=0;}
			set {_value = (ushort)(value ? _value | 0x0800 : _value & ~0x0800);}
		}
	}
}
