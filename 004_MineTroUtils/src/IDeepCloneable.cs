namespace MineTro.Utils
{
    /// <summary>
    /// An object that clones itself, deep or shallow.
    /// </summary>
    public interface IDeepCloneable
    {
        object Clone(bool deep);
    }
}
