using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ValsaLix
{
    /// <summary>
    /// Owns a Win32 icon or cursor handle (HICON) and destroys it when released.
    /// </summary>
    public sealed class IconHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public IconHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.DestroyIcon(handle);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DestroyIcon(IntPtr hIcon);
        }
    }
}
