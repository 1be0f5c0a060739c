namespace MineTro.Utils.Win32
{
    /// <summary>
    /// nCmdShow values of ShowWindow.
    /// </summary>
    public enum WindowShowStyle
    {
        ShowNoActivate = 4
    }
}
