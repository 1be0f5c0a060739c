#region Using Directives

using System;
using System.Runtime.ConstrainedExecution;
using System.Security;

#endregion

namespace MineTro.Utils.Windows.Forms {
	/// <summary>
    /// Stores native delegates.
	/// </summary>
    internal sealed class NativeDelegates {

        #region Construction

        /// <summary>
        /// Initializes an instance of <see cref="NativeDelegates"/>.
        /// </summary>
        private NativeDelegates() { }

        #endregion

        /// <summary>
        /// Delegate for specifying an overlapped I/O completion routine.
        /// </summary>
        internal delegate void OVERLAPPED_COMPLETION_ROUTINE(UInt32 dwErrorCode, UInt32 dwNumberOfBytesTransferred, ref NativeStructs.OVERLAPPED lpOverlapped);
    }
}
