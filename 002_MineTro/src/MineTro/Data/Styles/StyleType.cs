namespace MineTro.Data.Styles
{
    /// <summary>
    /// What a style is made for: a map's background (a style with a map part), the shapes of
    /// branches and graphics, or lines.
    /// </summary>
    public enum StyleType
    {
        Background,
        Shape,
        Line
    }
}
