using System;

namespace MineTro.Utils.Windows.Interop
{
    /// <summary>
    /// Operating system versions, as System.Environment.OSVersion.Version reports them.
    /// </summary>
    internal static class OS
    {
        internal static readonly Version WindowsXP = new Version(5, 1);
    }
}
