/*
 * Tests the text Document on its own: edits, text and line styles, undo and redo, position
 * tracking and the change event. The DocumentChanged count shows which calls count as changes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.PowerGui
{
	public class DocumentTests
	{
		static bool BoldAt(Document doc, int offset)
		{
			return new TextStyle(doc.TextStyle.GetAttributes(offset).Attributes).Bold;
		}

		[Fact]
		public void EditsStylesUndoAndRedo()
		{
			Document doc = new Document("hello\nworld");
			int changes = 0;
			doc.DocumentChanged += delegate { changes++; };

			// "hello\nworld" becomes "hello there\nworld", then "there\nworld", then "big\nworld".
			doc.Insert(5, " there");
			doc.Remove(0, 6);
			doc.Replace(0, 5, "big");
			Assert.Equal("big\nworld", doc.ToString());
			Assert.Equal(2, doc.LineCount);

			doc.SetTextStyle(0, 3, StyleFlag.Bold, true);
			Hashtable centered = new Hashtable();
			centered[LineStyleFlag.ParagraphStyle] = TextAlignment.Center;
			doc.ApplyLineStyles(5, 1, centered);
			Assert.True(BoldAt(doc, 2));
			Assert.False(BoldAt(doc, 3));
			Assert.Equal(TextAlignment.Natural, new LineStyle(doc.LineStyle.GetAttributes(0).Attributes).ParagraphStyle);
			Assert.Equal(TextAlignment.Center, new LineStyle(doc.LineStyle.GetAttributes(1).Attributes).ParagraphStyle);
			// Five changes: three text edits, the bold run and the line style.
			Assert.Equal(5, changes);

			// Undo runs newest first: the line style, then the bold run, then the three text
			// edits.
			doc.Undo();
			doc.Undo();
			Assert.False(BoldAt(doc, 0));
			Assert.Equal(TextAlignment.Natural, new LineStyle(doc.LineStyle.GetAttributes(1).Attributes).ParagraphStyle);
			doc.Undo();
			doc.Undo();
			doc.Undo();
			Assert.Equal("hello\nworld", doc.ToString());
			Assert.False(doc.CanUndo);
			// Redo replays the first edit, the insert of " there".
			doc.Redo();
			Assert.Equal("hello there\nworld", doc.ToString());
		}

		[Fact]
		public void InsertedTextTakesTheStyleAtItsPlaceAndPositionsMove()
		{
			Document doc = new Document("ab");
			doc.SetTextStyle(0, 2, StyleFlag.Italic, true);
			Position end = doc.CreatePosition(2);
			// "ab" becomes "axyzb". The position at 2 sits after the insert point and moves to 5,
			// and offset 2 ("y") takes the italic of its neighbours.
			doc.Insert(1, "xyz");
			Assert.Equal(5, end.Offset);
			Assert.True(new TextStyle(doc.TextStyle.GetAttributes(2).Attributes).Italic);
			// One run, since equal neighbours merge.
			Assert.Equal(1, doc.TextStyle.Count);
			// Removing offsets 0 to 3 leaves "b", and the position moves back by 4 to offset 1.
			doc.Remove(0, 4);
			Assert.Equal(1, end.Offset);
		}

		[Fact]
		public void SetTextStylesWithNoStylesChangesNothing()
		{
			Document doc = new Document("text");
			int changes = 0;
			doc.DocumentChanged += delegate { changes++; };
			// The non-public overload is reached by reflection. Both an empty range and null must
			// leave no change event and no undo step.
			MethodInfo setTextStyles = typeof(Document).GetMethod("SetTextStyles",
				BindingFlags.Instance | BindingFlags.NonPublic, null,
				new Type[] { typeof(int), typeof(ReadOnlyAttributedRange) }, null);

			setTextStyles.Invoke(doc, new object[] { 0, (ReadOnlyAttributedRange)new AttributedRange(0, null) });
			setTextStyles.Invoke(doc, new object[] { 0, null });
			Assert.Equal(0, changes);
			Assert.False(doc.CanUndo);
		}
	}
}
