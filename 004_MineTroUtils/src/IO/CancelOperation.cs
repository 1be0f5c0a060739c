namespace MineTro.Utils.IO
{
    /// <summary>
    /// Asked between steps of a long operation; returning true stops it.
    /// </summary>
    public delegate bool CancelOperation();
}
