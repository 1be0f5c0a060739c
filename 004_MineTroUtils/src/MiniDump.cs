/*
 * Writes a Windows minidump of the current process to a file through dbghelp's MiniDumpWriteDump.
 * Overloads without a dump type use MiniDumpNormal, and every overload funnels into the
 * three-argument Write. That Write creates or overwrites the file and passes its handle to the
 * native call. If the call fails, it throws a Win32Exception carrying the last error code.
 */
using System;
using System.Diagnostics;
using System.Security;

namespace MineTro.Utils
{
    [SuppressUnmanagedCodeSecurity]
    public class MiniDump
    {
        /// <summary>
        /// These are bit flags and may be combined. All is the OR of every listed flag: 1+2+…+1024
        /// = 2047.
        /// </summary>
        [Flags]
        public enum MINIDUMP_TYPE
        {
            MiniDumpNormal = 0,
            MiniDumpWithDataSegs = 1,
            MiniDumpWithFullMemory = 2,
            MiniDumpWithHandleData = 4,
            MiniDumpFilterMemory = 8,
            MiniDumpScanMemory = 16,
            MiniDumpWithUnloadedModules = 32,
            MiniDumpWithIndirectlyReferencedMemory = 64,
            MiniDumpFilterModulePaths = 128,
            MiniDumpWithProcessThreadData = 256,
            MiniDumpWithPrivateReadWriteMemory = 512,
            MiniDumpWithoutOptionalData = 1024,
            All = 2047
        }

        /// <summary>
        /// SetLastError is set so that Marshal.GetLastWin32Error reports this call's failure code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("dbghelp", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError = true)]
        private static extern bool MiniDumpWriteDump(
           IntPtr hProcess, int processId,
           IntPtr hFile, MINIDUMP_TYPE dumpType,
           IntPtr exceptionParam, IntPtr userStream, IntPtr callback);

        /// <summary>
        /// Passes zero for the exception information, user stream and callback pointers.
        /// </summary>
        private static bool MiniDumpWriteDump(IntPtr hProcess, int processId, IntPtr hFile, MINIDUMP_TYPE dumpType, IntPtr exInfo)
        {
            return MiniDumpWriteDump(hProcess, processId, hFile, dumpType, exInfo, IntPtr.Zero, IntPtr.Zero);
        }

        public static void Write(string filename)
        {
            Write(filename, MINIDUMP_TYPE.MiniDumpNormal, null);
        }

        public static void Write(string filename, Exception ex)
        {
            Write(filename, MINIDUMP_TYPE.MiniDumpNormal, ex);
        }

        public static void Write(string filename, MINIDUMP_TYPE dumpType)
        {
            Write(filename, dumpType, null);
        }

        /// <summary>
        /// <![CDATA[
        /// public static void ExceptionHandler(object sender, UnhandledExceptionEventArgs args){
        ///   Exception ex = (Exception)args.ExceptionObject;
        ///   MiniDump.Write("CrashReport.dmp", ex);
        /// }
        /// ]]>
        /// </summary>
        public static void Write(string filename, MINIDUMP_TYPE dumpType, Exception ex)
        {
            // Note: ex is not used.

            using (var stream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                Process currentProcess = Process.GetCurrentProcess();

                // The raw handle stays valid because the using block keeps the stream open until
                // after the call returns.
                bool success = MiniDumpWriteDump(currentProcess.Handle,
                        currentProcess.Id,
                        stream.SafeFileHandle.DangerousGetHandle(),
                        dumpType,
                        IntPtr.Zero);

                // FileMode.Create has already replaced any existing file, so its previous contents
                // are lost even when the dump fails.
                if (!success)
                {
                    throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                }
            }
        }
    }
}
