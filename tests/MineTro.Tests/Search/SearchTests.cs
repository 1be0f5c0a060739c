/*
 * Tests searching and replacing in a mind-map document. Find builds a Searcher over a document, a
 * map, a branch or a CombinedFilter and lists its results in order. Each result names its source
 * object, its chunk (0 for a branch's text, 1 for the note used here), its offset and its length.
 * Replacer.Replace edits one result and is given the whole list so that later offsets in the same
 * text shift with it. Each replacement is one undo step.
 */
using System.Collections.Generic;
using System.Linq;
using MineTro.Data;
using MineTro.Search;
using MineTro.Tests.Data;
using Xunit;

namespace MineTro.Tests.Search
{
    [Collection("MineTro.Data")]
    public class SearchTests
    {
        private static List<SearchResultDescriptor> Find(string query, MineTro.Search.IFilter target, SearchOptions options = SearchOptions.None)
        {
            return new Searcher(query, target, options).Results.ToList();
        }

        private static string TextOf(NMMapBranch branch)
        {
            return branch.EnclosedTextArea.Text.String;
        }

        [Fact]
        public void FindsInTextAndNotesOverEachScope()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            // A second map, so the document-wide search covers two maps.
            doc.AddDefaultMap();
            NMMapBranch pie = MapTests.Child(doc.Maps[0].Root, "Apple pie");
            NMMapBranch green = MapTests.Child(pie, "green apple");
            NMMapBranch banana = MapTests.Child(doc.Maps[1].Root, "Banana");
            NMAttachedText note = new NMAttachedText();
            note.Text.String = "Shopping\nan APPLE a day";
            banana.BranchNotes.Add(note);

            // The offsets are 0 in "Apple pie", 6 in "green apple", and 12 in the note, after
            // "Shopping\n" (9) and "an " (3). Matching ignores case.
            List<SearchResultDescriptor> all = Find("apple", doc);
            Assert.Equal(new object[] { pie, green, banana }, all.Select(r => r.SourceObject).ToArray());
            Assert.Equal(new[] { 0, 0, 1 }, all.Select(r => r.ChunkIndex).ToArray());
            Assert.Equal(new[] { 0, 6, 12 }, all.Select(r => r.Offset).ToArray());
            // A note result prints as the line it was found in.
            Assert.Equal("an APPLE a day", all[2].ToString());

            // Only the first map is searched, so only pie and green match.
            Assert.Equal(2, Find("apple", doc.Maps[0]).Count);

            // a branch chosen with its parent is searched once
            CombinedFilter selected = new CombinedFilter();
            // green is registered under its registered parent pie, yet it is searched only once.
            // banana, once unregistered, drops out.
            selected.Register(pie);
            selected.Register(green);
            selected.Register(banana);
            selected.Unregister(banana);
            Assert.Equal(new object[] { pie, green }, Find("apple", selected).Select(r => r.SourceObject).ToArray());

            // A case-sensitive "apple" matches only "green apple".
            Assert.Same(green, Assert.Single(Find("apple", doc, SearchOptions.CaseSenitive)).SourceObject);
        }

        [Fact]
        public void ReplaceMovesRelatedResultsAndUndoes()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch branch = MapTests.Child(doc.Maps[0].Root, "cat and cat");
            NMAttachedText note = new NMAttachedText();
            note.Text.String = "a cat";
            branch.BranchNotes.Add(note);

            // Three results: offsets 0 and 8 in the branch text, and 2 in the note.
            List<SearchResultDescriptor> results = Find("cat", branch);
            // "tiger" is two characters longer than "cat", so the second result moves from offset
            // 8 to 10.
            Replacer.Replace(branch, results[0], "tiger", results);
            Assert.Equal("tiger and cat", TextOf(branch));
            Assert.Equal("cat", TextOf(branch).Substring(results[1].Offset, results[1].Length));
            Assert.Equal(2, results[2].Offset); // the note's match stays
            doc.UndoManager.Undo();
            Assert.Equal("cat and cat", TextOf(branch));

            // Replace All, as the find window does it
            results = Find("cat", branch);
            // Each pass replaces one result and shifts the results after it, so the loop works
            // front to back on the live list.
            foreach (SearchResultDescriptor result in results)
                Replacer.Replace(branch, result, "tiger", results);
            Assert.Equal("tiger and tiger", TextOf(branch));
            Assert.Equal("a tiger", note.Text.String);
            // One Undo per replacement restores both texts.
            foreach (SearchResultDescriptor result in results)
                doc.UndoManager.Undo();
            Assert.Equal("cat and cat", TextOf(branch));
            Assert.Equal("a cat", note.Text.String);
        }

        [Fact]
        public void AbsentWordOrEmptyQueryFindsNothing()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            MapTests.Child(doc.Maps[0].Root, "Apple");
            Assert.Empty(Find("zebra", doc));
            // An empty query gives no results rather than matching everywhere.
            Assert.Empty(Find("", doc));
        }

        [Fact]
        public void EditingTextOrNoteRaisesFilterTextChanged()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch branch = MapTests.Child(doc.Maps[0].Root, "Apple");
            NMAttachedText note = new NMAttachedText();
            branch.BranchNotes.Add(note);
            List<object> senders = new List<object>();
            // The branch's handler sees one event for its own text and another for its note's
            // text.
            branch.FilterTextChanged += (sender, e) => senders.Add(sender);

            branch.EnclosedTextArea.Text.String = "Pear";
            Assert.Equal(new object[] { branch }, senders);
            note.Text.String = "ripe";
            Assert.Equal(2, senders.Count);
        }
    }
}
