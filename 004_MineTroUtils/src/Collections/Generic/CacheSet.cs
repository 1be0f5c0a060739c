using System;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// (Experimental) Cache Set class.
    /// Collection of sorted unique items. Items are splayed while
    /// searching.
    /// </summary>
    /// <typeparam name="T">Type of item</typeparam>
    public class CacheSet<T> : TreeSet<T>
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CacheSet()
            : this(256, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxSize">Maximum nodes</param>
        public CacheSet(int maxSize)
            : this(maxSize, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comparer">Comparison method</param>
        public CacheSet(Comparison<T> comparer)
            : this(256, comparer)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comparer">Comparison method</param>
        public CacheSet(int maxSize, Comparison<T> comparer)
            : base(comparer)
        {
            // Assigned after base construction, because Tree exists only once CreateTree has run
            // in the base constructor.
            this.MaxSize = maxSize;
        }
        #endregion

        /// <summary>
        /// Called from the base constructor, before this class's constructor body runs.
        /// </summary>
        internal override Collections.Trees.BinarySearchTree<T> CreateTree(Comparison<T> cmp)
        {
            return new Trees.SplayTree<T>(cmp);
        }
        
        #region Public Properties

        /// <summary>
        /// Maximum Nodes this cache can hold.
        /// </summary>
        public int MaxSize
        {
            // The cast holds only because CreateTree here always returns a SplayTree.
            get { return ((Trees.SplayTree<T>)Tree).MaxSize; }
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                ((Trees.SplayTree<T>)Tree).MaxSize = value;
            }
        }

        #endregion
    }
}
