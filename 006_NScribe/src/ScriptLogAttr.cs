namespace NScribe
{
	/// <summary>
	/// Break attributes of one character (native SCRIPT_LOGATTR byte).
	/// </summary>
	public struct ScriptLogAttr
	{
		private byte _value;

		/// <summary>A line may break before this character.</summary>
		public bool SoftBreak {get {return (_value & 0x01)!=0;}}
		public bool WhiteSpace {get {return (_value & 0x02)!=0;}}
		/// <summary>The caret may stand before this character.</summary>
		public bool CharStop {get {return (_value & 0x04)!=0;}}
		public bool Invalid {get {return (_value & 0x10)!=0;}}
	}
}
