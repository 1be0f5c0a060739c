/*
 * UI tests of the map view. Each test builds a default document and adds branches through the data
 * model, or uses the default map as it is. Most tests host a NovaView in a real shown Form and
 * drive it by passing raw Windows messages to its window target, instead of using real mouse or
 * keyboard input. Clicks are converted from map to control coordinates. Characters and key presses
 * go to the view or, once editing has begun, to its editor, so these helpers need a shown view
 * with a handle. The assertions check selection, text, child lists, the undo stack, rendering into
 * bitmaps and zoom kept in step between map and view. The Collection attribute keeps these tests
 * from running in parallel with the other tests in the same named collection.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.GUI;
using MineTro.GUI.ImportExports;
using MineTro.Search;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.View
{
    [Collection("MineTro.Data")]
    public class MapViewTests
    {
        /// <summary>
        /// Returns the new branch, so calls can nest to build deeper trees in one expression.
        /// </summary>
        static NMMapBranch Child(NMMapBranch parent, GRAPHIC_CLASS shape, string text)
        {
            NMMapBranch b = parent.CreateChild(shape);
            b.EnclosedTextArea.Text.String = text;
            return b;
        }

        static string Text(NMMapBranch b)
        {
            return b.EnclosedTextArea.Text.String;
        }

        /// <summary>
        /// Centre of a rectangle: X 10 and Width 40 give an X of 30.
        /// </summary>
        static PointF Middle(RectangleF r)
        {
            return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        /// <summary>A view on the map in a shown form, as the application hosts it.</summary>
        static NovaView Show(Form form, NMMap map, Size size)
        {
            // The form is shown before the map is assigned. DoEvents then processes the pending
            // messages, so layout has run before the tests query coordinates.
            form.ClientSize = size;
            NovaView view = new NovaView { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            form.Show();
            view.Map = map;
            Application.DoEvents();
            return view;
        }

        static void Click(NovaView view, PointF mapPoint)
        {
            // The lParam packs y into the high word and x into the low 16 bits, as mouse messages
            // expect: the point (30, 5) gives 0x0005001E.
            Point p = view.ToControl(mapPoint);
            IntPtr at = (IntPtr)((p.Y << 16) | (p.X & 0xffff));
            // A left-button down with wParam 1 is followed by the matching button up with wParam
            // 0. Both are sent straight to the window target.
            Message down = Message.Create(view.Handle, 0x0201, (IntPtr)1, at);
            view.WindowTarget.OnMessage(ref down);
            Message up = Message.Create(view.Handle, 0x0202, IntPtr.Zero, at);
            view.WindowTarget.OnMessage(ref up);
        }

        /// <summary>Characters as WM_CHAR to the focused part: the view, or its editor once editing.</summary>
        static void Type(NovaView view, string text)
        {
            foreach (char c in text)
            {
                // The target is chosen again for each character. The first character starts
                // editing, after which view.Editor is set and the later characters go to the
                // editor.
                Control target = (Control)view.Editor ?? view;
                Message m = Message.Create(target.Handle, 0x0102, (IntPtr)c, IntPtr.Zero);
                target.WindowTarget.OnMessage(ref m);
            }
        }

        /// <summary>A key down as the message loop hands it on (command keys first).</summary>
        static void Press(NovaView view, Keys keys)
        {
            Control target = (Control)view.Editor ?? view;
            // The Keys value, including any modifier bits, is passed as wParam. PreProcessMessage
            // lets the target's command-key handling see the key.
            Message m = Message.Create(target.Handle, 0x0100, (IntPtr)(int)keys, IntPtr.Zero);
            target.PreProcessMessage(ref m);
        }

        [Fact]
        public void FontButtonsToggleAndStepTheBranchesTextInOneUndoStep()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch a = Child(doc.Maps[0].Root, GRAPHIC_CLASS.RECTANGLE, "A"), b = Child(doc.Maps[0].Root, GRAPHIC_CLASS.RECTANGLE, "B");
            NMMapBranch[] branches = { a, b };
            // Reads the text style at character 0 of a branch's text.
            Func<NMMapBranch, TextStyle> style = x => new TextStyle(x.EnclosedTextArea.Text.Text.TextStyle.GetAttributes(0).ToHashtable());
            // Toggling twice first turns bold on for both branches and then off again. Underline
            // compares with 1, so it is read as a number here.
            BranchTextStyle.Toggle(branches, StyleFlag.Bold);
            Assert.All(branches, x => Assert.True(style(x).Bold));
            BranchTextStyle.Toggle(branches, StyleFlag.Bold);
            Assert.All(branches, x => Assert.False(style(x).Bold));
            BranchTextStyle.Toggle(branches, StyleFlag.Underline);
            Assert.Equal(1, style(b).Underline);
            float size = style(a).ActualEmSize;
            // Stepping by 1 adds one to the em size. A single Undo restores both branches, which
            // shows that the whole batch is one undo step.
            BranchTextStyle.StepFontSize(branches, 1);
            Assert.All(branches, x => Assert.Equal(size + 1, style(x).ActualEmSize));
            doc.UndoManager.Undo();
            Assert.All(branches, x => Assert.Equal(size, style(x).ActualEmSize));
        }

        [Fact]
        public void DrawsEveryBranchWithinTheDrawingBounds()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = Child(map.Root, GRAPHIC_CLASS.RECTANGLE, "Alpha");
            NMMapBranch b = Child(map.Root, GRAPHIC_CLASS.OVAL, "Beta");
            NMMapBranch c = Child(map.Root, GRAPHIC_CLASS.LINE, "Gamma");
            Child(a, GRAPHIC_CLASS.FLEXIBRANCH, "Alpha one");
            Child(a, GRAPHIC_CLASS.RECTANGLE, "Alpha two");
            a.HasBoundary = true;
            map.CreateLinkLine(b.MainGraphic, c.MainGraphic);

            RectangleF canvas = new RectangleF(PointF.Empty, map.CanvasSize);
            Color back = map.BackgroundSettings.Value.OpaqueColor;
            // The full canvas is rendered at scale 1, and the delegate below counts the pixels
            // that differ from the background colour.
            using (Bitmap bitmap = MapDrawing.ToBitmap(map, canvas, 1f))
            {
                Func<Rectangle, int> differing = delegate(Rectangle r)
                {
                    int n = 0;
                    // The rectangle is clipped to the bitmap, so inflated outlines near an edge
                    // never read outside it.
                    for (int x = Math.Max(0, r.Left); x < Math.Min(bitmap.Width, r.Right); x++)
                        for (int y = Math.Max(0, r.Top); y < Math.Min(bitmap.Height, r.Bottom); y++)
                            if (bitmap.GetPixel(x, y).ToArgb() != back.ToArgb()) n++;
                    return n;
                };
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    // Pixels in the bounds inflated by 2, minus those in the bounds deflated by 2,
                    // count the band around the shape's edge. More than 20 means the outline was
                    // drawn. The text area likewise needs more than 20 drawn pixels.
                    Rectangle outline = Rectangle.Round(branch.MainGraphic.Bounds);
                    Rectangle inner = outline;
                    outline.Inflate(2, 2);
                    inner.Inflate(-2, -2);
                    Assert.True(differing(outline) - differing(inner) > 20, "outline of " + Text(branch));
                    Assert.True(differing(Rectangle.Round(branch.EnclosedTextArea.Bounds)) > 20, "text of " + Text(branch));
                }
                // Nothing may be drawn outside DrawingBounds plus a 6-pixel margin on each side.
                Rectangle drawn = Rectangle.Round(MapDrawing.DrawingBounds(map));
                drawn.Inflate(6, 6);
                int outside = differing(new Rectangle(0, 0, bitmap.Width, bitmap.Height)) - differing(drawn);
                Assert.Equal(0, outside);
            }
            using (Bitmap export = Map2Image.ToBitmap(map))
                Assert.Equal(Size.Ceiling(MapDrawing.DrawingBounds(map).Size + new SizeF(20, 20)), export.Size);
        }

        [Fact]
        public void ClickSelectsTypingEditsKeysInsertAndDeleteAndUndoRestores()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = Child(map.Root, GRAPHIC_CLASS.RECTANGLE, "Alpha");
            using (Form form = new Form())
            {
                NovaView view = Show(form, map, new Size(700, 500));
                // Centring on the root's branch bounds brings branch a on screen before its middle
                // is clicked.
                view.Center(Middle(map.Root.BranchBounds));
                Click(view, Middle(a.MainGraphic.Bounds));
                Assert.Equal(new[] { a }, view.MapUI.SelectedBranches);

                // Typing on the selected branch starts editing and replaces its text, and Enter
                // ends editing.
                Type(view, "Hi");
                Assert.True(view.IsEditing);
                Assert.Equal("Hi", Text(a));
                Press(view, Keys.Enter);
                Assert.False(view.IsEditing);

                // Insert adds a child and selects it. Enter on that child adds a sibling at index
                // 1 and selects it. Delete detaches the sibling and moves the selection back to
                // the parent.
                Press(view, Keys.Insert);
                NMMapBranch child = Assert.Single(a.Children);
                Assert.Equal(new[] { child }, view.MapUI.SelectedBranches);
                Press(view, Keys.Enter);
                Assert.Equal(2, a.Children.Count);
                NMMapBranch sibling = a.Children[1];
                Assert.Equal(new[] { sibling }, view.MapUI.SelectedBranches);
                Press(view, Keys.Delete);
                Assert.Null(sibling.Parent);
                Assert.Equal(new[] { a }, view.MapUI.SelectedBranches);

                // Each Ctrl+Z undoes one step in reverse order: the delete, the sibling, the
                // child, then the text edit. Ctrl+Y then redoes the text edit.
                Press(view, Keys.Control | Keys.Z);
                Assert.Same(a, sibling.Parent);
                Press(view, Keys.Control | Keys.Z);
                Assert.Equal(new[] { child }, a.Children.ToArray());
                Press(view, Keys.Control | Keys.Z);
                Assert.Empty(a.Children);
                Press(view, Keys.Control | Keys.Z);
                Assert.Equal("Alpha", Text(a));
                Press(view, Keys.Control | Keys.Y);
                Assert.Equal("Hi", Text(a));

                // A map point near the origin, away from every branch, hits nothing and clears the
                // selection.
                Click(view, new PointF(2, 2));
                Assert.Empty(view.MapUI.SelectedGraphics);
            }
        }

        [Fact]
        public void CopyAndPasteABranchWithItsChildren()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = Child(map.Root, GRAPHIC_CLASS.RECTANGLE, "Alpha");
            Child(Child(a, GRAPHIC_CLASS.RECTANGLE, "A1"), GRAPHIC_CLASS.OVAL, "A1x");
            Child(a, GRAPHIC_CLASS.LINE, "A2");
            NMMapBranch b = Child(map.Root, GRAPHIC_CLASS.RECTANGLE, "Beta");
            using (Form form = new Form())
            {
                NovaView view = Show(form, map, new Size(400, 300));
                // The selection is set directly on the model, so only the copy and paste shortcuts
                // go through the view.
                view.MapUI.GraphicsSelection.SelectExclusive(a.MainGraphic);
                Press(view, Keys.Control | Keys.C);
                view.MapUI.GraphicsSelection.SelectExclusive(b.MainGraphic);
                Press(view, Keys.Control | Keys.V);

                // Paste adds a deep copy under the selected branch b and selects it, while the
                // source a keeps its two children.
                NMMapBranch copy = Assert.Single(b.Children);
                Assert.Equal(new[] { copy }, view.MapUI.SelectedBranches);
                Assert.Equal("Alpha", Text(copy));
                Assert.Equal(new[] { "A1", "A2" }, Array.ConvertAll(copy.Children.ToArray(), Text));
                Assert.Equal("A1x", Text(Assert.Single(copy.Children[0].Children)));
                Assert.Equal(2, a.Children.Count);
                // The copy lies on b's outer side: to the left of b when b is left of its parent,
                // and otherwise to the right.
                Assert.True(b.IsLeftOfParent ? copy.BranchBounds.Right < b.BranchBounds.Left : copy.BranchBounds.Left > b.BranchBounds.Right);
                Press(view, Keys.Control | Keys.Z);
                Assert.Empty(b.Children);
            }
        }

        [Fact]
        public void NavigatingToASearchResultSelectsTheBranchAndScrollsToIt()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch far = Child(Child(Child(map.Root, GRAPHIC_CLASS.RECTANGLE, "One"), GRAPHIC_CLASS.RECTANGLE, "Two"), GRAPHIC_CLASS.RECTANGLE, "Far away");
            // A second map supplies a search result that belongs to a map the view is not showing.
            doc.AddDefaultMap();
            using (Form form = new Form())
            {
                // A small client area, with the scroll position reset, leaves the third-level
                // branch outside the visible area.
                NovaView view = Show(form, map, new Size(150, 120));
                view.AutoScrollPosition = PointF.Empty;
                Assert.False(view.AutoScrollArea.Contains(far.BranchBounds));
                // Searching the whole document finds exactly one match. Navigating to it selects
                // that branch and scrolls it into view.
                SearchResultDescriptor found = Assert.Single(new Searcher("far away", doc, SearchOptions.None).Results);
                Assert.True(view.CanNavigateTo(found));
                view.NavigateTo(found);
                Assert.Equal(new[] { far }, view.MapUI.SelectedBranches);
                Assert.True(view.AutoScrollArea.Contains(far.BranchBounds));
                // Searching only the second map for its root's text gives a result that the view,
                // which shows the first map, cannot navigate to.
                SearchResultDescriptor elsewhere = new Searcher(doc.Maps[1].Root.EnclosedTextArea.Text.String, doc.Maps[1], SearchOptions.None).Results.First();
                Assert.False(view.CanNavigateTo(elsewhere));
            }
        }

        [Fact]
        public void TheViewZoomsAsItsMapAndTheMapKeepsTheViewsZoom()
        {
            NMMap map = NMMapsDoc.CreateDefaultDocument().Maps[0];
            using (Form form = new Form())
            {
                NovaView view = Show(form, map, new Size(150, 120));
                // ZoomAmount works as a percentage: 150 gives a view Zoom of 1.5, and setting Zoom
                // to 2 writes 200 back to the map.
                map.ZoomAmount = 150;
                Assert.Equal(1.5f, view.Zoom);
                view.Zoom = 2f; // as the mouse wheel zooms
                Assert.Equal(200f, map.ZoomAmount);
            }
        }
    }
}
