namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// The ranges of hue, saturation and value: 0..360 degrees with 0..100 percent, or 0..255 each.
    /// </summary>
    public enum HsvScalingMode
    {
        H360_S100_V100,
        H255_S255_V255
    }
}
