using System;
using System.ComponentModel;
using System.Text;
using TalviDex.Model;

namespace TalviDex.Example
{
    /// <summary>
    /// Tells whether a product is installed and in which version compared with a given one:
    /// TalviDexExample {UPGRADE-CODE} VERSION
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a Windows Installer error, 0 when a state was
            // printed.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: TalviDexExample {UPGRADE-CODE} VERSION");
                return 2;
            }
            try
            {
                Console.WriteLine(GetInstallState(args[0], new Version(args[1])));
                return 0;
            }
            catch (Win32Exception e)
            {
                Console.Error.WriteLine("Windows Installer error " + e.NativeErrorCode + ": " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Compares the newest installed product of the upgrade code with the given version.
        /// </summary>
        public static InstallState GetInstallState(string upgradeCode, Version version)
        {
            Version installed = null;
            // A product code is a braced GUID of 38 characters, so 39 leaves room for the
            // terminating null.
            var productCode = new StringBuilder(39);
            for (int index = 0; ; index++)
            {
                // The index starts at 0 and rises by one per call. ERROR_NO_MORE_ITEMS ends the
                // loop, and any other nonzero result throws.
                uint result = Msi.MsiEnumRelatedProducts(upgradeCode, 0, index, productCode);
                if (result == Msi.ERROR_NO_MORE_ITEMS)
                    break;
                if (result != 0)
                    throw new Win32Exception((int)result);
                // Products not in the default installed state are skipped and never count as
                // installed.
                if (Msi.MsiQueryProductState(productCode.ToString()) != INSTALLSTATE.INSTALLSTATE_DEFAULT)
                    continue;
                var productVersion = new Version(GetVersionString(productCode.ToString()));
                // With several related products the newest version wins, e.g. 2.1 over 1.9.
                if (installed == null || productVersion > installed)
                    installed = productVersion;
            }
            if (installed == null)
                return InstallState.NotInstalled;
            int order = installed.CompareTo(version);
            return order == 0 ? InstallState.CurrentVersionInstalled
                : order < 0 ? InstallState.OlderVersionInstalled : InstallState.NewerVersionInstalled;
        }

        static string GetVersionString(string productCode)
        {
            // On entry, length is the buffer size in characters. The call overwrites it with the
            // string's length.
            int length = 32;
            var value = new StringBuilder(length);
            int result = Msi.MsiGetProductInfo(productCode, "VersionString", value, ref length);
            if (result != 0)
                throw new Win32Exception(result);
            return value.ToString();
        }
    }
}
