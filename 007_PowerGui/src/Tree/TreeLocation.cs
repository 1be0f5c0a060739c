/*
 * Pairs a tree node with a boolean flag and compares pairs by value: two locations are equal when
 * the flags match and both hold the very same node object, so == and hash-based collections treat
 * them alike.
 */
namespace PowerGui.Tree
{
    public class TreeLocation
    {
        public readonly TreeNode Node;
        public readonly bool Handle;

        public TreeLocation(TreeNode node, bool handle)
        {
            Node = node;
            Handle = handle;
        }

        public override bool Equals(object o)
        {
            TreeLocation tn = o as TreeLocation;
            if (tn == null)
                return false;
            return ((Handle == tn.Handle) && ReferenceEquals(Node, tn.Node));
        }

        public override int GetHashCode()
        {
            // A set flag XORs a fixed mask into the node's hash, so the two locations on one node
            // usually hash apart.
            int code = Handle ? 0x0f0f0f0f : 0;
            code ^= Node.GetHashCode();
            return code;
        }

        public static bool operator ==(TreeLocation tl1, TreeLocation tl2)
        {
            // ReferenceEquals is used because == here would call this operator again.
            if (ReferenceEquals(tl1, null))
                return ReferenceEquals(tl2, null);
            else if (ReferenceEquals(tl2, null))
                return false;
            else
                return ((tl1.Handle == tl2.Handle) && ReferenceEquals(tl1.Node, tl2.Node));
        }

        public static bool operator !=(TreeLocation tl1, TreeLocation tl2)
        {
            return !(tl1 == tl2);
        }
    }
}
