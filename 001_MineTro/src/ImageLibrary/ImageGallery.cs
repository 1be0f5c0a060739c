/*
 * A WinForms control that shows an image tree under a query box, with a label giving the number of
 * leaf nodes shown. MasterCollection holds the full tree. Typing in the box builds a filtered copy
 * through Parse, Search, Match and Copy, and shows that copy while the master stays untouched.
 * GetModel builds such a master tree from image paths, making folder nodes from translated
 * directory names. The folder icon is loaded once and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MineTro.Resources;
using System.IO;
using PowerGui.Tree;
using System.Drawing;
using TreeNode = PowerGui.Tree.TreeNode;
using TreeNodeCollection = PowerGui.Tree.TreeNodeCollection;


namespace MineTro.ImageLibrary
{
    public class ImageGallery : System.Windows.Forms.Control
    {
        private ImageGalleryTree tree;
        private Label labelMatch;
        private TextBox query;
        /// <summary>
        /// Set while the MasterCollection setter clears the query box, so the TextChanged this
        /// raises does not run a search against the new tree.
        /// </summary>
        private bool ignoreChanges = false;
        private TreeNodeCollection master = null;
        static Image folder = null; 
        public ImageGallery()
        {
            this.tree = new ImageGalleryTree();

            this.labelMatch = new Label();
            this.labelMatch.Margin = new Padding(0);
            this.labelMatch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.query = new TextBox();
            query.TextChanged += new EventHandler(HQueryChanged);
            query.Margin = new Padding(0);

            TableLayoutPanel queryPanel = new TableLayoutPanel();
            queryPanel.Padding = new Padding(0);
            queryPanel.ColumnCount = 2;
            queryPanel.RowCount = 1;
            queryPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            queryPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            // The panel gets the text box's height so that, docked at the top, it takes up exactly
            // one row.
            queryPanel.Height = query.Height; 
            queryPanel.Controls.AddRange(new Control[] { query, labelMatch });

            labelMatch.Dock = DockStyle.Fill;
            query.Dock = DockStyle.Fill;
            queryPanel.Dock = DockStyle.Top;
            this.tree.Dock = DockStyle.Fill;

            // The tree comes first in the collection, so WinForms docks it last and it fills
            // whatever space is left below the top-docked query panel.
            this.Controls.AddRange(new Control[] { this.tree, queryPanel });
        }

        public string DragType
        {
            get { return this.tree.DragType; }
            set { this.tree.DragType = value; }
        }

        public TreeSelectionModel Selection
        {
            get { return this.tree.Selection; }
        }

        public TreeNodeCollection MasterCollection
        {
            get { return this.master; }
            set
            {
                // Assigning the same instance again returns early, so the user's current query is
                // kept.
                if (this.master == value) { return; }

                ignoreChanges = true;
                try
                {
                    master = value;
                    query.Text = "";
                    SetNodes(value);
                }
                finally { ignoreChanges = false; }
                UpdateNodeCount();
            }
        }

        /// <summary>
        /// Only leaves are counted. For example, a folder holding two images plus one image at the
        /// root gives 3. A folder with no children adds 0.
        /// </summary>
        private int Count(TreeNodeCollection nodes)
        {
            int count = 0;
            if (nodes == null) { return count; }
            foreach (TreeNode node in nodes)
            {
                count += node.IsLeaf ? 1 : Count(node.ChildNodes);
            }
            return count;
        }

        public void UpdateNodeCount()
        {
            int count = Count(MasterCollection);
            // The singular message is used only when the count is exactly 1.
            labelMatch.Text = String.Format(count == 1 ? MsgStr.SingleMatch : MsgStr.MultipleMatches, count);
        }

        private void SetNodes(TreeNodeCollection nodes)
        {
            tree.Nodes = nodes;
            int count = Count(nodes);
            labelMatch.Text = String.Format(count == 1 ? MsgStr.SingleMatch : MsgStr.MultipleMatches, count);
            if (nodes == null) { return; }
            // Small results are expanded fully. For example, 49 leaves are expanded, while 50 stay
            // collapsed.
            if (count < 50)
            {
                nodes.ExpandAll();
            }
        }

        void HQueryChanged(object sender, EventArgs e)
        {
            // Searching always starts from the master, never from the filtered tree currently
            // shown, so deleting characters widens the result again.
            if (ignoreChanges || MasterCollection == null) { return; }
            TreeNodeCollection nodes = Search(MasterCollection, query.Text);
            SetNodes(nodes);
        }

        private static TreeNodeCollection Search(TreeNodeCollection nodes, string key)
        {
            return Search(nodes, Parse(key));
        }

        /// <summary>
        /// A blank query returns the master itself, not a copy. A node matching every key is copied
        /// with its whole subtree. A folder that does not match is kept only if something below it
        /// matches, and then holds only those matches. For example, with the query "star", folder
        /// Icons holding Arrow and Star becomes Icons holding only Star. When nothing matches, the
        /// result is null rather than an empty collection, and SetNodes then shows a count of 0.
        /// </summary>
        private static TreeNodeCollection Search(TreeNodeCollection nodes, string[] keys)
        {
            if (nodes == null || keys == null || keys.Length == 0) { return nodes; }

            TreeNodeCollection copy = null;

            foreach (TreeNode node in nodes)
            {
                TreeNode copyNode = null;
                if (Match(node, keys)) { copyNode = Copy(node, true); }
                if (copyNode == null && !node.IsLeaf)
                {
                    TreeNodeCollection children = Search(node.ChildNodes, keys);
                    if (children != null)
                    {
                        copyNode = Copy(node, false);
                        copyNode.ChildNodes = children;
                    }
                }
                if (copyNode != null)
                {
                    if (copy == null) { copy = new TreeNodeCollection(); }
                    copy.Add(copyNode);
                }
            }
            return copy;
        }

        private static string[] Parse(string key)
        {
            // Null tells Search to return the nodes unchanged, so a query of only spaces shows the
            // full tree.
            if (key == null || key.Trim() == "")
            {
                return null;
            }

            List<string> queries = new List<string>();

            int i, j;
            // Quoted phrases are taken out first, each kept as one key with its spaces. A quote
            // with no closing partner takes the rest of the text. For example, red "big arrow" x
            // yields "big arrow", then the remainder red  x is split into red, an empty string and
            // x.
            while (key.IndexOf('"') > -1)
            {
                i = key.IndexOf('"');
                j = key.IndexOf('"', i + 1);
                if (j > -1)
                {
                    queries.Add(key.Substring(i + 1, j - i - 1).ToLower());
                    key = key.Substring(0, i) + key.Substring(j + 1);
                }
                else
                {
                    queries.Add(key.Substring(i + 1).ToLower());
                    key = key.Substring(0, i);
                }
            }

            // The split is on single spaces only, so two spaces in a row give an empty entry.
            string[] parts = key.Split(new char[] { ' ' });

            foreach (string part in parts)
            {
                queries.Add(part.ToLower());
            }

            return queries.ToArray();
        }

        /// <summary>
        /// Every key must match. Nodes tagged with a LibImage defer to its own Match. Other nodes
        /// need each key as a substring of their lowercased text, and the keys are already
        /// lowercase from Parse.
        /// </summary>
        private static bool Match(TreeNode tn, string[] keys)
        {
            LibImage image = tn.Tag as LibImage;

            string lowText = tn.Value.ToString().ToLower();
            foreach (string key in keys)
            {
                if (image != null)
                {
                    if (!image.Match(key))
                    {
                        return false;
                    }
                }
                else if (lowText.IndexOf(key) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        private static TreeNode Copy(TreeNode node, bool includeChildren)
        {
            if (node == null) { return null; }
            TreeNode copy = new TreeNode(node.Value);
            copy.Image = node.Image;
            // The new node takes the original's Image and Tag values by plain assignment.
            copy.Tag = node.Tag;
            copy.IsLeaf = node.IsLeaf;
            if (includeChildren && !node.IsLeaf)
            {
                copy.ChildNodes = Copy(node.ChildNodes);
            }
            return copy;
        }
        private static TreeNodeCollection Copy(TreeNodeCollection nodes)
        {
            // An empty child collection becomes null, so a copied folder with no children ends up
            // with null ChildNodes.
            if (nodes == null || nodes.Count == 0) { return null; }
            TreeNodeCollection copy = new TreeNodeCollection();
            foreach (TreeNode node in nodes)
            {
                copy.Add(Copy(node, true));
            }
            return copy;
        }

        /// <summary>
        /// Each dictionary key is a path whose directory decides where the image goes. The whole
        /// directory is first looked up in Strings.Graphics. Then each segment is translated: the
        /// first one through GraphicCategories, falling back to Graphics, and later ones through
        /// Graphics only. Folder nodes are reused when FindByValue finds one with the same
        /// translated name, so images sharing a directory land under one node. Images appear in the
        /// order the dictionary enumerates them.
        /// </summary>
        public static TreeNodeCollection GetModel(Dictionary<string, LibImage> images)
        {
            TreeNodeCollection rootNodes = new TreeNodeCollection();

            foreach (string key in images.Keys)
            {
                LibImage image = images[key];
                string dir = Path.GetDirectoryName(key);

                if (Strings.Graphics.ContainsKey(dir))
                {
                    dir = Strings.Graphics[dir];
                }

                // Both separator kinds are accepted, so a translated directory may use either
                // slash.
                string[] categories = dir.Split(new char[] { '\\', '/' });
                for (int i = 0; i < categories.Length; i++)
                {
                    if (i == 0 && Strings.GraphicCategories.ContainsKey(categories[i]))
                    {
                        categories[i] = Strings.GraphicCategories[categories[i]];
                    }
                    else if (Strings.Graphics.ContainsKey(categories[i]))
                    {
                        categories[i] = Strings.Graphics[categories[i]];
                    }
                }

                TreeNodeCollection parentNodes = rootNodes;
                for (int d = 0; d < categories.Length; d++)
                {
                    TreeNode dirNode = parentNodes.FindByValue(categories[d]);
                    if (dirNode == null)
                    {
                        dirNode = new TreeNode(categories[d]);
                        dirNode.Image = Folder;
                        // New nodes are attached by setting ParentCollection rather than by
                        // calling Add on the collection.
                        dirNode.ParentCollection = parentNodes;
                        dirNode.IsLeaf = false;
                    }
                    parentNodes = dirNode.ChildNodes;
                }

                TreeNode imageNode = new TreeNode(image.FriendlyName);
                imageNode.Tag = image;
                imageNode.Image = image.GetMinimage();
                imageNode.ParentCollection = parentNodes;
            }

            return rootNodes;
        }

        private static Image Folder
        {
            get
            {
                if (folder == null)
                {
                    // This GetManifestResourceStream overload scopes the resource name to
                    // ImageGallery's namespace. The icon is disposed after conversion, and only
                    // the bitmap is cached.
                    using (System.IO.Stream stream = typeof(ImageGallery).Assembly.GetManifestResourceStream(typeof(ImageGallery), "openfolder.ico"))
                    {
                        using (System.Drawing.Icon icon = new System.Drawing.Icon(stream, 16, 16))
                        {
                            folder = icon.ToBitmap();
                        }
                    }
                }
                return folder;
            }
        }
    }
}
