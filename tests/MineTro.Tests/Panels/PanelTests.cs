/*
 * Tests the side panels on a default document, each shown through GridTreeTests.Show and disposed
 * afterwards: the notes view, the outline, the task panel, the screenwriting view and the map
 * view's drop handling. Each test hands the panel a branch, map or document and acts on it as a
 * user would, by typing, selecting, editing cells or dragging. It then checks the model and the
 * document's UndoManager. Edits made in a panel are expected to reach the branch at once and to be
 * undoable one step at a time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.GUI;
using MineTro.Tests.Data;
using MineTro.Tests.NRichEdit;
using MineTro.Tests.PowerGuiControls;
using PowerGui.Cells;
using PowerGui.Tree;
using Xunit;
using TreeNode = PowerGui.Tree.TreeNode;

namespace MineTro.Tests.Panels
{
    /// <summary>The side panels' WinForms cores on a document, as their WPF hosts hold them.</summary>
    [Collection("WinForms")]
    public class PanelTests
    {
        [Fact]
        public void NoteTypedForABranchIsItsNoteAndUndoTakesItBack()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch branch = MapTests.Child(doc.Maps[0].Root, "A");
            var view = new BranchNotesView();
            using (GridTreeTests.Show(view))
            {
                view.Branch = branch;
                // The first character typed creates the branch's note, so Single holds after a
                // single key.
                Ui.Type(view.TextView, "N");
                Assert.Equal("N", Assert.Single(branch.BranchNotes).Text.String);
                Ui.Type(view.TextView, "o");
                Assert.Equal("No", branch.BranchNotes[0].Text.String);

                // Each typed character is its own undo step: the first Undo removes the "o", and
                // the second removes the note itself.
                doc.UndoManager.Undo();
                Assert.Equal("N", branch.BranchNotes[0].Text.String);
                doc.UndoManager.Undo();
                Assert.Empty(branch.BranchNotes);
            }
        }

        [Fact]
        public void OutlineShowsTheBranchesInOrderAndRenamesThem()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = MapTests.Child(map.Root, "A");
            MapTests.Child(a, "A1");
            NMMapBranch b = MapTests.Child(map.Root, "B");
            var view = new OutlineView();
            using (GridTreeTests.Show(view))
            {
                view.Map = map;
                // The map root is the single top node, with the root branch as its Tag, and its
                // child nodes follow the branches' order.
                TreeNode root = Assert.Single(view.Nodes);
                Assert.Same(map.Root, root.Tag);
                Assert.Equal(new object[] { a, b }, root.ChildNodes.Select(n => n.Tag).ToArray());
                Assert.Equal("A1", root.ChildNodes[0].ChildNodes[0].Value);

                NMMapBranch[] chosen = null;
                view.SelectedBranchesChanged += (s, e) => chosen = e.Value;
                // Selecting a node raises SelectedBranchesChanged synchronously with that node's
                // branch.
                view.Selection.SelectedNode = root.ChildNodes[1];
                Assert.Equal(new[] { b }, chosen);

                TreeNode node = root.ChildNodes[0];
                // StartEditing returns true once the cell opens its TextBox editor. StopEditing
                // then commits the editor's text as the branch's text.
                Assert.True(view.Cells[node].StartEditing(new TreeCellEventArgs(view, node)));
                ((DefaultTreeCell<TextBox>)view.Cells[node]).Editor.Text = "Alpha";
                view.EditorManager.StopEditing();
                Assert.Equal("Alpha", a.EnclosedTextArea.Text.String);

                // A branch added after Map was set shows up without Map being set again, so the
                // outline follows changes to the map.
                MapTests.Child(b, "B1");
                Assert.Equal("B1", view.Nodes[0].ChildNodes[1].ChildNodes[0].Value);
            }
        }

        [Fact]
        public void TaskPanelListsTaskBranchesAndEditsTheirPercentComplete()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch a = MapTests.Child(map.Root, "A");
            // A has dates and C has a priority, while "No task" has neither. The panel lists only
            // A and C, in map order.
            a.StartDate = new DateTime(2024, 3, 1);
            a.EndDate = new DateTime(2024, 3, 8);
            MapTests.Child(map.Root, "No task");
            NMMapBranch c = MapTests.Child(map.Root, "C");
            c.Priority = 2;
            var panel = new TaskPanel();
            using (GridTreeTests.Show(panel))
            {
                panel.Document = doc;
                Assert.Equal(new[] { a, c }, panel.Branches);

                // Row 0 is A, and column 4 is the cell whose NumEditor value becomes the
                // percentage complete.
                Assert.True(panel.StartEditing(0, 4));
                var cell = (NumCell)panel.CellManager[4];
                cell.NumEditor.Value = 40m;
                cell.StopEditing();
                Assert.Equal(40f, a.PercentageComplete);

                NMMapBranch[] chosen = null;
                panel.SelectedBranchesChanged += (s, e) => chosen = e.Value;
                // Row 1, column 0 selects C's row.
                panel.Selection.Add(1, 0);
                Assert.Equal(new[] { c }, chosen);
            }
        }

        [Fact]
        public void ScriptTypedForABranchKeepsTheChosenStyle()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch a = MapTests.Child(doc.Maps[0].Root, "A");
            var view = new ScreenwritingView();
            using (GridTreeTests.Show(view))
            {
                view.Branch = a;
                // the style chosen in the panel's style box
                view.Controls.OfType<ComboBox>().Single().SelectedItem = ScreenWriterXml.SWStyle.CharacterName;
                Ui.Type(view.TextView, "BOB");
                Assert.Equal("BOB", a.ScreenwriterText.String);
                // The style is read at offset 0, the first character of the typed text.
                Assert.Equal(ScreenWriterXml.SWStyle.CharacterName, ScreenWriterXml.GetStyle(a.ScreenwriterText.Text, 0));
            }
        }
    
        /// <summary>
        /// Exposes the protected drag handlers so the test can call them without a real
        /// drag-and-drop loop.
        /// </summary>
        class DropView : NovaView
        {
            public void Drag(DragEventArgs e) { OnDragOver(e); }
            public void Drop(DragEventArgs e) { OnDragDrop(e); }
        }

        [Fact]
        public void ImageDroppedFromTheLibraryOnABranchBecomesItsImageAndAnAdornmentIsAdded()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch a = MapTests.Child(doc.Maps[0].Root, "A");
            byte[] png;
            // A blank 12×8 PNG built in memory; only its size is checked after the drop.
            using (var bmp = new Bitmap(12, 8))
            using (var stream = new MemoryStream())
            {
                bmp.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            var view = new DropView();
            using (GridTreeTests.Show(view))
            {
                view.Map = doc.Maps[0];
                view.ShowBranch(a);
                // The centre of the branch's main graphic, converted to screen coordinates because
                // DragEventArgs carries screen coordinates.
                Rectangle r = view.ToControl(a.MainGraphic.Bounds);
                Point p = view.PointToScreen(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                // What the image library's tree puts on a drag, under the graphics' or the adornments' type.
                Action<string> drop = type =>
                {
                    // Each drop uses a fresh DataObject and event, because Drag sets the event's
                    // Effect.
                    var data = new DataObject();
                    data.SetData(type, new NamedImageData("dot.png", png));
                    var e = new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.All, DragDropEffects.None);
                    view.Drag(e);
                    // The drag-over handler must answer Copy for both data formats.
                    Assert.Equal(DragDropEffects.Copy, e.Effect);
                    view.Drop(e);
                };
                // Dropped as graphics data, the PNG becomes the branch's enclosed image, and one
                // Undo removes it again.
                drop(NMDataTypes.NamedImageData);
                Assert.Equal(new Size(12, 8), a.EnclosedImage.Image.Size);
                doc.UndoManager.Undo();
                Assert.Null(a.EnclosedImage);

                // Dropped as adornment data, the PNG leaves the enclosed image empty. Instead it
                // adds one enclosed graphic, besides any outline number, named after the file, and
                // its graphic joins the map's graphics. Undo removes that adornment.
                drop(NMDataTypes.AdornmentData);
                Assert.Null(a.EnclosedImage);
                NMEnclosedGraphic adornment = Assert.Single(a.EnclosedGraphics, g => !g.IsOutlineNumber);
                Assert.Equal("dot.png", adornment.Name);
                Assert.Contains(adornment.Graphic, doc.Maps[0].AllGraphics(true));
                doc.UndoManager.Undo();
                Assert.DoesNotContain(adornment, a.EnclosedGraphics);
            }
        }
    }
}
