using NScribe;

namespace PowerGui.Text
{
	/// <summary>
	/// The itemizing settings a <see cref="DocumentUI"/> lays its text out with.
	/// </summary>
	public class ScriptSettings
	{
		public ScriptControl Control;
		public ScriptState State;
	}
}
