using System;
using System.Globalization;

namespace ValsaLix.Registration
{
    /// <summary>
    /// A product key: a serial number and a check value that binds the serial to one application
    /// Guid. Written as 16 hex digits in four groups, "SSSS-SSSS-CCCC-CCCC" (serial, then check).
    /// </summary>
    public class ProductKey
    {
        public uint Serial { get; private set; }

        public uint Check { get; private set; }

        internal ProductKey(uint serial, uint check)
        {
            this.Serial = serial;
            this.Check = check;
        }

        /// <summary>
        /// True when the key's check value is the one of its serial for this application; a key
        /// made for another application Guid, an empty Guid or no key fails.
        /// </summary>
        public static bool IsValid(ProductKey key, Guid appGuid)
        {
            if (key == null || appGuid == Guid.Empty)
            {
                return false;
            }

            return key.Check == ComputeCheck(key.Serial, appGuid);
        }

        private static uint ComputeCheck(uint serial, Guid appGuid)
        {
            // FNV-1 over the application Guid followed by the serial (little-endian).
            byte[] guidBytes = appGuid.ToByteArray();
            byte[] bytes = new byte[guidBytes.Length + 4];
            Array.Copy(guidBytes, bytes, guidBytes.Length);
            for (int i = 0; i < 4; i++)
            {
                bytes[guidBytes.Length + i] = (byte)(serial >> (8 * i));
            }
            return FNVHash.FNV_1_32bit(bytes);
        }

        public override string ToString()
        {
            string digits = this.Serial.ToString("X8", CultureInfo.InvariantCulture) +
                this.Check.ToString("X8", CultureInfo.InvariantCulture);
            return string.Join("-", digits.Substring(0, 4), digits.Substring(4, 4), digits.Substring(8, 4), digits.Substring(12, 4));
        }
    }
}
