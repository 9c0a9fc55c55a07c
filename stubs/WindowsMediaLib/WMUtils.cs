// Stand-in for the factory functions of the WindowsMediaLib interop for the Windows Media
// Format SDK.
using System;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    public static class WMUtils
    {
        /// <summary>The profile manager also implements IWMCodecInfo3.</summary>
        public static void WMCreateProfileManager(out IWMProfileManager ppProfileManager)
        {
            ppProfileManager = new ProfileManager();
        }

        /// <summary>pUnkCert must be IntPtr.Zero. The writer also implements IWMWriterAdvanced.</summary>
        public static void WMCreateWriter(IntPtr pUnkCert, out IWMWriter ppWriter)
        {
            if (pUnkCert != IntPtr.Zero)
                throw HResult.Error(HResult.E_INVALIDARG, "No certificate is taken.");
            ppWriter = new Writer();
        }

        /// <summary>Frees the format block (and releases the unknown) that GetMediaType gave mediaType.</summary>
        public static void FreeWMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
                return;
            if (mediaType.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
            if (mediaType.unkPtr != IntPtr.Zero)
                Marshal.Release(mediaType.unkPtr);
            mediaType.unkPtr = IntPtr.Zero;
        }
    }
}
