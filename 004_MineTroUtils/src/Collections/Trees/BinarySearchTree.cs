using System;
using System.Collections.Generic;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// A binary search tree. 
    /// Invariants:
    /// - nodes left are smaller, nodes right are larger
    /// - no duplicated keys (though it's ok to have different identical objects)
    /// </summary>
    /// <remarks>
    /// This class also implements an IList although it's "random access" complexity
    /// is not O(1) but O(log n) -- what is true for every (in order) enumerator.
    /// </remarks>
    class BinarySearchTree<T> : IList<T>
    {
        /// <summary>
        /// Holds the comparison, the node count and the first (root) node.
        /// </summary>
        TreeRoot<T> root;

        public BinarySearchTree()
            : this((TreeRoot<T>)null)
        {
        }

        public BinarySearchTree(Comparison<T> cmp)
            : this(new TreeRoot<T>(cmp))
        {
        }

        public BinarySearchTree(TreeRoot<T> aRoot)
        {
            if (aRoot == null)
                aRoot = new TreeRoot<T>(null);
            this.root = aRoot;
        }

        public virtual TreeRoot<T> Root
        {
            get { return root; }
        }

        public Node<T> First
        {
            get
            {
                var root_node = root.FirstNode;
                if (root_node == null)
                    return null;
                return root_node.LeftMost;
            }
        }

        public Node<T> Last
        {
            get
            {
                var root_node = root.FirstNode;
                if (root_node == null)
                    return null;
                return root_node.RightMost;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as BinarySearchTree<T>;
            if (other == null)
                return false;

            return root.Equals(other.root);
        }

        public override int GetHashCode()
        {
            return root.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, root);
        }

        /// <summary>
        /// Returns the node whose key compares equal to key, or null.
        /// </summary>
        public Node<T> this[T key]
        {
            get
            {
                Node<T> node;
                if (Find(key, out node) == 0)
                    return node;
                return null;
            }
        }


        public virtual void Add(params T[] items)
        {
            foreach (T item in items)
                Insert(item);
        }

        /// <summary>
        /// Create an array with all items. The items are given in the same order as
        /// the enumerator does.
        /// </summary>
        /// <returns></returns>
        public T[] ToArray()
        {
            int i = 0;
            T[] lst = new T[Count];
            foreach (T item in this)
            {
                lst[i++] = item;
            }
            return lst;
        }

        /// <summary>
        /// Weight is read as the number of nodes in the subtree rooted at n. A missing subtree
        /// counts as 0.
        /// </summary>
        protected int NodeWeight(Node<T> n)
        {
            if (n == null)
                return 0;
            return n.Weight;
        }

        /// <summary>
        /// A missing node may only get a weight of zero or less. A positive weight there means the
        /// counts are out of step.
        /// </summary>
        protected void SetWeight(Node<T> n, int w)
        {
            if (n == null)
            {
                if (w > 0)
                    throw new SystemException("corrupted");
                return;
            }
            n.Weight = w;
        }

        /// <summary>
        /// Add a number to the "weight" property of the nodes up to the root.
        /// </summary>
        /// <param name="bottom">given node is changed as well</param>
        /// <param name="num"></param>
        protected void AddHierarchyWeight(Node<T> bottom, int num)
        {
            while (bottom != null)
            {
                bottom.Weight += num;
                bottom = bottom.Parent;
            }
        }

        /// <summary>
        /// Set the pointer of the new node properly and make 
        /// the parent appropriately point to the node.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="way"></param>
        /// <param name="node"></param>
        /// <remarks>
        /// If a node is given which is somewhere within a tree,
        /// number of inconsistencies will arise. It won't break
        /// down anyway.
        /// </remarks>
        protected void SetNode(Node<T> p, NodePointer way, Node<T> node)
        {
            // The Parent way makes node the tree's first node, and p must then be null. Any other
            // value of way is treated as Left.
            switch(way)
            {
                case (NodePointer.Parent):
                    if(p!=null)
                        throw new InvalidOperationException();
                    if (node != null)
                    {
                        node.Parent = null;
                        node.Gender = NodePointer.Parent;
                    }
                    Root.FirstNode = node;
                    return;
                case (NodePointer.Left):
                default:
                    p.Left = node;
                    break;
                case (NodePointer.Right):
                    p.Right = node;
                    break;
            }
            if (node != null)
            {
                node.Gender = way;
                node.Parent = p;
            }
        }

        public Node<T> Insert(T item)
        {
            bool replaced;
            return InsertNode(item, out replaced);
        }

        /// <summary>
        /// An empty tree gets the item as its first node. Otherwise, an item that compares equal
        /// but is not object.Equals to a node is steered right. Distinct objects with equal keys
        /// therefore coexist. Only an Equals match replaces the value in place, leaving Count
        /// unchanged and setting replaced to true.
        /// </summary>
        protected virtual Node<T> InsertNode(T item, out bool replaced)
        {
            replaced = false;
            Node<T> result;

            var node = root.FirstNode;
            if (node == null)
            {
                //insert on first position						
                result = Root.CreateNode(item);
                SetNode(null, NodePointer.Parent, result);
                ++root.Count;
                return result;
            }

            int cmp = TreeFind(true,
                delegate(T a, T b) { return root.Compare(a, b); }, item,
                out node);
            if (cmp != 0)
            {
                result = Root.CreateNode(item);
                //insert new node							
                if (cmp < 0)
                {
                    //left
                    SetNode(node, NodePointer.Left, result);
                    ++root.Count;
                    // Weights are raised from the parent upward. The new node's own weight comes
                    // from CreateNode.
                    AddHierarchyWeight(node, +1);
                }
                else
                {
                    //right
                    SetNode(node, NodePointer.Right, result);
                    ++root.Count;
                    AddHierarchyWeight(node, +1);
                }
                return result;
            }
            else
            {
                replaced = true;
                //replace an existing node              
                node.Value = item;
                return node;
            }
        }

        /// <summary>
        /// The search lands on some node with an equal key. The walk goes back to the first node of
        /// that run of equal keys, then follows RightValue while keys still compare equal, until it
        /// reaches the object.Equals match.
        /// </summary>
        public bool Remove(T item)
        {
            Node<T> node;
            if (this.Find(item, out node) == 0 && node != null)
            {
                while (node.LeftValue != null && Root.Compare(node.LeftValue.Value, item) == 0)
                    node = node.LeftValue;
                while (!object.Equals(item, node.Value))
                {
                    node = node.RightValue;
                    if (node == null || Root.Compare(node.Value, item) != 0)
                        return false;
                }
                RemoveNode(node);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With two children, the value of LeftValue is copied into this node and that node is
        /// removed instead. Outside references to this node will then see a different value.
        /// </summary>
        protected void RemoveNode(Node<T> node)
        {
            if (node == null)
                return;

            if (node.HasLeft && node.HasRight)
            {
                var node2 = node.LeftValue;
                //but we cannot change the node
                node.Value = node2.Value;
                node = node2;
            }

            RemoveNodeImpl(node);
            node.Clear();
            --root.Count;
        }

        /// <summary>
        /// Override this one to change the replacement strategy. This function
        /// has to account for the weight and update the subtree.
        /// </summary>
        /// <param name="node"></param>
        protected virtual Node<T> RemoveNodeImpl(Node<T> node)
        {
            Node<T> newNode = node.Right;
            if (newNode == null)
                newNode = node.Left;

            SetNode(node.Parent, node.Gender, newNode);
            AddHierarchyWeight(node.Parent, -1);
            return newNode;
        }

        public int Find(T item, out Node<T> node)
        {
            return Find(delegate(T a, T b) { return root.Compare(a, b); }, item, out node);
        }

        public virtual int Find<K>(Comparison<K, T> cmp, K key, out Node<T> node)
        {
            return TreeFind<K>(false, cmp, key, out node);
        }

        /// <summary>
        /// Returns 0 with node set to the match. Otherwise it returns the sign of the last
        /// comparison, with node set to the leaf where the key would attach. An empty tree returns
        /// 0 with node null, which is why callers also test for null.
        /// </summary>
        int TreeFind<K>(bool inserting, Comparison<K, T> cmp, K key, out Node<T> node)
        {
            node = Root.FirstNode;
            while (node != null)
            {
                int c = cmp(key, node.Value);

                // While inserting, equal-key but non-equal objects count as larger, so they go
                // right.
                if (inserting && c == 0 && !object.Equals(key, node.Value))
                    ++c;
                if (c == 0)
                {
                    //found
                    return 0;
                }
                else
                {
                    Node<T> n2 = (c < 0) ? node.Left : node.Right;
                    if (n2 == null)
                        return c;
                    node = n2;
                }
            }
            return 0;
        }

        public bool Contains(T item)
        {
            Node<T> n;
            return Find(item, out n) == 0 && n != null;
        }

        public T this[int index]
        {
            get
            {
                Node<T> n = NodeAt(index);
                return n.Value;
            }
        }

        /// <summary>
        /// Find the node using the index.
        /// Complexity O(log n).
        /// </summary>
        /// <param name="index">zero based index</param>
        /// <returns>The node at the given index.</returns>
        /// <remarks>
        /// the node number of the current subtree is
        ///  ch = 1 + nd.LeftChildCount + nd.RightChildCount
        /// note also this:
        ///  lf=nd.LeftChildCount, 
        ///  rt = nd.RightChildCount
        ///  => ch-1-lf = rt
        ///
        /// so the index of the current node is rt if we are right to it and
        /// 1+lf if we are left
        /// </remarks>
        public virtual Node<T> NodeAt(int index)
        {
            // Example: if the left subtree weighs 3, index 3 is this node, and index 5 continues
            // right with index 5 - 4 = 1.
            if(index<0 || index>=Count)
                throw new ArgumentOutOfRangeException();
            var n = Root.FirstNode;
            while (n != null)
            {
                int lf = NodeWeight(n.Left);
                if (index < lf)
                {
                    n = n.Left;
                }
                else if (index == lf)
                {
                    return n;
                }
                else
                {
                    index = index - (1+lf);
                    n = n.Right;
                }
            }
            throw new SystemException("corrupted");
        }

        public int IndexOf(T item)
        {
            Node<T> n;
            if (Find(item, out n) != 0 || n == null)
                return -1;
            return IndexOf(n);
        }

        /// <summary>
        /// Given node's index.
        /// Complexity: O(log n).
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public int IndexOf(Node<T> n)
        {
            if (n == null)
                return -1;
            // Starts from the left subtree count. Each step up from a right child adds the parent
            // plus its left subtree. Example: a node with a left weight of 1, which is the right
            // child of a root whose left weight is 2, has index 1 + 1 + 2 = 4. A climb that does
            // not end at the first node returns -1.
            int ind = NodeWeight(n.Left);
            for (var p = n.Parent; p != null; p = n.Parent)
            {
                if (n.Gender == NodePointer.Right)
                {
                    ind = ind + 1 + NodeWeight(p.Left);
                }
                n = p;
            }
            if (n.Equals(Root.FirstNode))
                return ind;
            return -1;
        }

        /// <summary>
        /// Positions are fixed by the ordering, so inserting or assigning by index is not
        /// supported.
        /// </summary>
        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            RemoveNode(NodeAt(index));
        }

        T IList<T>.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        public void Add(T item)
        {
            Insert(item);
        }

        public void Clear()
        {
            Root.Clear();
        }

        /// <summary>
        /// Copies in enumeration order starting at arrayIndex.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (T item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public int Count
        {
            get { return Root.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (Node<T> node in Root)
            {
                yield return node.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
