using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SendErrorReport
{
    /// <summary>
    /// Writes a minidump of another process with dbghelp.dll (Windows only).
    /// </summary>
    public static class MinidumpWriter
    {
        /// <summary>
        /// MINIDUMP_TYPE.
        /// </summary>
        public enum Typ : uint
        {
            MiniDumpNormal = 0
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile, Typ dumpType,
                                                     IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        /// <summary>
        /// Creates or overwrites fileName with the dump; returns false when dbghelp fails.
        /// </summary>
        public static bool Write(string fileName, Typ dumpType, IntPtr processHandle, uint processId)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                return MiniDumpWriteDump(processHandle, processId, stream.SafeFileHandle, dumpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
