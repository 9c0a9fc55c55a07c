using System;
using System.Globalization;
using Microsoft.Win32;
using ValsaLix.Registration;
using Xunit;

namespace Tests.ValsaLix
{
    public class RegistrationTests : IDisposable
    {
        private const string Root = @"Software\ValsaLixTests";
        private static readonly Guid AppGuid = new Guid("5d0c1f7e-2b8a-4c61-9e3d-7a4f0b6c2e91");

        /// <summary>
        /// A fresh subkey per test instance, so no test sees values another test stored.
        /// </summary>
        private readonly string path = Root + @"\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // Passing false keeps cleanup from throwing when the test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
            // The shared root is removed only once it is empty, so keys of tests still running are
            // left alone.
            using (RegistryKey root = Registry.CurrentUser.OpenSubKey(Root))
            {
                if (root == null || root.SubKeyCount > 0)
                    return;
            }
            Registry.CurrentUser.DeleteSubKey(Root, false);
        }

        private void Store(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                key.SetValue(name, value);
        }

        private static string Date(int daysAgo)
        {
            // This uses the same format and the invariant culture that RegistrationState reads
            // with, so the stored date parses under any current culture.
            return DateTime.Today.AddDays(-daysAgo).ToString(RegistrationState.DateFormat, CultureInfo.InvariantCulture);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0123-4567-89AB-CDEG")]
        [InlineData("0123-4567-89AB-CDE")]
        public void MalformedKeysAreRefused(string text)
        {
            Assert.ThrowsAny<ArgumentException>(() => KeyParser.StringToKey(text));
        }

        [Fact]
        public void AWellFormedKeyThatIsNotValidIsRefusedTypedOrStored()
        {
            // Well formed and hex, yet not a valid key for AppGuid.
            const string text = "0123-4567-89ab-cdef";
            // A stored invalid key must not register the product at start-up.
            Store(RegistrationState.ProductKeyValueName, text);
            var state = new RegistrationState(AppGuid, path);
            Assert.Equal(RegistrationMode.Trial, state.RegistrationMode);

            ProductKey key = KeyParser.StringToKey(text);
            Assert.False(ProductKey.IsValid(key, AppGuid));
            // A refused key must leave the mode as it was.
            Assert.Throws<ArgumentException>(() => state.Register(key));
            Assert.Equal(RegistrationMode.Trial, state.RegistrationMode);
        }

        [Fact]
        public void AFreshStateStartsTheTrial()
        {
            var state = new RegistrationState(AppGuid, path);

            Assert.Equal(RegistrationMode.Trial, state.RegistrationMode);
            Assert.Equal(RegistrationState.TrialDays, state.DaysLeft);
            // The first run is kept: the next start counts from it.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                Assert.Equal(Date(0), key.GetValue(RegistrationState.FirstRunValueName));
        }

        /// <summary>
        /// Ten days used leaves 20. At exactly TrialDays the trial is over, with 0 left rather than
        /// a negative count.
        /// </summary>
        [Theory]
        [InlineData(10, "Trial", 20)]
        [InlineData(RegistrationState.TrialDays, "Demo", 0)]
        // A first run moved into the future gives no days.
        [InlineData(-5, "Demo", 0)]
        public void TheTrialCountsDownFromTheFirstRunToDemo(int daysAgo, string mode, int daysLeft)
        {
            Store(RegistrationState.FirstRunValueName, Date(daysAgo));
            var state = new RegistrationState(AppGuid, path);

            Assert.Equal(mode, state.RegistrationMode.ToString());
            Assert.Equal(daysLeft, state.DaysLeft);
        }
    }
}
