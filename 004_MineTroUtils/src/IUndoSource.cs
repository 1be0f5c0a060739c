namespace MineTro.Utils
{
    /// <summary>
    /// An object that records its changes in an UndoManager (null when it records none).
    /// </summary>
    public interface IUndoSource
    {
        UndoManager UndoManager { get; }
    }
}
