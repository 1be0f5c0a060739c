using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// (Experimental) Ordered Set class.
    /// Collection of ordered unique items.
    /// </summary>
    /// <typeparam name="T">Type of item</typeparam>
    public class OrderedSet<T> : TreeSet<T>
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public OrderedSet() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="items">Initial items</param>
        public OrderedSet(params T[] items)
            : base()
        {
            // Add goes through the set, so duplicate items collapse to the last one added.
            foreach (T i in items) this.Add(i);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="items">Initial items</param>
        public OrderedSet(IEnumerable<T> items)
            : base()
        {
            foreach (T i in items) this.Add(i);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comparer">Comparison method</param>
        public OrderedSet(Comparison<T> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comparer">Comparison method</param>
        public OrderedSet(Comparison<T> comparer, params T[] items)
            : base(comparer)
        {
            foreach (T i in items) this.Add(i);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comparer">Comparison method</param>
        public OrderedSet(Comparison<T> comparer, IEnumerable<T> items)
            : base(comparer)
        {
            foreach (T i in items) this.Add(i);
        }
        #endregion

        /// <summary>
        /// Called from the base constructor while the tree is built.
        /// </summary>
        internal override Collections.Trees.BinarySearchTree<T> CreateTree(Comparison<T> cmp)
        {
            return new Trees.RedBlackTree<T>(cmp);
        }
    }
}
