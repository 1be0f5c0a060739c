/*
 * Holds one node of a binary tree: a value, links to left child, right child and parent, a side
 * marker (Gender), a bool color and a weight that starts at 1. The indexer reads or sets any of
 * the three links by NodePointer. The navigation helpers only follow those links: Fall walks one
 * way to its end, Neighbor finds the in-order neighbor on either side, and Sibling reads the
 * parent's other child. Nothing here derives Gender from the links. Whoever links nodes must set
 * it to the side the node takes under its parent, because Sibling and Neighbor depend on it.
 */
namespace MineTro.Utils.Collections.Trees
{
    using System;

    internal class Node<T>
    {
        #region " Attributs "
        private Node<T> left;
        private Node<T> right;
        private Node<T> parent;
        private NodePointer gender;
        private bool color;
        /// <summary>
        /// Starts at 1 for a new node and changes only through the Weight setter.
        /// </summary>
        private int weight = 1;
        private T _value;
        #endregion
 
        public Node() { }

        public Node(T item)
        {
            this._value = item;
        }

        public T Value
        {
            get
            {
                return this._value;
            }

            internal set
            {
                this._value = value;
            }
        }

        /// <summary>
        /// Any NodePointer other than Left or Right, Parent included, tests the parent link.
        /// </summary>
        internal bool HasNode(NodePointer way)
        {
            switch (way)
            {
                case NodePointer.Left: return left != null;
                case NodePointer.Parent: return parent != null;
                case NodePointer.Right: return right != null;
            }
            return parent != null;
        }

        /// <summary>
        /// Any value besides Left and Right addresses the parent link. Setting a child here does
        /// not update that child's Parent or Gender, so those must be set separately.
        /// </summary>
        internal Node<T> this[NodePointer way]
        {
            get
            {
                switch (way)
                {
                    case NodePointer.Left: return this.left;
                    case NodePointer.Parent: return this.parent;
                    case NodePointer.Right: return this.right;
                }
                return this.parent;
            }

            set
            {
                switch (way)
                {
                    case NodePointer.Left: this.left = value; break;
                    case NodePointer.Right: this.right = value; break;
                    case NodePointer.Parent:
                    default: this.parent = value; break;
                }
            }
        }
 
        internal int Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        internal bool Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        public NodePointer Gender
        {
            get { return this.gender; }

            internal set { this.gender = value; }
        }

        public void Clear()
        {
        }

        #region " Méthodes "
        #region " Gestion des pointeurs "
        internal bool HasParent { get { return this.parent != null; } }

        public Node<T> Parent
        {
            get { return this.parent; }
            internal set { this.parent = value; }
        }

        internal bool HasLeft { get { return this.left != null; } }

        public Node<T> Left
        {
            get { return this.left; }
            internal set { this.left = value; }
        }

        internal bool HasRight { get { return this.right != null; } }

        public Node<T> Right
        {
            get { return this.right; }
            internal set { this.right = value; }
        }

        public Node<T> RightMost { get { return Fall(NodePointer.Right); } }

        public Node<T> LeftMost { get { return Fall(NodePointer.Left); } }

        public Node<T> TopLevel { get { return Fall(NodePointer.Parent); } }

        /// <summary>
        /// Returns the node itself when there is no link in that direction. With Parent it climbs
        /// to the root. With Left or Right it follows only that side down to its last node.
        /// </summary>
        internal Node<T> Fall(NodePointer way)
        {
            Node<T> result = this;
            switch (way)
            {
                case NodePointer.Left:
                    Node<T> left = this.left;
                    while (left != null)
                    {
                        result = left;
                        left = result.left;
                    }
                    break; ;

                case NodePointer.Right:
                    Node<T> right = this.right;
                    while (right != null)
                    {
                        result = right;
                        right = result.right;
                    }
                    break;

                case NodePointer.Parent:
                default:
                    Node<T> parent = this.parent;
                    while (parent != null)
                    {
                        result = parent;
                        parent = result.parent;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Null at the root. The setter throws at the root and otherwise replaces the parent's
        /// child on the side opposite this node's Gender.
        /// </summary>
        public Node<T> Sibling
        {
            get { return (Parent == null) ? null : Parent[OtherWay(Gender)]; }

            set
            {
                if (!HasParent) throw new InvalidOperationException();

                Parent[OtherWay(Gender)] = value;
            }
        }

        public Node<T> LeftValue { get { return Neighbor(NodePointer.Left); } }

        public Node<T> RightValue { get { return Neighbor(NodePointer.Right); } }

        /// <summary>
        /// For Right with a right child, the result is the leftmost node of that subtree. Without
        /// one, it climbs past ancestors reached from their right side and returns the parent of
        /// the first node that is not. Example: in a tree 2 with children 1 and 3, Neighbor(Right)
        /// of 1 finds no right child, 1 is a left child, so it returns 2.
        /// </summary>
        internal Node<T> Neighbor(NodePointer way)
        {
            if (way == NodePointer.Parent)
            {
                return this.Parent;
            }

            Node<T> node = this[way];
            if (node != null)
            {
                return node.Fall(OtherWay(way));
            }

            node = this;
            while (node.Gender == way)
            {
                node = node.Parent;
            }
            return node.Parent;
        }

        /// <summary>
        /// Parent maps to itself; only Left and Right are swapped.
        /// </summary>
        internal static NodePointer OtherWay(NodePointer np)
        {
            switch (np)
            {
                case NodePointer.Left: return NodePointer.Right;
                case NodePointer.Right: return NodePointer.Left;
            }
            return np;
        }
        #endregion
        #endregion
    }
}
