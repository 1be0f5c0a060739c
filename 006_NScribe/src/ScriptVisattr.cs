namespace NScribe
{
	/// <summary>
	/// Visual attributes of one glyph (native SCRIPT_VISATTR word).
	/// </summary>
	public struct ScriptVisattr
	{
		private ushort _value;

		/// <summary>The glyph is the first of its cluster.</summary>
		public bool ClusterStart {get {return (_value & 0x0010)!=0;}}
	}
}
