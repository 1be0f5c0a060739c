/*
 * Checks that itemizing a string containing a tab marks the tab's item as a control script whose
 * Langid is the invariant culture.
 */
using System;
using System.Globalization;
using NScribe;
using Xunit;

namespace MineTro.Tests.NScribe
{
	public class ScriptTests
	{
		static SizedArray<ScriptItem> Itemize(string text, BidiLevel level)
		{
			var state = new ScriptState();
			state.BidiLevel = level;
			var items = new SizedArray<ScriptItem>();
			Script.Itemize(text.ToCharArray(), 0, text.Length, new ScriptControl(), state, items);
			return items;
		}

		[Fact]
		public void Langid_OfTheControlScript_IsTheInvariantCulture()
		{
			// "a\tb" itemizes into separate items, and index 1 is the tab's item.
			ScriptProperties tab = Itemize("a\tb", BidiLevel.Ltr)[1].A.ScriptProperties;
			Assert.True(tab.Control);
			Assert.Equal(CultureInfo.InvariantCulture, tab.Langid);
		}
	}
}
