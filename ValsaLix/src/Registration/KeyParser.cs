using System;
using System.Globalization;
using System.Text;

namespace ValsaLix.Registration
{
    public static class KeyParser
    {
        private const int KeyDigits = 16;

        /// <summary>
        /// Reads a key typed as 16 hex digits ("SSSS-SSSS-CCCC-CCCC"); dashes and white space
        /// between the digits are ignored and case does not matter. Anything else, or another
        /// number of digits, throws ArgumentException. Parsing says nothing about validity.
        /// </summary>
        public static ProductKey StringToKey(string keyText)
        {
            if (keyText == null)
            {
                throw new ArgumentNullException("keyText");
            }

            StringBuilder digits = new StringBuilder(KeyDigits);
            foreach (char c in keyText)
            {
                if (c == '-' || char.IsWhiteSpace(c))
                {
                    continue;
                }
                if (!Uri.IsHexDigit(c))
                {
                    throw new ArgumentException("A product key holds only hex digits and dashes", "keyText");
                }
                digits.Append(c);
            }

            if (digits.Length != KeyDigits)
            {
                throw new ArgumentException("A product key has " + KeyDigits + " hex digits", "keyText");
            }

            string text = digits.ToString();
            uint serial = uint.Parse(text.Substring(0, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            uint check = uint.Parse(text.Substring(8, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return new ProductKey(serial, check);
        }
    }
}
