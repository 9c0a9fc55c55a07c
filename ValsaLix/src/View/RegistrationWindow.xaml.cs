using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using ValsaLix.Registration;

namespace ValsaLix.View
{
    /// <summary>
    /// Window presenting registration key interface.
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        private ResourceManager resourceManager;
        private RegistrationState registrationState;

        /// <summary>
        /// The application identifier - should be assigned externally
        /// </summary>
        public Guid AppGuid { get; set; }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public RegistrationWindow()
        {
            this.InitializeComponent();

            // Empty until the owner assigns it; IsKeyValid rejects every key while it stays empty.
            AppGuid = Guid.Empty;
            buyLink.NavigateUri = App.BuyURI;
            keyTextBox1.KeyTextChanged += keyTextBox1_KeyTextChanged;
            // Loads the window's message strings from the "ValsaLix.View.StringTable" resources
            // in this assembly.
            resourceManager = new ResourceManager("ValsaLix.View.StringTable", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Handle change in product key text.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void keyTextBox1_KeyTextChanged(object sender, EventArgs e)
        {
            // Rechecked on every edit, so Register is enabled only while the typed key parses and
            // matches AppGuid.
            this.registerButton.IsEnabled = IsKeyValid();
        }

        /// <summary>
        /// Registration state.
        /// </summary>
        public RegistrationState RegistrationState
        {
            get
            {
                return this.registrationState;
            }

            set
            {
                this.registrationState = value;

                // This setter must not receive null; the mode is read right after assignment.
                if (this.registrationState.RegistrationMode == RegistrationMode.Demo)
                {
                    // Trial has expired
                    this.explanationLabel.Text = resourceManager.GetString("trialExpiredMessage");
                }
                else if (this.registrationState.RegistrationMode == RegistrationMode.Trial)
                {
                    // We're in trial mode
                    string explanationTemplate = resourceManager.GetString("trialModeMessage");
                    // The template's {0} takes the day count; for example, DaysLeft 5 puts "5"
                    // there.
                    string explanation = string.Format(explanationTemplate, this.registrationState.DaysLeft);
                    this.explanationLabel.Text = explanation;
                }

                // Registered mode doesn't need a dialog
            }
        }

        /// <summary>
        /// Compute a key instance from the typed string. Return null on error.
        /// </summary>
        private ProductKey ComputeKey()
        {
            try
            {
                // A key that cannot be parsed throws ArgumentException, and the catch turns that
                // into null.
                return KeyParser.StringToKey(this.keyTextBox1.KeyText);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Check whether current key string is valid.
        /// </summary>
        /// <returns></returns>
        private bool IsKeyValid()
        {
            // Checked first so no key is parsed before an application id exists.
            if (AppGuid.Equals(Guid.Empty))
            {
                return false;
            }

            ProductKey key = ComputeKey();
            return key != null && ProductKey.IsValid(key, AppGuid);
        }

        /// <summary>
        /// Handle Register button click.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void registerButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RegistrationState == null)
            {
                throw new InvalidOperationException("RegistrationState has not been assigned");
            }

            // Registering needs administrator rights; without them the user gets a message and the
            // window stays open.
            if (!Permissions.UserIsAdmin())
            {
                string message = resourceManager.GetString("adminRequired");
                string title = resourceManager.GetString("adminRequiredTitle");
                MessageBox.Show(message, title, MessageBoxButton.OK);
            }
            else if (IsKeyValid())
            {
                this.RegistrationState.Register(ComputeKey());
                this.Close();
            }
        }

        /// <summary>
        /// Handle Cont Trial click.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void contTrialButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handle Buy Now link click.
        /// </summary>
        private void buyLink_Click(object sender, RoutedEventArgs e)
        {
            string link = this.buyLink.NavigateUri.AbsoluteUri;
            if (!string.IsNullOrEmpty(link))
            {
                // Opens the purchase address with the system's default handler for the link.
                Process.Start(link);
            }
        }

        /// <summary>
        /// Text input handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void keyTextBox1_TextInput(object sender, TextCompositionEventArgs e)
        {
        }
    }
}
