using System;

namespace NScribe
{
	public struct ScriptAnalysis
	{
		private ushort _value;
		public ScriptState S;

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
