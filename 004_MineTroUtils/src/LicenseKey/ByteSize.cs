namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// Width of an integer field, in bytes.
    /// </summary>
    public enum ByteSize
    {
        Int8 = 1,
        Int16 = 2,
        Int32 = 4
    }
}
