/*
 * Keeps the binary search tree balanced by the red-black rules. Insertion and removal first run
 * the base tree's logic, then recolor and rotate. Color true means red and false means black, and
 * ColorOf treats a null child as black. Each rotation recomputes the weights of the two nodes it
 * moves as 1 plus the weights of their children, so the weights stay equal to subtree sizes.
 */
using System.Diagnostics;

namespace MineTro.Utils.Collections.Trees
{
    class RedBlackTree<T> : BinarySearchTree<T>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RedBlackTree()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cmp">comparison to insert items into the tree</param>
        public RedBlackTree(System.Comparison<T> cmp)
            : this(new TreeRoot<T>(cmp))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="root">tree root</param>
        public RedBlackTree(TreeRoot<T> root)
            : base(root)
        {
        }

        #region Public Methods

        protected override Node<T> InsertNode(T item, out bool replaced)
        {
            Node<T> rv = base.InsertNode(item, out replaced);
            // A null result means nothing was inserted. A replaced item keeps its node and color,
            // so no fixup is needed.
            if (rv == null) return null;
            if (replaced) return rv;

            // A new node starts red, so no path's black count changes; the only possible violation
            // is red-red with its parent, which RedFixup repairs.
            rv.Color = true;
            RedFixup(rv);

            return rv;
        }

        protected override Node<T> RemoveNodeImpl(Node<T> node)
        {
            // Color, parent and side are read before the base removal, which reshapes the tree
            // around this node.
            bool color = node.Color;
            Node<T> parent = node.Parent;

            NodePointer gender = node.Gender;
            Node<T> x = base.RemoveNodeImpl(node);

            // Removing a red node leaves every path's black count intact. Only a black removal
            // needs BlackFixup, and parent and side are passed explicitly because x may be null.
            if (color == false)
            {
                // black balanced
                BlackFixup(x, gender, parent);
            }

            return x;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// balance RED-black tree for insertion
        /// </summary>
        protected void RedFixup(Node<T> x)
        {
            // Stops when x is the root or its parent is black; the root is then forced black.
            // Example: inserting 1, 2, 3 in order makes 3 a red outer child of red 2 with a null
            // uncle. The rotation at 1 lifts 2, 2 becomes black, and 1 and 3 become red.
            if (IsRoot(x) || !x.Parent.Color)
            {
                // the Tree is balanced.
                this.Root.FirstNode.Color = false;
            }
            else
            {
                Node<T> p = x.Parent;
                Node<T> g = p.Parent;
                NodePointer pDir = p.Gender;
                NodePointer rpd = Node<T>.OtherWay(pDir);

                Node<T> u = g[rpd];

                // With a red uncle, recoloring fixes this level but may create red-red at g, so
                // the check repeats two levels up.
                if (u != null && u.Color)
                {
                    // The uncle of x is red
                    g.Color = true;
                    u.Color = false;
                    p.Color = false;
                    RedFixup(g);
                }
                else
                {
                    // The uncle of x is black
                    if (x.Gender == rpd)
                    {
                        // x is the inner child. Rotating at p lifts x above p, and p, now the
                        // outer child, is handled by the recursive call.
                        Rotate(p, pDir);
                        RedFixup(p);
                    }
                    else
                    {
                        // Outer child: g's child on the pDir side (p) is lifted above g, then p is
                        // painted black and g red, which ends the fixup.
                        Rotate(g, rpd);
                        g.Color = true;
                        p.Color = false;
                    }
                }
            }
        }

        protected void BlackFixup(Node<T> x, NodePointer left, Node<T> parent)
        {
            // x carries one extra black, and left names the side x hangs on. A red x absorbs it by
            // turning black, as does the root. IsRoot(null) is true only for an empty tree.
            if (IsRoot(x) || ColorOf(x))
            {
                if (x != null)
                    x.Color = false;
            }
            else
            {
                NodePointer right = Node<T>.OtherWay(left);
                Node<T> w = parent[right];

                // The sibling must exist, because the sibling side has at least one more black
                // node than x's side.
                Debug.Assert(w != null);

                if (w.Color)
                {
                    // A red sibling is turned into a black one by recoloring and rotating toward
                    // x; the call then retries with the new sibling.
                    w.Color = false;
                    parent.Color = true;
                    Rotate(parent, left);
                    BlackFixup(x, left, parent);
                }
                else if (!ColorOf(w[left]) && !ColorOf(w[right]))
                {
                    // With both nephews black, the sibling turns red and the extra black moves up
                    // to the parent.
                    w.Color = true;
                    BlackFixup(parent, parent.Gender, parent.Parent);
                }
                else
                {
                    if (!ColorOf(w[right]))
                    {
                        // The far nephew is black, so the near one must be red. Rotating at w
                        // makes the red nephew the far one for the final case.
                        w[left].Color = false;
                        w.Color = true;
                        Rotate(w, right);
                        w = parent[right];
                    }
                    // The final rotation removes the extra black entirely, so no recursion
                    // follows.
                    w.Color = parent.Color;
                    parent.Color = false;
                    w[right].Color = false;
                    Rotate(parent, left);
                    Root.FirstNode.Color = false;
                }
            }
        }

        /// <summary>
        /// Does X is Root?
        /// </summary>
        private bool IsRoot(Node<T> x)
        {
            // This local hides the Root property, so the tree root is read through this.Root.
            Node<T> Root = this.Root.FirstNode;
            if (x == null) return Root == null;
            return x.Equals(Root);
        }

        /// <summary>
        /// What is color of node?(Be aware of null. null is black hole.)
        /// </summary>
        private bool ColorOf(Node<T> n)
        {
            if (n == null) return false;
            return n.Color;
        }

        /// <returns>The new parent</returns>
        private Node<T> Rotate(Node<T> x, NodePointer left)
        {
            // Lifts y, x's child on the right side, into x's place, moves y's left-side child
            // under x, and puts x under y. The weight of x is recomputed first because x is now
            // below y.
            NodePointer right = Node<T>.OtherWay(left);
            Node<T> y = x[right];
            SetNode(x, right, y[left]);
            SetNode(x.Parent, x.Gender, y);
            SetNode(y, left, x);
            SetWeight(x, 1 + NodeWeight(x.Right) + NodeWeight(x.Left));
            SetWeight(y, 1 + NodeWeight(y.Right) + NodeWeight(y.Left));
            return y;
        }

        #endregion
    }
}
