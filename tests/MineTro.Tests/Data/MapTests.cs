/*
 * Exercises the mind-map data model through its public members: most tests start from
 * NMMapsDoc.CreateDefaultDocument, grow branches with the Child helper and then check placement,
 * reordering, grafting and undo, automatic layout, inherited look and hit testing, hyperlinks and
 * notes, task data and checkboxes, outline numbers, and text and screenplay exports. Edits are
 * recorded by the document's UndoManager, so each Undo or Redo check depends on the exact order of
 * the edits made before it in the same test. The last test builds a bare NMMap to read defaults
 * taken from the preferences.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Utils;
using MineTro.Utils.Logging;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.Data
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, so these tests run one
    /// at a time with any other test in the "MineTro.Data" collection.
    /// </summary>
    [Collection("MineTro.Data")]
    public class MapTests
    {
        /// <summary>
        /// Adds a rectangle-shaped child under parent and then gives it its text; every branch the
        /// tests below build goes through here.
        /// </summary>
        internal static NMMapBranch Child(NMMapBranch parent, string text)
        {
            NMMapBranch b = parent.CreateChild(GRAPHIC_CLASS.RECTANGLE);
            b.EnclosedTextArea.Text.String = text;
            return b;
        }

        [Fact]
        public void DefaultDocumentHasOneCentredMap()
        {
            // Assert.Single fails on zero or on more than one map, so the default document must
            // hold exactly one.
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = Assert.Single(doc.Maps);
            Assert.True(doc.IsDefault);
            Assert.Equal("Mind Map", map.Root.EnclosedTextArea.Text.String);
            // the map tabs show a map by its text
            Assert.Equal("Mind Map", map.ToString());
            // The root is centred on the canvas: the middle of its bounds equals half the canvas
            // size, compared with precision 0, that is, rounded to whole units.
            PointF middle = Geometry.Middle(map.Root.BranchBounds);
            Assert.Equal(map.CanvasSize.Width / 2, middle.X, 0);
            Assert.Equal(map.CanvasSize.Height / 2, middle.Y, 0);
            // Adding a second map turns IsDefault from true to false.
            doc.AddDefaultMap();
            Assert.Equal(2, doc.Maps.Count);
            Assert.False(doc.IsDefault);
        }

        [Fact]
        public void BranchEditsArePlacedReorderedAndUndone()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch root = map.Root;
            NMMapBranch a = Child(root, "A");
            // A first-level child starts FirstLevelSpacing to the right of the root: with the
            // root's right edge at 200 and a spacing of 30, A's left edge is 230.
            Assert.Equal(root.BranchBounds.Right + map.FirstLevelSpacing, a.BranchBounds.Left, 0);
            // CreateSibling puts the new branch after a under the same parent, so b has index 1
            // and is stacked below a with InterChildSpacing between them; the -1 allows for
            // rounding.
            NMMapBranch b = a.CreateSibling(GRAPHIC_CLASS.RECTANGLE);
            Assert.Equal(1, root.Children.IndexOf(b));
            Assert.True(b.BranchBounds.Top >= a.BranchBounds.Bottom + map.InterChildSpacing - 1);

            // Setting BranchLocation re-sorts siblings by position, not only the drawing: once b
            // is above a, it becomes index 0.
            b.BranchLocation = new PointF(b.BranchLocation.X, a.BranchBounds.Top - 100); // moved above: first clockwise
            Assert.Equal(0, root.Children.IndexOf(b));

            // Grafting re-parents b under a, replaces its connection with an NMChildConnection and
            // places it to the right of a.
            a.GraftBranches(b);
            Assert.Same(a, b.Parent);
            Assert.IsType<NMChildConnection>(b.ConnectionGraphic);
            Assert.True(b.BranchBounds.Left > a.BranchBounds.Right);
            // Detach leaves b with no parent and the root with only a.
            b.Detach();
            Assert.Null(b.Parent);
            Assert.Single(root.Children);

            // Each Undo reverts one step, newest first: the first undoes the detach (b back under
            // a), the second undoes the graft (b under root again, still at index 0 from the
            // earlier move); Redo then reapplies the graft.
            doc.UndoManager.Undo();
            Assert.Same(a, b.Parent);
            doc.UndoManager.Undo();
            Assert.Same(root, b.Parent);
            Assert.Equal(0, root.Children.IndexOf(b));
            doc.UndoManager.Redo();
            Assert.Same(a, b.Parent);
        }

        [Fact]
        public void ControlledLayoutStacksChildrenWithoutOverlap()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = Child(map.Root, "A");
            Child(a, "A1");
            Child(a, "A2");
            NMMapBranch b = Child(map.Root, "B");
            b.BranchLocation = new PointF(a.BranchLocation.X, a.BranchLocation.Y); // dropped onto A
            // Switching the map to ControlledLayout lays out every branch, so B, which was placed
            // exactly on A, is moved until no two branch bounds intersect.
            map.LayoutAssistanceMode = LayoutAssistanceMode.ControlledLayout;
            // Checks each pair of branches once; the message names the pair that overlaps.
            NMMapBranch[] all = map.AllBranches().ToArray();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    Assert.False(all[i].BranchBounds.IntersectsWith(all[j].BranchBounds), all[i] + " overlaps " + all[j]);
            // A's two children are stacked top to bottom and centred on A: A's vertical middle
            // equals the midpoint of the first child's top and the second child's bottom.
            Assert.True(a.Children[0].BranchBounds.Bottom < a.Children[1].BranchBounds.Top);
            Assert.Equal(Geometry.Middle(a.BranchBounds).Y, (a.Children[0].BranchBounds.Top + a.Children[1].BranchBounds.Bottom) / 2, 0);
        }

        [Fact]
        public void LookInheritsFromMapUntilSet()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = Child(map.Root, "A");
            // In Fixed colouring mode a branch with no fill of its own takes the map's
            // DefaultFillColor.
            map.GraphicColoringMode = GraphicColoringMode.Fixed;
            map.DefaultFillColor = Color.Red;
            // Colours are compared through ToArgb because Color equality also compares names, so a
            // named Red and the same ARGB value would not be equal.
            Assert.Equal(Color.Red.ToArgb(), a.MainGraphic.InheritedFillColor().ToArgb());
            // With InheritsDefaultFillColor set, the map passes on the document's default fill
            // instead of its own.
            map.InheritsDefaultFillColor = true;
            Assert.Equal(doc.DefaultFillColor.ToArgb(), a.MainGraphic.InheritedFillColor().ToArgb());
            // Setting a fill on the graphic itself clears InheritsFill, and its own colour then
            // wins over the map's.
            a.MainGraphic.FillColor = Color.Blue;
            Assert.False(a.MainGraphic.InheritsFill);
            Assert.Equal(Color.Blue.ToArgb(), a.MainGraphic.InheritedFillColor().ToArgb());

            // A branch's width grows with its text.
            float width = a.BranchBounds.Width;
            a.EnclosedTextArea.Text.String = "A much longer text";
            Assert.True(a.BranchBounds.Width > width);
            // Changing BranchType replaces the main graphic with another class (NMCircle for
            // OVAL), yet the fill colour carries over.
            a.BranchType = GRAPHIC_CLASS.OVAL;
            Assert.IsType<NMCircle>(a.MainGraphic);
            Assert.Equal(Color.Blue, a.MainGraphic.FillColor);

            // A new boundary takes its margin from the document's default boundary settings and
            // its line colour from the graphic's inherited stroke, and it encloses the whole
            // branch.
            a.HasBoundary = true;
            Assert.Equal(doc.DefaultBoundarySettings.Margin, a.BoundarySettings.Margin);
            Assert.Equal(a.MainGraphic.InheritedStrokeColor(), a.BoundaryLineColor);
            Assert.True(a.Boundary.Bounds.Contains(a.BranchBounds));

            // Hit testing at the middle of A's graphic finds that graphic on the map.
            PointF inside = Geometry.Middle(a.MainGraphic.Bounds);
            Assert.Same(a.MainGraphic, map.GraphicUnderPoint(inside, null));
            // A graphic that encloses another is passed over when only selectable ones count.
            map.Root.MainGraphic.EnclosedGraphic = map.Root.EnclosedTextArea;
            Assert.Same(a.MainGraphic, map.GraphicUnderPoint(inside, null, true));
            // HitTest follows the shape rather than its bounding box: a point one unit inside the
            // box's top-left corner misses the ellipse.
            Assert.False(a.MainGraphic.HitTest(new PointF(a.MainGraphic.Bounds.Left + 1, a.MainGraphic.Bounds.Top + 1), false)); // outside the ellipse
            RectangleF r = a.MainGraphic.Bounds;
            // KnobAt finds the lower-right knob at the bottom-right corner of the bounds.
            Assert.Equal(NMKnob.LowerRight, a.MainGraphic.KnobAt(new PointF(r.Right, r.Bottom)));
            // Dragging the lower-right knob 20 units past the left edge flips the graphic
            // horizontally: the knob becomes lower-left, and the width is the distance from the
            // old left edge r.Left to r.Left - 20, that is 20.
            Assert.Equal(NMKnob.LowerLeft, a.MainGraphic.MoveWithKnob(NMKnob.LowerRight, new PointF(r.Left - 20, r.Bottom + 10), false));
            Assert.True(a.MainGraphic.FlippedHorizontally);
            Assert.Equal(20, a.MainGraphic.Bounds.Width, 1);
        }

        [Fact]
        public void HyperlinksNotesAndIndicatorClicks()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch a = Child(doc.Maps[0].Root, "A");
            // Width taken by the indicators at the branch's right end before any link or note is
            // attached.
            float suffix = a.TotalWidthForSuffixImages();
            NMHyperlink url = a.CreateHyperlinkUrl("http://example.com/");
            NMHyperlink file = a.CreateHyperlinkFile("/tmp/plan.txt");
            NMHyperlink mail = a.CreateHyperlinkEMail("a@example.com", "Subject", "Body");
            // Hyperlinks are kept in the order they were created.
            Assert.Equal(new[] { NMHyperlinkLinkType.Url, NMHyperlinkLinkType.File, NMHyperlinkLinkType.EMail }, a.Hyperlinks.Select(h => h.LinkType).ToArray());
            // For an e-mail link the subject is what LinkArg holds.
            Assert.Equal("Subject", mail.LinkArg);
            // both overloads make the same kind of link
            Assert.Equal(a.CreateHyperlinkMineTroDocument("other.nmind", "Other", Color.Red).LinkType,
                a.CreateHyperlinkMineTroDocument("other.nmind", "Other").LinkType);

            NMAttachedText note = new NMAttachedText();
            note.Text.String = "Remember";
            // Adding a note to BranchNotes sets its Branch back-reference.
            a.BranchNotes.Add(note);
            Assert.Same(a, note.Branch);
            // Five hyperlinks (three above plus the two document links) and one note make six
            // indicators, each widening the suffix by 19 units.
            Assert.Equal(suffix + 6 * 19, a.TotalWidthForSuffixImages());

            NMHyperlink followed = null;
            NMMapBranch notesOf = null;
            // The constructor takes four handlers; only the first (a branch's notes) and the third
            // (follow a hyperlink) are recorded here.
            var callbacks = new NMMapBranch.ClickCallbacks(br => notesOf = br, (br, h) => { }, h => followed = h, br => { });
            // A click at the middle of hyperlink index 1 follows the second link created, the file
            // link.
            a.HandleRightEndGraphicsClick(Geometry.Middle(a.BoundsOfHyperlinkAtIndex(1)), Keys.None, callbacks);
            Assert.Same(file, followed);
            // A click on the note indicator hands the branch to the notes handler.
            a.HandleRightEndGraphicsClick(Geometry.Middle(a.BoundsOfAttachedTextIndicatorAtIndex(0)), Keys.None, callbacks);
            Assert.Same(a, notesOf);
        }

        [Fact]
        public void TaskDataAndAutomaticCheckboxes()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = Child(map.Root, "A");
            NMMapBranch a1 = Child(a, "A1"), a2 = Child(a, "A2");
            NMResource res = new NMResource("Ann");
            doc.Resources.Add(res);
            // Resources are allocated by identifier, and IsResourceAllocated matches the resource
            // against that list.
            a.ResourcesAllocated.Add(res.ResourceIdentifier);
            a.Priority = 2;
            a.PercentageComplete = 40;
            a.StartDate = new DateTime(2021, 3, 1);
            Assert.True(a.IsResourceAllocated(res));
            Assert.Equal(new RectangleF(), a2.BoundsOfPriorityIcon()); // no priority

            // With AutomaticCheckboxes on, a parent's state is derived from its children: one of
            // two checked gives Indeterminate, both checked give Checked.
            map.AutomaticCheckboxes.Value = true;
            foreach (NMMapBranch b in new[] { a, a1, a2 }) b.ShowCheckBox = true;
            a1.CheckBoxState = CheckState.Checked;
            Assert.Equal(CheckState.Indeterminate, a.CheckBoxState);
            a2.CheckBoxState = CheckState.Checked;
            Assert.Equal(CheckState.Checked, a.CheckBoxState);
            // Undoing a2's check also brings the derived state of a back to Indeterminate.
            doc.UndoManager.Undo();
            Assert.Equal(CheckState.Indeterminate, a.CheckBoxState);
        }

        [Fact]
        public void OutlineNumbersFollowFormatsAndOrder()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            // With the document's formats cleared, numbers are plain decimals: A is 1 and its
            // second child 1.2.
            doc.OutlineFormatSettings.Clear();
            map.DisplayingOutlineNumbers = true;
            NMMapBranch a = Child(map.Root, "A");
            NMMapBranch a1 = Child(a, "A1");
            NMMapBranch a2 = Child(a, "A2");
            Assert.Equal("1", a.OutlineNumber);
            Assert.Equal("1.2", a2.OutlineNumber);
            // The map's formats apply by level, upper-case Roman for the first level and
            // lower-case letters for the second, so 1.2 becomes I.b.
            map.OutlineFormatSettings.Add(OutlineFormat.UpperCaseRoman);
            map.OutlineFormatSettings.Add(OutlineFormat.LowerCaseAlpha);
            Assert.Equal("I.b", a2.OutlineNumber);
            // ResetChildrenOutlineNumbers makes A's children number without A's prefix, so A1
            // reads a.
            a.ResetChildrenOutlineNumbers = true;
            Assert.Equal("a", a1.OutlineNumber);
        }

        [Fact]
        public void TextAndScreenplayExports()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch root = doc.Maps[0].Root;
            root.EnclosedTextArea.Text.String = "Plan";
            NMMapBranch a = Child(root, "Step");
            Child(a, "Detail");
            NMAttachedText note = new NMAttachedText();
            note.Text.String = "Note";
            a.BranchNotes.Add(note);
            // Plain-text export of a branch indents each level one tab more than its parent and
            // puts the note on its own unindented line after its branch's line.
            Assert.Equal("Plan\n\tStep\nNote\n\t\tDetail", root.ToTextDocument(new TextExportOption { PlainText = true }).ToString());
            // Exporting the whole document with attached text left out gives unindented lines,
            // ending with two newlines.
            Assert.Equal("Plan\nStep\nDetail\n\n", doc.ToTextDocument(new TextExportOption { IncludeAttachedText = false }).ToString());

            Document script = a.ScreenwriterText.Text;
            script.Append("INT. HOUSE\nJOHN\nHello");
            // SetStyle works on offsets: the first line starts at 0 and the second at
            // GetLineOffset(1).
            ScreenWriterXml.SetStyle(script, 0, 1, ScreenWriterXml.SWStyle.Scene);
            ScreenWriterXml.SetStyle(script, script.Text.GetLineOffset(1), 1, ScreenWriterXml.SWStyle.CharacterName);
            // Character names are found by prefix across the document; they are trimmed before
            // comparing.
            Assert.Equal(new[] { "JOHN" }, doc.GetScreenwritingCharacters("J").Select(s => s.Trim()));
            StringBuilder sb = new StringBuilder();
            // With INCLUDE_TEXT, each branch's text comes before its script lines.
            root.AddScreenWriterText(SCRIPT_EXPORT.INCLUDE_TEXT, sb);
            Assert.Contains("Step\nINT. HOUSE\nJOHN\nHello\n", sb.ToString());
            Document sw = root.ToScreenWriterDocument(SW_INCL.ALL_SCRIPT);
            // The screenplay document keeps the Scene style on its first line.
            Assert.Equal(ScreenWriterXml.SWStyle.Scene, ScreenWriterXml.GetStyle(sw, 0));
        }

        [Fact]
        public void NewMapTakesScreenwritingDefaultsFromPreferences()
        {
            // A new map takes its page texts from the NMPreferences singleton, so the expectations
            // read the same instance.
            NMMap map = new NMMap();
            Assert.Equal(NMPreferences.Instance.SwSceneBOPageText, map.SwSceneBOPageText.InternalValue);
            Assert.Equal(NMPreferences.Instance.SwSceneTONPageText, map.SwSceneTONPageText.InternalValue);
        }
    }
}
