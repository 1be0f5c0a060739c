using System;

namespace NScribe
{
	public struct ScriptAnalysis
	{
		private ushort _value;
		public ScriptState S;

		// _value: bits 0-9 the script id (0 is the undefined script), bit 10 right to left,
		// bit 14 glyphs kept in logical order.
		public bool RTL {get {return (_value & 0x0400)!=0;}}
		public bool LogicalOrder {get {return (_value & 0x4000)!=0;}}
		/// <summary>
		/// Setting it marks the run as undefined script; clearing it changes nothing.
		/// </summary>
		public bool IsUndefinedScript
		{
			get {return (_value & 0x03FF)==0;}
			set {if(value) _value = (ushort)(_value & ~0x03FF);}
		}
		public ScriptProperties ScriptProperties {get {return Script.GetProperties()[_value & 0x03FF];}}

		public override bool Equals(object obj)
		{
			if(obj != null && obj.GetType() == typeof(ScriptAnalysis))
			{
				ScriptAnalysis sa = (ScriptAnalysis)obj;
				// Two analyses are equal only when both the packed bits and the state match; boxed
				// values of other types never match.
				return (this._value==sa._value && this.S.Equals(sa.S));
			}else
				return false;
		}

		public override int GetHashCode()
		{
			// The packed bits are shifted into the upper 16 bits and OR-ed with the state hash.
			return this.S.GetHashCode() | this._value << 16;
		}
	}
}
