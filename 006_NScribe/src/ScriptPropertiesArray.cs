/*
 * Indexes a native table of SCRIPT_PROPERTIES pointers, maxScript entries long, and builds a new
 * ScriptProperties wrapper on each lookup.
 */
using System;

namespace NScribe
{
	public class ScriptPropertiesArray
	{
		unsafe internal SCRIPT_PROPERTIES **g_ppScriptProperties;
		internal int maxScript;
		internal static ScriptPropertiesArray allProperties;

		unsafe public ScriptProperties this[int index]
		{
			get 
			{
				// Indexes outside 0 to maxScript - 1 throw.
				if(index >= 0 && index < this.maxScript)
				{
					return new ScriptProperties(this,
						g_ppScriptProperties[index]);
				}
				
				throw new ArgumentOutOfRangeException();
			}
		}

		public int Count
		{
			get { return this.maxScript; }
		}

		internal ScriptPropertiesArray(){}
	}
}
