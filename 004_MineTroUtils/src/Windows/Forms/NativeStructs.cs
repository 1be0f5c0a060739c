using System;
using System.Runtime.InteropServices;

namespace MineTro.Utils.Windows.Forms
{
    /// <summary>
    /// Stores native structures.
    /// </summary>
    internal sealed class NativeStructs
    {
        private NativeStructs() { }

        /// <summary>
        /// The Win32 OVERLAPPED structure of asynchronous I/O.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct OVERLAPPED
        {
            internal UIntPtr Internal;
            internal UIntPtr InternalHigh;
            internal uint Offset;
            internal uint OffsetHigh;
            internal IntPtr hEvent;
        }
    }
}
