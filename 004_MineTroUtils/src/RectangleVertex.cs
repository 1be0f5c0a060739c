namespace MineTro.Utils
{
    /// <summary>
    /// The corners of a rectangle, clockwise from the top left.
    /// </summary>
    public enum RectangleVertex
    {
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }
}
