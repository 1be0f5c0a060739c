/*
 * Holds one RTF token as a settable record with a type, a key string and an integer parameter;
 * HasParameter tells whether the parameter is present. A new token has type None and an empty key.
 */
using System;

namespace PowerGui.Text.RtfRead
{
	/// <summary>
	/// Represents an RTF element.
	/// </summary>
	public class RtfToken
	{
		private RtfTokenType type;
		private string key;
		private bool hasParam;
		private int param;
		public RtfTokenType Type { get { return type; } set { type = value; } }
		public string Key { get { return key; } set { key = value; } }
		public bool HasParameter { get { return hasParam; } set { hasParam = value; } }
		public int Parameter { get { return param; } set { param = value; } }
		public RtfToken()
		{
			type = RtfTokenType.None;
			key = "";
		}
	}
}
