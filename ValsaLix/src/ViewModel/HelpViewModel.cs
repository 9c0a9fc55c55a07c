/*
 * Backs the Help menu and the registration prompt through lazily created RelayCommands. It shows
 * the About dialog, calls App.Current.Update, opens the PDF manual and shows the registration
 * window. Registration mode is read from App.Current.RegistrationState. RegisterCommand is enabled
 * only while the mode is not Full, and LoadedCommand opens the same window on load in that case.
 * Both go through ShowRegisterWindow, which shows a modal window owned by the main window.
 */
using System;
using ValsaLix.MVVMLib;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Diagnostics;
using ValsaLix.View;
using System.ComponentModel;
using System.Windows.Xps.Packaging;
using ValsaLix.Registration;

namespace ValsaLix.ViewModel
{
    public class HelpViewModel : ViewModelBase
    {

        private RelayCommand aboutCommand;

        public ICommand AboutCommand
        {
            get
            {
                // Each command here is created on its first read and reused after that.
                if (aboutCommand == null)
                {
                    aboutCommand = new RelayCommand(
                        param => this.About(),
                        x => true
                    );
                }

                return aboutCommand;
            }
        }

        public void About()
        {
            // The version shown is that of the assembly containing this code.
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            AboutDialog aboutDialog = new AboutDialog();
            aboutDialog.CloseButton.Click += (s, e) => aboutDialog.Close();
            aboutDialog.versionTextBlock.Text = "Version " +
                myAssembly.GetName().Version.ToString();
            // Setting Owner keeps the dialog above the main window; ShowDialog blocks until the
            // dialog closes.
            aboutDialog.Owner = App.Current.MainWindow;
            aboutDialog.ShowDialog();
        }

        private RelayCommand updateCommand;

        public ICommand UpdateCommand
        {
            get
            {
                if (updateCommand == null)
                {
                    updateCommand = new RelayCommand(
                        param => App.Current.Update(),
                        x => true
                    );
                }

                return updateCommand;
            }
        }

        private RelayCommand viewManualCommand;

        public ICommand ViewManualCommand
        {
            get
            {
                if (viewManualCommand == null)
                {
                    viewManualCommand = new RelayCommand(
                        param => this.ViewManual(),
                        x => true
                    );
                }

                return viewManualCommand;
            }
        }


        /// <summary>
        /// Opens Manual.pdf in the program's folder with the shell's default handler. If the file is
        /// missing or no PDF handler is registered, the Win32Exception is swallowed and nothing is
        /// shown.
        /// </summary>
        private void ViewManual()
        {
            try
            {
                // Uses the entry assembly's location, so the file is looked for next to the
                // started executable.
                Process.Start(System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Manual.pdf"));
            }
            catch (Win32Exception)
            {
            }
            
        }

        #region Registration

        private RelayCommand registerCommand;

        public ICommand RegisterCommand
        {
            get
            {
                if (registerCommand == null)
                {
                    registerCommand = new RelayCommand(
                        param => this.Register(),
                        x => !IsFullVersion()
                    );
                }

                return registerCommand;
            }
        }

        private RelayCommand loadedCommand;

        public ICommand LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new RelayCommand(
                        param => this.Loaded(),
                        x => true
                    );
                }

                return loadedCommand;
            }
        }

        private bool IsFullVersion()
        {
            return App.Current.RegistrationState.RegistrationMode == RegistrationMode.Full;
        }

        private void Register()
        {
            ShowRegisterWindow();
        }

        private void Loaded()
        {
            // Every load in a non-Full mode opens the registration window.
            if (!IsFullVersion())
            {
                ShowRegisterWindow();
            }
        }

        private void ShowRegisterWindow()
        {
            RegistrationWindow window = new RegistrationWindow();
            window.Owner = App.Current.MainWindow;
            // The window receives the same RegistrationState object the app holds, so changes made
            // in it are seen through App.Current.
            window.AppGuid = App.AppGuid;
            window.RegistrationState = App.Current.RegistrationState;
            window.ShowDialog();
        }

        #endregion

    }
}
