using System;
using System.Globalization;
using Microsoft.Win32;

namespace ValsaLix.Registration
{
    /// <summary>
    /// The registration state kept in the current user's registry under a key of the application:
    /// the date of the first run (written on the first construction) and the registered product
    /// key. Full when the stored key is valid for the application Guid; otherwise Trial for
    /// TrialDays days counted from the first run, then Demo.
    /// </summary>
    public class RegistrationState
    {
        public const string DefaultRegistryPath = @"Software\ValsaLix\Registration";
        public const string FirstRunValueName = "FirstRun";
        public const string ProductKeyValueName = "ProductKey";
        public const string DateFormat = "yyyy-MM-dd";
        public const int TrialDays = 30;

        private readonly Guid appGuid;
        private readonly string registryPath;

        /// <summary>
        /// Reads the state from HKEY_CURRENT_USER\registryPath, creating the key and recording
        /// today as the first run when no first run is stored yet.
        /// </summary>
        public RegistrationState(Guid appGuid, string registryPath)
        {
            this.appGuid = appGuid;
            this.registryPath = registryPath;

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                string storedKey = key.GetValue(ProductKeyValueName) as string;
                if (storedKey != null && ProductKey.IsValid(ParseStoredKey(storedKey), appGuid))
                {
                    this.RegistrationMode = RegistrationMode.Full;
                    return;
                }

                string firstRunText = key.GetValue(FirstRunValueName) as string;
                if (firstRunText == null)
                {
                    firstRunText = DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture);
                    key.SetValue(FirstRunValueName, firstRunText, RegistryValueKind.String);
                }

                this.DaysLeft = CountDaysLeft(firstRunText, DateTime.Today);
                this.RegistrationMode = this.DaysLeft > 0 ? RegistrationMode.Trial : RegistrationMode.Demo;
            }
        }

        public RegistrationMode RegistrationMode { get; private set; }

        /// <summary>
        /// Trial days still left; 0 in Demo and Full mode.
        /// </summary>
        public int DaysLeft { get; private set; }

        /// <summary>
        /// Stores a key that is valid for the application and switches to Full; any other key
        /// throws ArgumentException and changes nothing.
        /// </summary>
        public void Register(ProductKey key)
        {
            if (!ProductKey.IsValid(key, this.appGuid))
            {
                throw new ArgumentException("The product key is not valid for this application", "key");
            }

            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(this.registryPath))
            {
                regKey.SetValue(ProductKeyValueName, key.ToString(), RegistryValueKind.String);
            }

            this.RegistrationMode = RegistrationMode.Full;
            this.DaysLeft = 0;
        }

        private static ProductKey ParseStoredKey(string text)
        {
            try
            {
                return KeyParser.StringToKey(text);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Days left of the trial on the given day; a first run that cannot be read or lies after
        /// today leaves no days, so moving the stored date forward does not prolong the trial.
        /// </summary>
        private static int CountDaysLeft(string firstRunText, DateTime today)
        {
            DateTime firstRun;
            if (!DateTime.TryParseExact(firstRunText, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out firstRun))
            {
                return 0;
            }

            int daysUsed = (today - firstRun).Days;
            if (daysUsed < 0)
            {
                return 0;
            }

            return Math.Max(0, TrialDays - daysUsed);
        }
    }
}
