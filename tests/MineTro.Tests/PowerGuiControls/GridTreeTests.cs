/*
 * Checks the grid and tree controls in a shown form: for GridView painting (by counting dark
 * pixels), mouse selection, cell editing, tab movement and column resizing, and for TreeView
 * expanding, selecting and finding nodes. Small subclasses open up the protected mouse handlers,
 * and every click is aimed at a point computed from the control's own cell, header or node
 * rectangle, turned into control coordinates with ToControl.
 */
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Cells;
using PowerGui.Grid;
using PowerGui.Tree;
using Xunit;
using TreeNode = PowerGui.Tree.TreeNode;
using TreeView = PowerGui.Tree.TreeView;
using TreeNodeCollection = PowerGui.Tree.TreeNodeCollection;

namespace MineTro.Tests.PowerGuiControls
{
    [Collection("WinForms")]
    public class GridTreeTests
    {
        /// <summary>Number of dark pixels of a control's painting inside rect.</summary>
        internal static int Ink(Control c, Rectangle rect)
        {
            using (var bmp = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
                int n = 0;
                for (int x = rect.Left; x < rect.Right; x++)
                    for (int y = rect.Top; y < rect.Bottom; y++)
                        if (bmp.GetPixel(x, y).GetBrightness() < 0.5f) n++;
                return n;
            }
        }

        internal static Form Show(Control c)
        {
            // A fixed 400 by 300 client area at the screen origin and a 300 by 200 control keep
            // coordinates predictable; DoEvents lets the first layout and paint finish before the
            // form is returned.
            var f = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(400, 300) };
            c.Bounds = new Rectangle(0, 0, 300, 200);
            f.Controls.Add(c);
            f.Show();
            Application.DoEvents();
            return f;
        }

        class Grid : GridView
        {
            public Grid(IGridModel m) : base(m) { }
            public void Mouse(bool down, Point p)
            {
                Cursor.Position = PointToScreen(p);
                var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
                // down raises OnMouseDown, otherwise OnMouseMove with the left button still
                // reported as pressed, which is how a drag is played.
                if (down) OnMouseDown(e); else OnMouseMove(e);
            }
        }

        [Fact]
        public void GridViewDrawsSelectsEditsAndResizes()
        {
            // Three rows by two columns, with a value only in cell (0,0), so that cell alone
            // should carry ink.
            var model = new SimpleGridModel(3, 2);
            model[0, 0] = 1234m;
            var grid = new Grid(model);
            var cell = new NumCell();
            grid.CellManager.DefaultValue = cell;
            using (Form f = Show(grid))
            {
                Assert.True(Ink(grid, grid.ToControl((RectangleF)grid.GetCellRect(0, 0))) > 0);
                Assert.Equal(0, Ink(grid, grid.ToControl((RectangleF)grid.GetCellRect(1, 0))));

                Rectangle r = grid.ToControl((RectangleF)grid.GetCellRect(1, 1));
                // Clicking the centre of cell (1,1) selects and focuses it.
                grid.Mouse(true, new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                Assert.True(grid.Selection.IsSelected(1, 1));
                Assert.Equal(new CellLocation(1, 1), grid.FocusedCell);

                // Editing goes through the NumCell set as default: the editor's value is set, and
                // StopEditing writes it to the model.
                Assert.True(grid.StartEditing(1, 1));
                cell.NumEditor.Value = 42m;
                cell.StopEditing();
                Assert.Equal(42m, model[1, 1]);
                // A value that is no number opens an empty editor.
                model[2, 0] = "n/a";
                Assert.True(grid.StartEditing(2, 0));
                Assert.Null(cell.NumEditor.Value);
                cell.CancelEditing();
                // Tab on the last cell leaves the focus there
                grid.FocusedCell = new CellLocation(2, 1);
                // Cell (2,1) is the last one, so EditNextCell(true) finds no next cell and the
                // focus stays there.
                grid.EditNextCell(true);
                Assert.Equal(new CellLocation(2, 1), grid.FocusedCell);

                float width = grid.ColumnWidth.Sizes[0];
                // Header of column 0 (row -1): pressing 2 pixels inside its right edge grabs the
                // border, and moving to 28 pixels past it drags 30 pixels, widening the column by
                // exactly 30.
                Rectangle h = grid.ToControl((RectangleF)grid.GetHeaderRect(new CellLocation(-1, 0)));
                grid.Mouse(true, new Point(h.Right - 2, h.Y + 5));
                grid.Mouse(false, new Point(h.Right + 28, h.Y + 5));
                Assert.Equal(width + 30, grid.ColumnWidth.Sizes[0]);
            }
        }

        class Tree : TreeView
        {
            /// <summary>
            /// Raises OnMouseDown with the left button at p in control coordinates.
            /// </summary>
            public void Click(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
        }

        [Fact]
        public void TreeViewShowsExpandsSelectsAndFinds()
        {
            var nodes = new TreeNodeCollection();
            // IsLeaf false makes Fruit expandable.
            var fruit = new TreeNode("Fruit") { IsLeaf = false };
            var pear = new TreeNode("Pear");
            nodes.Add(fruit);
            nodes.Add(new TreeNode("Bread"));
            fruit.ChildNodes.Add(new TreeNode("Apple"));
            fruit.ChildNodes.Add(pear);
            var tree = new Tree { Nodes = nodes };
            using (Form f = Show(tree))
            {
                // Collapsed, only the two top-level nodes take height.
                Assert.Equal(2 * fruit.Size.Height, tree.AutoScrollMinSize.Height);
                Assert.True(Ink(tree, tree.ToControl((RectangleF)tree.GetNodeRect(fruit))) > 0);

                Rectangle r = tree.ToControl((RectangleF)tree.GetNodeRect(fruit));
                // 9 pixels left of the node's rectangle is the expander; clicking it opens Fruit,
                // whose two children bring the height to four rows.
                tree.Click(new Point(r.X - 9, r.Y + r.Height / 2));
                Assert.True(fruit.Expanded);
                Assert.Equal(4 * fruit.Size.Height, tree.AutoScrollMinSize.Height);

                r = tree.ToControl((RectangleF)tree.GetNodeRect(pear));
                Assert.True(Ink(tree, r) > 0);
                // A click just inside Pear's rectangle selects it.
                tree.Click(new Point(r.X + 2, r.Y + r.Height / 2));
                Assert.Same(pear, tree.Selection.SelectedNode);

                // FindByValue also searches child nodes, since Pear sits under Fruit.
                Assert.Same(pear, tree.Nodes.FindByValue("Pear"));
            }
        }
    }
}
