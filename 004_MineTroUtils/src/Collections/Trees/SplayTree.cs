/*
 * A binary search tree that splays each inserted, found or indexed node to the root. Its size is
 * capped at MaxSize by evicting nodes from its lower levels. Splaying keeps recently used nodes
 * near the root, and DeepNode chooses victims from the deepest level its bounded breadth-first
 * scan reaches.
 */
using System;

namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// Tree with splaying
    /// </summary>
    class SplayTree<T> : BinarySearchTree<T>
    {
        /// <summary>
        /// Default cap of 256; the setter rejects anything below 8.
        /// </summary>
        private int maxSize = 256;

        /// <summary>
        /// Constructor
        /// </summary>
        public SplayTree()
            : base()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public SplayTree(Comparison<T> cmp)
            : this(new TreeRoot<T>(cmp))
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public SplayTree(TreeRoot<T> root)
            : base(root)
        { }

        #region Public Methods

        public int MaxSize
        {
            get { return maxSize; }
            set
            {
                // Lowering the limit evicts nodes immediately until Count fits.
                if (value < 8)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                maxSize = value;
                while (Count > maxSize)
                {
                    RemoveNode(DeepNode());
                }
            }
        }

        protected override Node<T> InsertNode(T item, out bool replaced)
        {
            Node<T> rv = base.InsertNode(item, out replaced);
            // The node is splayed even when the item replaced an existing one. With more than 8
            // nodes a level below the root exists, so the new root is not the node evicted.
            Splay(rv);
            while (Count > MaxSize)
            {
                RemoveNode(DeepNode());
            }
            return rv;
        }

        public override int Find<K>(
            MineTro.Utils.Collections.Generic.Comparison<K, T> cmp, K key, out Node<T> node)
        {
            int rv = base.Find(cmp, key, out node);
            // The node may be null when nothing was found; Splay then does nothing.
            Splay(node);
            return rv;
        }

        public override Node<T> NodeAt(int index)
        {
            Node<T> result = base.NodeAt(index);
            Splay(result);
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// self rotation
        /// </summary>
        private void Rotate(Node<T> node)
        {
            Node<T> parent = node.Parent;
            if (parent == null) return;
            NodePointer gender = node.Gender;
            NodePointer ng = Node<T>.OtherWay(gender);

            // The node's inner child goes to the parent, the node takes the parent's place under
            // the grandparent, and the parent becomes the node's child. The parent's weight is
            // recomputed first because it is now below the node.
            SetNode(parent, gender, node[ng]);
            SetNode(parent.Parent, parent.Gender, node);
            SetNode(node, ng, parent);
            SetWeight(parent, 1 + NodeWeight(parent.Right) + NodeWeight(parent.Left));
            SetWeight(node, 1 + NodeWeight(node.Right) + NodeWeight(node.Left));
        }

        public void Splay(Node<T> node)
        {
            if (node == null)
            {
                return;
            }

            // Repeats until node has no parent, that is, until it is the root.
            for (Node<T> parent = node.Parent; parent != null; parent = node.Parent)
            {
                // When node and parent sit on the same side, the parent rotates first and then the
                // node. Otherwise, when a grandparent exists, the node rotates twice. When the
                // parent is the root and the sides differ, a single rotation is done.
                if (parent.Gender == node.Gender)
                { // zigzig
                    Rotate(parent);
                }
                else if (parent.HasParent)
                { // zigzag
                    Rotate(node);
                }
                Rotate(node);
            }
        }

        public Node<T> DeepNode()
        {
            return DeepNode(6);
        }

        /// <summary>
        /// Scans level by level, keeping at most numPath nodes per level, so wide levels are
        /// truncated. Example: a root with children A and B, where A has child C, goes [root] →
        /// [A,B] → [C] → empty, and C is returned.
        /// </summary>
        public Node<T> DeepNode(int numPath)
        {
            Node<T>[] n1 = new Node<T>[numPath];
            Node<T>[] n2 = new Node<T>[numPath];
            Node<T>[] swapTemp;
            Node<T> i = Root.FirstNode;
            if (i == null)
            {
                return null;
            }

            n1[0] = i;
            int n;
            // j is the size of the level just collected; the loop ends when the next level is
            // empty, which leaves the last non-empty level in n2.
            for (int j = 1; j > 0; j = n)
            {
                swapTemp = n1;
                n1 = n2;
                n2 = swapTemp;

                int k;
                for (k = n = 0; k < j && n < numPath; k++)
                {
                    if (n2[k].HasLeft) n1[n++] = n2[k].Left;
                    if (n < numPath && n2[k].HasRight) n1[n++] = n2[k].Right;
                }
            }

            return n2[0];
        }

        #endregion
    }
}
