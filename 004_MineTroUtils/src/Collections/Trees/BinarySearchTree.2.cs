using System;

namespace MineTro.Utils.Collections.Trees
{
    partial class BinarySearchTree<T>
    {
        /// <summary>
        /// An item that compares equal replaces the stored one in place, so the set never holds
        /// duplicates.
        /// </summary>
        protected override Node<T> InsertNode(T item, out bool replaced)
        {
            replaced = false;
            if (Root.FirstNode == null)
            {
                // The tree is EMPTY

                Node<T> rv = Root.Create(item);
                Root.FirstNode = rv;
                Root.LastNode = rv;
                return rv;
            }
            else
            {
                Node<T> spot;
                int c = Root.CompareItem(item, Root.FirstNode, out spot);
                if (c == 0)
                {
                    ReplaceItem(spot, item);
                    replaced = true;
                    return spot;
                }
                else
                {
                    Node<T> inserted = Root.Create(item);
                    inserted.Parent = spot;
                    // Only a left insertion can create a new minimum, and only a right one a new
                    // maximum.
                    if (c < 0)
                    {
                        spot.Left = inserted;
                        if (spot.Equals(Root.FirstNode))
                        {
                            Root.FirstNode = inserted;
                        }
                    }
                    else
                    {
                        spot.Right = inserted;
                        if (spot.Equals(Root.LastNode))
                        {
                            Root.LastNode = inserted;
                        }
                    }
                    // Weights are updated before the subclass hook, so subclasses rotate over
                    // correct subtree sizes.
                    IncrementWeight(inserted);
                    OnInsertingNode(inserted);
                    return inserted;
                }
            }
        }

        /// <summary>
        /// Remove the specified node from the binary search tree.
        /// </summary>
        /// <param name="node">the node</param>
        /// <returns>the child node that replaced the removed node</returns>
        protected override Node<T> RemoveNodeImpl(Node<T> node)
        {
            // convert to the leaf
            while (!node.IsLeaf)
            {
                // trade places
                Node<T> next = node.HasLeft ?
                    PrecedingNodeOf(node) : SucceedingNodeOf(node);
                ReplaceItem(node, next.Item);
                node = next;
            }

            // remove the child
            Node<T> parent = node.Parent;
            if (parent != null) parent.SetTo(node.Gender, null);
            node.Parent = null;
            IncrementWeight(node, -1);
            OnRemovingNode(node);

            // Always returns null, because the detached node is a leaf. RedBlackTree's fixup
            // therefore starts from null.
            return null;
        }
    }
}
