namespace MineTro.Wpf
{
    /// <summary>
    /// The parameter of the ChangeViewMode command: editing view or full-screen presentation.
    /// </summary>
    public enum ViewMode
    {
        Normal,
        Presentation
    }
}
