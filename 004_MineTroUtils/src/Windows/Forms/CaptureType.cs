namespace MineTro.Utils.Windows.Forms
{
    /// <summary>
    /// Which area Screen.CaptureScreen takes.
    /// </summary>
    public enum CaptureType
    {
        PrimaryScreen,
        VirtualScreen,
        WorkingArea
    }
}
