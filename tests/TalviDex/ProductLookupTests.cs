using System;
using System.IO;
using TalviDex.Example;
using TalviDex.Model;
using Xunit;

namespace Tests.TalviDex
{
    public class ProductLookupTests
    {
        // The example's look-up through Msi.cs against the msi.dll stand-in (stubs/msi) and its product table.
        [Theory]
        [InlineData("{5A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D}", "1.5.0", InstallState.OlderVersionInstalled)]
        [InlineData("{5A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D}", "1.4.0", InstallState.CurrentVersionInstalled)]
        [InlineData("{D4C3B2A1-0F9E-4D8C-B7A6-5F4E3D2C1B0A}", "1.4.0", InstallState.NotInstalled)]
        public void TellsTheInstalledVersionOfAnUpgradeCode(string upgradeCode, string version, InstallState expected)
        {
            // For the first upgrade code only 1.4.0 counts. Asking for 1.5.0 therefore gives an
            // older version installed, and asking for 1.4.0 gives the current one. The other code
            // asked for is not in the table.
            string table = Path.GetTempFileName();
            string previous = Environment.GetEnvironmentVariable("MSI_PRODUCT_TABLE");
            try
            {
                // The product installed for another user (ABSENT) does not count.
                File.WriteAllLines(table, new[]
                {
                    "{5A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D} {11111111-2222-4333-8444-555555555555} DEFAULT 1.4.0",
                    "{5A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D} {66666666-7777-4888-9999-AAAAAAAAAAAA} ABSENT 1.5.0",
                    "{0F0F0F0F-1E1E-4D2D-8C3C-4B4B4B4B4B4B} {BBBBBBBB-CCCC-4DDD-8EEE-FFFFFFFFFFFF} DEFAULT 1.4.0"
                });
                Environment.SetEnvironmentVariable("MSI_PRODUCT_TABLE", table);

                Assert.Equal(expected, Program.GetInstallState(upgradeCode, new Version(version)));
            }
            finally
            {
                // When the variable was unset before, setting null removes it again.
                Environment.SetEnvironmentVariable("MSI_PRODUCT_TABLE", previous);
                File.Delete(table);
            }
        }
    }
}
