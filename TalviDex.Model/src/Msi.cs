using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TalviDex.Model
{
    public enum INSTALLUILEVEL
    {
        INSTALLUILEVEL_NOCHANGE = 0,
        INSTALLUILEVEL_DEFAULT = 1,

        INSTALLUILEVEL_NONE = 2,
        INSTALLUILEVEL_BASIC = 3,
        INSTALLUILEVEL_REDUCED = 4,
        INSTALLUILEVEL_FULL = 5,

        /// <summary>
        /// These flag values can be OR-ed into one of the base levels above, for example BASIC |
        /// PROGRESSONLY gives 0x43.
        /// </summary>
        INSTALLUILEVEL_ENDDIALOG = 0x80,
        INSTALLUILEVEL_PROGRESSONLY = 0x40,
        INSTALLUILEVEL_HIDECANCEL = 0x20,
        INSTALLUILEVEL_SOURCERESONLY = 0x100        
    }

    public enum InstallState
    {
        NotInstalled,
        CurrentVersionInstalled,
        OlderVersionInstalled,
        NewerVersionInstalled
    }

    /// <summary>
    /// Returning zero lets the installer handle the message itself, while IDOK marks it as handled.
    /// </summary>
    public delegate int MsiUIHandler(IntPtr pvContext, uint iMessageType, string szMessage);

    /// <summary>
    /// P/Invoke declarations for msi.dll; every exported return code is a Win32 error code, where
    /// zero means success.
    /// </summary>
    public static class Msi
    {
        public const int IDOK = 0x1;
        public const uint ERROR_NO_MORE_ITEMS = 259;

        [DllImport("msi.dll", SetLastError = true)]
        public static extern int MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        // Install a product. 
        // packagePath -- the path to the MSI file. 
        // commandLine -- can include any public property as well.
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UInt32 MsiInstallProduct(string packagePath, string commandLine);
 
        [DllImport("MSI.dll")]
        public static extern UInt32 MsiConfigureProduct(string productCode, INSTALLLEVEL iInstallLevel, INSTALLSTATE eInstallState);

        /// <summary>
        /// Without a CharSet this marshals as ANSI and binds to the ANSI export.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern INSTALLSTATE MsiQueryProductState(string product);

        /// <summary>
        /// Hold a reference to the delegate for as long as it stays registered, or the garbage
        /// collector can collect it while native code still calls it.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern MsiUIHandler MsiSetExternalUI(
          MsiUIHandler puiHandler,
          INSTALLLOGMODE dwMessageFilter,
          IntPtr pvContext);

        /// <summary>
        /// The productCode buffer needs room for 39 characters, a braced GUID plus the terminator;
        /// ERROR_NO_MORE_ITEMS ends the enumeration by index.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UInt32 MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, StringBuilder productCode);


        // Call this to retrieve information about an installed product.  To 
        // find the install location example is
        // MsiGetProductInfo(packageProductCode, "InstallLocation", buffer, ref length);
        // valueBuf - the caller must allocate this buffer
        // len - in -- the size of the value buffer (how many chars). 
        //     - out -- number of chars written to valueBuf.
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string product, 
                                                    string property, 
                                                    [Out] StringBuilder valueBuf,
                                                    ref int len);

        // OpenDatabase
        [DllImport("MSI.dll")]
        public static extern int MsiOpenDatabase(string filename, int persistMode, out int hDatabase);
        // CloseHandle
        [DllImport("MSI.dll")]
        public static extern int MsiCloseHandle(int handle);
        // OpenView
        [DllImport("MSI.dll")]
        public static extern int MsiDatabaseOpenView(int hDatabase,[MarshalAs(UnmanagedType.LPStr)] string query,out int viewHandle);
        // View's Execute
        [DllImport("MSI.dll")]
        public static extern int MsiViewExecute(int hView, int hRecord);
        // View's Fetch
        [DllImport("MSI.dll")]
        public static extern int MsiViewFetch(int hView, out int hRecord);
        //  Record's GetString
        [DllImport("MSI.dll")]
        public static extern int MsiRecordGetString(int hRecord, int iField, StringBuilder szValueBuf, ref int pchValueBuf);
    }

}
