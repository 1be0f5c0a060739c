/*
 * Puts three PowerGui controls on one form and reports each user action in a label docked along
 * the bottom. A SimpleGridModel with four fruit rows feeds a GridView whose price column uses a
 * NumCell. A two-level tree of fruit and bread names feeds a TreeView, and a ColorPicker sits to
 * their right. The grid model, tree selection and picker handlers each overwrite the status text,
 * so it shows only the latest action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Cells;
using PowerGui.Controls;
using PowerGui.Grid;
using PowerGui.Tree;

namespace PowerGuiDemo
{
    /// <summary>
    /// Shows a GridView over a SimpleGridModel, a TreeView over a TreeNodeCollection and a
    /// ColorPicker; the status line tells what was picked.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new DemoForm());
        }
    }

    class DemoForm : Form
    {
        readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 20 };

        public DemoForm()
        {
            Text = "PowerGui demo";
            ClientSize = new Size(720, 420);

            var model = new SimpleGridModel(4, 2);
            model[0] = "Fruit";
            model[1] = "Price";
            string[] fruit = { "Apple", "Pear", "Plum", "Cherry" };
            for (int i = 0; i < fruit.Length; i++)
            {
                model[i, 0] = fruit[i];
                // Prices are decimals 1.5, 2.5, 3.5 and 4.5 for rows 0 to 3.
                model[i, 1] = 1.5m + i;
            }
            model.SetColumEditable(0, false);
            var grid = new GridView(model) { Bounds = new Rectangle(8, 8, 260, 150) };
            grid.CellManager[1] = new NumCell();
            model.GridChanged += (s, e) =>
            {
                // Only changes naming a cell, with both row and column zero or more, update the
                // status; others are ignored.
                if (e.FirstRow >= 0 && e.Column >= 0)
                    status.Text = "Grid: " + model[e.FirstRow, e.Column];
            };

            var nodes = new PowerGui.Tree.TreeNodeCollection();
            foreach (string group in new[] { "Fruit", "Bread" })
            {
                var node = new PowerGui.Tree.TreeNode(group) { IsLeaf = false };
                nodes.Add(node);
                // The Fruit group reuses the grid's fruit array, so its children match the grid
                // rows; Bread gets Rye and Spelt.
                foreach (string name in group == "Fruit" ? fruit : new[] { "Rye", "Spelt" })
                    node.ChildNodes.Add(new PowerGui.Tree.TreeNode(name));
            }
            nodes.ExpandAll();
            var tree = new PowerGui.Tree.TreeView { Bounds = new Rectangle(8, 166, 260, 220), Nodes = nodes };
            tree.Selection.SelectionChanged += (s, e) =>
            {
                if (e.Selected)
                    status.Text = "Tree: " + e.Node.Value;
            };

            var picker = new ColorPicker { Location = new Point(280, 8) };
            picker.SelectedColorChanged += (s, e) => status.Text = "Colour: " + ColorTranslator.ToHtml(e.Color);

            Controls.AddRange(new Control[] { grid, tree, picker, status });
        }
    }
}
