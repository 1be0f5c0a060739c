using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// Root class, which hold the complete set of Nodes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class TreeRoot<T> : IEnumerable<Node<T>>, IComparer<T>
    {
        System.Comparison<T> comparison;
        Node<T> firstNode;
        int count;

        /// Initializes a new instance of TreeRoot using the default Comparer.
        public TreeRoot()
        {
            // The setter replaces null with Comparer<T>.Default, so a comparison is always
            // present.
            this.Comparison = null;
        }

        /// Initializes a new instance of TreeRoot given a specific Comparison.
        /// <param name="cmp">The Comparison to use.</param>
        public TreeRoot(System.Comparison<T> cmp)
        {
            this.Comparison = cmp;
        }

        /// Gets the associated Comparison given this instance.
        public System.Comparison<T> Comparison
        {
            get { return this.comparison; }
            internal set
            {
                this.comparison = value;
                if (this.comparison == null)
                {
                    this.comparison = new System.Comparison<T>(Comparer<T>.Default.Compare);
                }
            }
        }

        /// Compares two values using the associated Comparison.
        public int Compare(T x, T y)
        {
            return this.comparison(x, y);
        }

        /// Gets or sets the root element of the tree.
        public Node<T> FirstNode
        {
            get { return firstNode; }
            internal set
            {
                this.firstNode = value;
                if (this.firstNode != null)
                {
                    // Setting FirstNode detaches it from any former parent, so the root has no
                    // parent.
                    this.firstNode.Parent = null;
                }
            }
        }

        public Node<T> CreateNode(T value)
        {
            return new Node<T>(value);
        }

        /// Clears the tree from any nodes.
        public void Clear()
        {
            // Drops the reference to the nodes; the nodes themselves are not walked or changed.
            count = 0;
            firstNode = null;
        }

        /// Gets the current count of the Tree.
        public int Count
        {
            get { return count; }
            internal set { count = value; }
        }

        /// Returns an enumerator that iterates through the tree by its elements.
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the tree by its nodes.
        /// </summary>
        public IEnumerator<Node<T>> GetEnumerator()
        {
            // In-order walk: starts at the leftmost node and follows RightValue, so items come in
            // ascending order by the comparison.
            Node<T> node = this.FirstNode;
            if (node != null)
                node = node.LeftMost;
            return GetEnumerable(node).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerable, in reverse order, of the values of the tree.
        /// </summary>
        public IEnumerable<Node<T>> Reversed
        {
            get
            {
                Node<T> node = this.FirstNode;
                if (node != null)
                    node = node.RightMost;
                // Starts at the rightmost node and follows LeftValue, so items come in descending
                // order.
                return TreeRoot<T>.GetReverseEnumerable(node);
            }
        }

        /// <summary>
        /// Returns an enumerable of the nodes starting on the value of a provided node.
        /// </summary>
        /// <param name="node">THe node of reference.</param>
        public static IEnumerable<Node<T>> GetEnumerable(Node<T> node)
        {
            // Enumeration is lazy. Changing the tree while enumerating affects the later steps.
            while (node != null)
            {
                yield return node;
                node = node.RightValue;
            }
        }

        /// <summary>
        /// Returns a reverse enumerable of the nodes finishing on the value of a provided node.
        /// </summary>
        /// <param name="node">THe node of reference.</param>
        public static IEnumerable<Node<T>> GetReverseEnumerable(Node<T> node)
        {
            while (node != null)
            {
                yield return node;
                node = node.LeftValue;
            }
        }
    }
}
