namespace NScribe
{
	/// <summary>
	/// The native SCRIPT_CONTROL word: bits 0-15 the default language, bit 16 context digits.
	/// </summary>
	public struct ScriptControl
	{
		private uint _value;
	}
}
