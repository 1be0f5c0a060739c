#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using MineTro.Utils.Collections.Trees;

#endregion

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Represents a collection of objects that is maintained in sorted order. 
    /// </summary>
    /// <typeparam name="T">The type of the elements in the set.</typeparam>
    public abstract class TreeSet<T> : IList<T>
    {
        #region Fields (2)

        /// <summary>
        /// All element storage, ordering and index lookups are delegated to this tree, which the
        /// derived class supplies through CreateTree.
        /// </summary>
        private BinarySearchTree<T> tree;
        private bool isReadonly = false;

        #endregion Fields

        #region Constructors (3)

        /// <summary>
        /// Constructs the SortedSet.
        /// </summary>
        internal TreeSet() : this(null) { }

        /// <summary>
        /// Constructs the SortedSet.
        /// </summary>
        internal TreeSet(Comparison<T> comparer)
        {
            // This calls an abstract member from the base constructor, so the derived CreateTree
            // runs before the derived constructor body and must not rely on derived fields being
            // set.
            this.tree = CreateTree(comparer);
        }

        #endregion Constructors

        #region Implementation of ITree

        /// <summary>
        /// Creates the tree.
        /// </summary>
        internal abstract BinarySearchTree<T> CreateTree(Comparison<T> cmp);

        /// <summary>
        /// Gets the tree used by this intance.
        /// </summary>
        /// <value>The tree.</value>
        internal BinarySearchTree<T> Tree
        {
            get { return this.tree; }
        }

        /// <summary>
        /// Gets the comparison function used to compare elements in this instance. 
        /// </summary>
        /// <returns>
        /// The <see cref="System.Comparison&lt;T&gt;"/> comparer.
        /// </returns>
        public Comparison<T> ElementComparison
        {
            // The comparison is read from the root node, so this and every overload that uses
            // Root.Compare depend on Root being non-null even when the set is empty.
            get { return this.tree.Root.Compare; }
        }

        #endregion

        #region Public Methods (17)

        /// <summary>
        /// Returns a readonly copy of this sorted set.
        /// </summary>
        /// <returns>
        /// A readonly copy of this sorted set.
        /// </returns>
        public TreeSet<T> AsReadonly()
        {
            // MemberwiseClone copies the tree reference, so the readonly copy shares storage with
            // this set and sees every later change made through the original.
            var rtn = (TreeSet<T>)MemberwiseClone();
            // Only the copy is flagged; the original stays writable, and the readonly check lives
            // in Add, Clear, Remove and RemoveAt only.
            rtn.isReadonly = true;
            return rtn;
        }

        /// <summary>
        /// Determines the index of a specific item.
        /// </summary>
        /// <param name="item">The item to locate in the list.</param>
        /// <returns>
        /// The index of <paramref name="item"/> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(T item)
        {
            return this.tree.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="ICollection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="ICollection{T}"/>.</param>
        void IList<T>.Insert(int index, T item)
        {
            // Positions are fixed by sort order, so inserting at a caller-chosen index would break
            // the ordering; the interface members stay hidden and throw.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sorted Set insertion.<br/>
        /// Inserts the object <paramref name="item"/> into the set.<br/>
        /// Duplicates are not allowed. The insert is completed  in O(nlgn).
        /// </summary>
        /// <param name="items">An object <paramref name="item"/> that is appended into the tree structure on the members.</param>
        public void Add(params T[] items)
        {
            // The cast selects the IEnumerable overload; without it the call would bind back to
            // this params overload and recurse.
            Add((IEnumerable<T>)items);
        }

        /// <summary>
        /// Insert the objects <paramref name="items"/> into the set.<br/>
        /// Duplicates are not allowed. The inserts are completed  in O(nlgn).
        /// </summary>
        /// <param name="items">An object <paramref name="item"/> that is appended into the tree structure on the members.</param>
        public void Add(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                // Each element goes through the single-item Add, so the readonly check applies to
                // every element, and items added before a throw stay in the set.
                Add(item);
            }
        }

        /// <summary>
        /// Copies the elements of the <see cref="ICollection{T}"/> to a new array.
        /// </summary>
        /// <returns>An array containing copies of the elements of the <see cref="ICollection{T}"/>.</returns>
        public T[] ToArray()
        {
            T[] result = new T[Count];

            int index = 0;
            // Enumeration is in sorted order, so the array comes out sorted; it relies on Count
            // matching the number of enumerated elements.
            foreach (T el in this)
            {
                result[index++] = el;
            }

            return result;
        }

        /// <summary>
        /// Finds the first index of an item matching the given comparer-argument combination or the next smaller element 
        /// followed by the given index.
        /// </summary>
        /// <typeparam name="K">The type of the argument.</typeparam>
        /// <param name="comparer">The comparer.</param>
        /// <param name="item">The item.</param>
        /// <returns>The first matching or the next smaller item index, or <code>-1</code>, 
        /// if the tree is empty or all elements are bigger than the argument item.</returns>
        public int FloorIndex<K>(Comparison<K, T> comparer, K item)
        {
            // The exception names "cmp" rather than the parameter name.
            if (comparer == null) throw new ArgumentNullException("cmp");

            if (this.Count == 0)
                return -1;

            // It depends whether there are elements left of the insertion code or not.
            // Thus, start with the index of the root node. 
            int insertCode;
            Node<T> node;
            {
                // Find reports through its sign where the item falls relative to the returned
                // node: negative means before it, zero a match, positive after it.
                insertCode = this.tree.Find(comparer, item, out node);
            }

            // For an item falling before the node, the floor is the element just before it; for an
            // item falling after it, the node itself is the floor. For example, with elements 10,
            // 20, 30, a search for 15 that ends on 20 with a negative code gives index 1 - 1 = 0.
            var result = this.tree.IndexOf(node);

            // A result of -1 is returned both for an empty set and when every element is greater
            // than the item.
            return (insertCode < 0) ? result - 1 : result;
        }

        /// <summary>
        /// Finds the last index of an item matching the given comparer-argument combination, or the next greater element followed
        /// by the given index.
        /// </summary>
        /// <typeparam name="K">The type of the argument.</typeparam>
        /// <param name="comparer">The comparer.</param>
        /// <param name="item">The item.</param>
        /// <returns>The last index of an item matching the given comparer-argument combination, or the next greater element followed
        /// by the given index, or <code>0</code> in case of an empty tree or a tree containing only smaller elements.</returns>
        public int CeilingIndex<K>(Comparison<K, T> comparer, K item)
        {
            if (comparer == null) throw new ArgumentNullException("cmp");

            // An empty set returns 0 instead of -1, which is the position at which the item would
            // be inserted.
            if (this.Count == 0)
                return 0;

            // It depends whether there are elements left of the insertion code or not.
            // Thus, start with the index of the root node. 
            int insertCode;
            Node<T> node;
            {
                // The same Find call as in FloorIndex, but here a negative code keeps the node's
                // index and a positive one moves to the next index.
                insertCode = this.tree.Find(comparer, item, out node);
            }

            var result = this.tree.IndexOf(node);

            // Item not found
            if (insertCode < 0)
                return result;
            // Item was at least falling into the tree structure => can be the next greater item
            if (insertCode > 0)
                return result + 1;

            // Closest match will be to the right, but we must be careful about duplicates
            // Search for last item matching the given criteria by looking to the right side of the tree
            while (node.RightValue != null && comparer(item, node.RightValue.Value) == 0)
                node = node.RightValue;

            // After walking right across equal elements, this is the index of the last match, so
            // duplicates resolve to their highest index.
            return this.tree.IndexOf(node);
        }

        /// <summary>
        /// Finds the first or next smaller element of item in the structure
        /// and returns the corresponding index. 
        /// </summary>
        /// <returns>The index of the (next smaller) element</returns>
        public int FloorIndex(T item)
        {
            // The set's own comparison is used as the key comparison, so the item is compared as
            // an element.
            return this.FloorIndex(this.tree.Root.Compare, item);
        }

        /// <summary>
        /// Finds the last or next greater element of item in the structure
        /// and returns the corresponding index. 
        /// </summary>
        /// <returns>The index of the last(or next greater) element</returns>
        public int CeilingIndex(T item)
        {
            return this.CeilingIndex(this.tree.Root.Compare, item);
        }

        /// <summary>
        /// Gets the matching from the given comparer-item combination.
        /// </summary>
        /// <typeparam name="K">The type of the item to compare.</typeparam>
        /// <param name="comparer">The comparer.</param>
        /// <param name="item">The item.</param>
        /// <returns>An <see cref="IEnumerator{T}"/> containing all elements matching.</returns>
        public IEnumerable<T> GetMatches<K>(Comparison<K, T> comparer, K item)
        {
            Node<T> node;

            // Only an exact match yields anything; when no element matches, the sequence is empty.
            int cmp = this.tree.Find(comparer, item, out node);

            // they are in the tree
            if (cmp == 0)
            {
                // Matches are yielded from the node Find returned towards higher elements, so this
                // yields every duplicate only when Find lands on the first of the equal run.
                yield return node.Value;

                // handle duplicates
                while ((node = node.RightValue) != null && comparer(item, node.Value) == 0)
                    yield return node.Value;
            }
        }

        /// <summary>
        /// Gets the matches from the given comparer-item combination.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>An <see cref="IEnumerator{T}"/> containing all elements matching.</returns>
        public IEnumerable<T> GetMatches(T item)
        {
            Node<T> node;

            int cmp = this.tree.Find(item, out node);

            if (cmp == 0)
            {
                yield return node.Value;

                // handle duplicates
                while ((node = node.RightValue) != null && this.tree.Root.Compare(item, node.Value) == 0)
                    yield return node.Value;
            }
        }

        /// <summary>
        /// Gets an enumerator running the elements in reversed order.
        /// </summary>
        /// <returns>An enumerator running eths elements in reversed order.</returns>
        public IEnumerable<T> ReversedEnumerable
        {
            get
            {
                // Reversal is done by the root node's enumerator, in descending order.
                foreach (var node in this.tree.Root.Reversed)
                    yield return node.Value;
            }
        }

        /// <summary>
        /// Returns an enumerator running from the specified element to the maximum.
        /// </summary>
        /// <param name="start">The start indicator.</param>
        /// <returns>The enumerator running from the specified element to the maximum.</returns>
        public IEnumerable<T> GetEnumerable(T start)
        {
            // find starting point
            Node<T> node;

            // Find's sign decides the start point: zero starts at the match, and negative starts
            // at the found node, which is already greater than start.
            int cmp = this.tree.Find(start, out node);

            // start iteration at next largest element if there is no element matching start
            if (cmp > 0)
                node = node.RightValue;

            // This walks successors up to the maximum; there is no upper bound here.
            while (node != null)
            {
                yield return node.Value;

                node = node.RightValue;
            }
        }

        /// <summary>
        /// Returns an enumerator running from the specified start to the specified end values (including both end points).
        /// </summary>
        /// <param name="start">The start value.</param>
        /// <param name="end">The end value.</param>
        /// <returns>The enumerator running from the specified start to the specified end values.</returns>
        public IEnumerable<T> GetEnumerable(T start, T end)
        {
            // loop until current element > end
            foreach (T item in this.GetEnumerable(start))
            {
                // Elements are sorted, so the first element above end stops the loop; both end
                // points are included.
                if (this.tree.Root.Compare(item, end) <= 0)
                    yield return item;
                else
                    break;
            }
        }

        /// <summary>
        /// Returns an enumerator running from the element at the specified index to the maximum.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <returns>The enumerator running from the element at the specified index to the maximum.</returns>
        public IEnumerable<T> GetEnumerableAt(int startIndex)
        {
            // return element at given index
            Node<T> node = this.tree.NodeAt(startIndex);

            // return node and move to the next node on the right side
            while (node != null)
            {
                // If NodeAt finds no node at the index, the sequence is empty.
                yield return node.Value;
                node = node.RightValue;
            }
        }

        /// <summary>
        /// Returns an enumerator running backwards from the specified element to the minimum.
        /// </summary>
        /// <param name="start">The start object.</param>
        /// <returns>An enumerator running backwards from the specified element to the minimum.</returns>
        public IEnumerable<T> GetReversedEnumerable(T start)
        {
            // find starting point
            Node<T> node;

            // A positive code means start is above the found node, which is therefore already the
            // next smaller element, so iteration starts there.
            int cmp = this.tree.Find(start, out node);

            // start iteration at the last of the elements matching start
            if (cmp == 0)
            {
                Node<T> right;
                // The walk moves right across equal elements so that descending iteration begins
                // with the last duplicate of start.
                while ((right = node.RightValue) != null && this.tree.Root.Compare(right.Value, start) == 0)
                    node = right;
            }

            // start iteration at next smaller element if there is no element matching start
            if (cmp < 0)
                node = node.LeftValue;

            // This walks predecessors down to the minimum.
            while (node != null)
            {
                yield return node.Value;

                node = node.LeftValue;
            }
        }

        /// <summary>
        /// Returns a reversed enumerator running from the specified start to the specified end point (including both end points).
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <returns>A reversed enumerator running from the specified start to the specified end point.</returns>
        public IEnumerable<T> GetReversedEnumerable(T start, T end)
        {
            foreach (T item in this.GetReversedEnumerable(start))
            {
                // Iteration runs downward, so the first element below end stops it; both end
                // points are included.
                if (this.tree.Root.Compare(item, end) >= 0)
                    yield return item;
                else
                    break;
            }
        }

        /// <summary>
        /// Returns an enumerator walking back from the specified index.
        /// Index 
        /// <code>i</code>
        /// returns the element at position 
        /// <code>startIndex - i</code> 
        /// therefore, 
        /// the first return value is the element at 
        /// <code>startIndex</code>,
        /// the second return value is the element at 
        /// <code>startIndex - 1</code>, 
        /// and so on.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <returns>The enumerator running backwards from the given index.</returns>
        public IEnumerable<T> GetReversedEnumerableAt(int startIndex)
        {
            // return element at given index
            Node<T> node = this.tree.NodeAt(startIndex);

            // return node and move to the next node on the left side
            while (node != null)
            {
                // The element at startIndex comes first, then startIndex - 1, down to index 0.
                yield return node.Value;
                node = node.LeftValue;
            }
        }

        /// <summary>
        /// Removes the <see cref="ICollection{T}"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="InvalidOperationException">The <see cref="ICollection{T}"/> is in readonly state.</exception>
        public void RemoveAt(int index)
        {
            // Readonly copies made by AsReadonly reject every mutation with
            // InvalidOperationException rather than NotSupportedException.
            if (isReadonly)
                throw new InvalidOperationException("set is readonly");

            this.tree.RemoveAt(index);
        }

        #endregion Public Methods

        #region Properties (15)

        /// <summary>
        /// Gets a value indicating whether this instance is readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return this.isReadonly; }
        }

        /// <summary>
        /// Gets or sets the <see cref="ISortedSet&lt;T&gt;"/> with the specified index.
        /// </summary>
        public T this[int index]
        {
            // Only a getter is public; the IList setter throws because assigning at an index could
            // break the sort order.
            get { return this.tree[index]; }
        }

        /// <summary>
        /// Gets or sets the <see cref="ISortedSet&lt;T&gt;"/> with the specified index.
        /// </summary>
        T IList<T>.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ICollection{T}"/>.
        /// </summary>
        public int Count
        {
            get { return this.tree.Count; }
        }

        #endregion Properties

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
        /// <exception cref="InvalidOperationException">The <see cref="ICollection{T}"/> is in readonly state.</exception>
        public void Add(T item)
        {
            if (isReadonly)
                throw new InvalidOperationException("set is readonly");

            // The tree decides how a duplicate is handled; the lookup methods here are written to
            // cope with runs of equal elements.
            this.tree.Add(item);
        }

        /// <summary>
        /// Clears the elements in the tree.
        /// </summary>
        public void Clear()
        {
            if (isReadonly)
                throw new InvalidOperationException("set is readonly");

            this.tree.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="ICollection{T}"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="ICollection{T}"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="ICollection{T}"/>; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            // Contains and CopyTo do not check the readonly flag, since neither changes the set.
            return tree.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="ICollection{T}"/> to an <see cref="Array"/>, 
        /// starting at a particular <see cref="Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="ICollection{T}"/>. 
        /// The <see cref="Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            tree.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> was successfully removed from the <see cref="ICollection{T}"/>; otherwise, false. 
        /// This method also returns false if <paramref name="item"/> is not found in the original <see cref="ICollection{T}"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">The <see cref="ICollection{T}"/> is in readonly state.</exception>
        public bool Remove(T item)
        {
            if (isReadonly)
                throw new InvalidOperationException("set is readonly");

            return tree.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return tree.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
