namespace MineTro.Utils.Collections.Trees
{
    /// <summary>
    /// Names a node's link: its parent, or its left or right child.
    /// </summary>
    internal enum NodePointer
    {
        Parent,
        Left,
        Right
    }
}
