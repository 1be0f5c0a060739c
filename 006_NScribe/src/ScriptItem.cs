namespace NScribe
{
	/// <summary>
	/// One item of Itemize: the run of text from CharPos up to the next item's CharPos.
	/// </summary>
	public struct ScriptItem
	{
		public int CharPos;
		public ScriptAnalysis A;
	}
}
