using System;

namespace PowerGui.Utils
{
	/// <summary>
	/// Loose string matching.
	/// </summary>
	public static class StringSearch
	{
		/// <summary>
		/// Scores how much of pattern text holds: the number of pieces of pieceLength characters
		/// of pattern, taken at every position, found in text, ignoring case. A pattern shorter
		/// than a piece scores 1 when text holds it whole.
		/// </summary>
		public static int ListMatch(string pattern, string text, int pieceLength)
		{
			string p = pattern.ToLowerInvariant();
			string t = text.ToLowerInvariant();
			if (p.Length <= pieceLength)
				return t.Contains(p) ? 1 : 0;
			int score = 0;
			for (int i = 0; i + pieceLength <= p.Length; i++)
			{
				if (t.IndexOf(p.Substring(i, pieceLength), StringComparison.Ordinal) >= 0)
					score++;
			}
			return score;
		}
	}
}
