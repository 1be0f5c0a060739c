/*
 * Tests the collection utilities. UndoAbleList undo grouping and redo history are recorded by
 * UndoManager. NMList raises its own item events and CollectionChanged, and can reject duplicates.
 * OrderedSet and CacheSet are checked for sorted, reversed and ranged enumeration and for a capped
 * size. Both set types are also checked for removal when the comparer calls distinct items equal.
 * Each test builds its own objects, so no state is shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using Xunit;

namespace MineTro.Tests.Utils
{
    public class CollectionTests
    {
        [Fact]
        public void UndoRedoWithGroups()
        {
            var um = new UndoManager();
            var list = new UndoAbleList<string>(um);
            using (um.BeginGroup("two")) { list.Add("a"); list.Add("b"); }
            list.Add("c");
            list.MoveElement(2, 0);
            // The grouped adds count as one undo step, so the "two" group, the add of "c" and the
            // move make three.
            Assert.Equal(3, um.Undos.Count);
            // Undoing the move puts "c" back at the end.
            um.Undo();
            Assert.Equal(new[] { "a", "b", "c" }, list);
            // The second undo removes "c" and the third removes "a" and "b" together as one group.
            um.Undo(); um.Undo();
            Assert.Empty(list);
            um.Redo();
            Assert.Equal(new[] { "a", "b" }, list);
            um.Redo();
            // After two redos the list is a, b, c; Clear is a new action, so it discards the
            // remaining redo of the move.
            list.Clear();
            Assert.False(um.CanRedo);
            um.Undo();
            Assert.Equal(new[] { "a", "b", "c" }, list);
        }

        [Fact]
        public void NMListEvents()
        {
            var list = new NMList<int>();
            var log = new List<string>();
            list.ItemAdded += (s, e) => log.Add("+" + e.Value);
            list.ItemRemoved += (s, e) => log.Add("-" + e.Value);
            list.ItemMoved += (s, e) => log.Add(e.OldIndex + ">" + e.NewIndex);
            // Trace: 3,1,2 → remove 1 → 3,2 → move 0 to 1 → 2,3 → add 0 → 2,3,0 → sort → 0,2,3;
            // only six log entries are pinned because Sort may log more.
            list.AddRange(3, 1, 2);
            list.Remove(1);
            list.MoveElement(0, 1);
            list.Add(0);
            list.Sort();
            Assert.Equal(new[] { 0, 2, 3 }, list);
            Assert.Equal(new[] { "+3", "+1", "+2", "-1", "0>1", "+0" }, log.Take(6));
            list.AllowDuplicates = false;
            list.Add(2);
            // With duplicates disallowed, the second 2 is not added and Count stays 3.
            Assert.Equal(3, list.Count);
        }

        [Fact]
        public void OrderedAndCacheSets()
        {
            // Items are kept sorted whatever the argument order, so the item after 5 is 7.
            var set = new OrderedSet<int>(5, 1, 9, 3, 7);
            Assert.Equal(new[] { 1, 3, 5, 7, 9 }, set);
            Assert.Equal(7, set[set.IndexOf(5) + 1]);
            Assert.True(set.Remove(5));
            Assert.Equal(new[] { 9, 7, 3, 1 }, set.ReversedEnumerable);
            // With 5 removed, only 3 and 7 lie between 2 and 8.
            Assert.Equal(new[] { 3, 7 }, set.GetEnumerable(2, 8));

            var cache = new CacheSet<int>(8);
            // Twenty adds into a set capped at 8 keep 8 items, the newest (19) among them, and
            // enumeration is ascending.
            for (int i = 0; i < 20; i++)
                cache.Add(i);
            Assert.Equal(8, cache.Count);
            Assert.Contains(19, cache);
            Assert.Equal(cache.OrderBy(x => x), cache);
        }

        // Mended slips

        [Fact]
        public void NMListRemovesNull()
        {
            var list = new NMList<string>();
            list.AddRange("a", null, "b");
            // Null is stored like any other item, and Remove finds it and returns true.
            Assert.True(list.Remove(null));
            Assert.Equal(new[] { "a", "b" }, list);
        }

        [Fact]
        public void NMListTellsBoundViewsOfEveryChange()
        {
            var list = new NMList<string> { "a", "c" };
            var log = new List<string>();
            // Each entry is the action, plus "@index" when a start index is given.
            list.CollectionChanged += (s, e) => log.Add(e.Action + (e.NewStartingIndex >= 0 ? "@" + e.NewStartingIndex : ""));
            list.Insert(1, "b");
            list[0] = "z";
            list.Reverse();
            list.Sort();
            list.SwapElement(0, 1);
            list.Add(null);
            list.Clear();
            // Trace: Insert gives Add@1; the indexer set is reported as Remove then Add@0;
            // Reverse, Sort and SwapElement each give Reset; Add on four items gives Add@3; Clear
            // gives three Removes and a Reset.
            Assert.Equal(new[] { "Add@1", "Remove", "Add@0", "Reset", "Reset", "Reset", "Add@3", "Remove", "Remove", "Remove", "Reset" }, log);
        }

        [Fact]
        public void NMListIListAddReturnsIndex()
        {
            IList list = new NMList<string> { "a", "b" };
            // The non-generic Add returns the new index, here 2 after "a" and "b".
            Assert.Equal(2, list.Add("c"));
            ((NMList<string>)list).AllowDuplicates = false;
            // A rejected duplicate is reported as -1 rather than an index.
            Assert.Equal(-1, list.Add("a"));
        }

        [Fact]
        public void CacheSetMaxSizeBelowEightThrows()
        {
            var cache = new CacheSet<int>(16);
            // Construction with 16 succeeds; only the later drop below 8 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => cache.MaxSize = 4);
        }

        [Fact]
        public void SetsRemoveComparerEqualItems()
        {
            // Comparing by length makes all seven one-letter strings equal, so Remove must still
            // find the exact string among them.
            Comparison<string> byLength = (x, y) => x.Length.CompareTo(y.Length);
            var items = new[] { "a", "b", "c", "dd", "e", "f", "g", "h" };
            foreach (TreeSet<string> set in new TreeSet<string>[] { new OrderedSet<string>(byLength, items), new CacheSet<string>(byLength) { items } })
            {
                // The removal order differs from insertion order, so items in the middle of an
                // equal run are removed too.
                foreach (var s in new[] { "e", "a", "h", "c", "dd", "b", "g", "f" })
                    Assert.True(set.Remove(s), s);
                Assert.Empty(set);
            }
        }
    }
}
