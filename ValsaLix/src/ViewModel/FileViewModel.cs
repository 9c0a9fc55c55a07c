/*
 * Runs the project file commands of the main window: new, open, open recent, save, save as, PDF
 * import and close. The constructor builds one open dialog and one save dialog, both filtered to
 * *.ksicp. It then binds the application commands to private handlers, adding them to the
 * collection it is given. New, Open, OpenRecent and Closing first pass through
 * PromptForSaveIfNeeded, which may save through DoSave. Loading and saving go through SafeLoad and
 * SafeSave, which turn file exceptions into dialogs and a bool. Save and Save As are disabled
 * while the registration mode is Demo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValsaLix.MVVMLib;
using System.Resources;
using System.Windows.Input;
using Microsoft.Win32;
using System.Reflection;
using System.Windows;
using ValsaLix.View;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Security;
using System.IO;
using ValsaLix.Registration;
using ValsaLix.PDFImport;

namespace ValsaLix.ViewModel
{
    public class FileViewModel : ViewModelBase
    {
        private ResourceManager resourceManager;
        private OpenFileDialog ofd;
        private SaveFileDialog sfd;

        public FileViewModel(CommandBindingCollection commandBindings)
        {

            // GetFilter reads from this manager, so it must be created before the dialogs on the
            // next lines.
            resourceManager = new ResourceManager("ValsaLix.View.StringTable", Assembly.GetExecutingAssembly());
            ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ofd.Filter = GetFilter();
            // FilterIndex is one-based, so 1 selects the single *.ksicp filter.
            ofd.FilterIndex = 1;

            

            InitSaveDialog();


            // Each binding goes into the collection passed in, which MainWindowViewModel exposes
            // as its CommandBindings; the second lambda is the can-execute test.
            CommandBindingHelper.CreateBinding(ApplicationCommands.New,
                typeof(MainWindowViewModel), commandBindings,
                m => New(),
                m => true);

            CommandBindingHelper.CreateBinding(ApplicationCommands.Open,
               typeof(MainWindowViewModel), commandBindings,
               m => Open(),
               m => true);

            // Save and Save As share CanSave, so both are disabled together in Demo mode.
            CommandBindingHelper.CreateBinding(ApplicationCommands.Save,
               typeof(MainWindowViewModel), commandBindings,
               m => DoSave(),
               m => CanSave());

            CommandBindingHelper.CreateBinding(ApplicationCommands.SaveAs,
               typeof(MainWindowViewModel), commandBindings,
               m => SaveAs(),
               m => CanSave());

            CommandBindingHelper.CreateBinding(ImportPDFCommand,
               typeof(MainWindowViewModel), commandBindings,
               m => PDFRendering.ImportPDF(),
               m => true);

            // The command parameter reaches Closing, where a CancelEventArgs lets the close be
            // cancelled.
            CommandBindingHelper.CreateBinding(ApplicationCommands.Close,
               typeof(MainWindowViewModel), commandBindings,
               m => Closing(m),
               m => true);

        }

        private void InitSaveDialog()
        {
            // A new dialog starts without the file name the previous one kept, so a Save As after
            // New does not offer the old project's name.
            sfd = new SaveFileDialog();
            // Appends .ksicp when the typed name has no extension.
            sfd.AddExtension = true;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.Filter = GetFilter();
            sfd.FilterIndex = 1;
        }

        private string GetFilter()
        {
            // Filter text is description|pattern; if the resource key is missing, GetString
            // returns null and the filter becomes "|*.ksicp".
            return resourceManager.GetString("fileTypeDescription") + "|*.ksicp";
        }


        private bool CanSave()
        {
            // Demo is the only mode that blocks saving; every other mode allows it.
            return App.Current.RegistrationState.RegistrationMode != RegistrationMode.Demo;
        }

        private RelayCommand importPDFCommand;

        public ICommand ImportPDFCommand
        {
            get
            {
                // Built on first read and reused; the constructor reads this property when it
                // binds it, so the command exists from construction on.
                if (importPDFCommand == null)
                {
                    importPDFCommand = new RelayCommand(
                        param => PDFRendering.ImportPDF(),
                        x => true
                    );
                }

                return importPDFCommand;
            }
        }

        private RelayCommand openRecentCommand;

        public ICommand OpenRecentCommand
        {
            get
            {
                if (openRecentCommand == null)
                {
                    // The parameter must be an OpenRecentEventArgs whose Index selects an entry in
                    // App.Current.FileMru.
                    openRecentCommand = new RelayCommand(
                        param => this.OpenRecent(param),
                        x => true
                    );
                }

                return openRecentCommand;
            }
        }

        private RelayCommand closingCommand;

        public ICommand ClosingCommand
        {
            get
            {
                if (closingCommand == null)
                {
                    closingCommand = new RelayCommand(
                        param => Closing(param),
                        x => true
                    );
                }

                return closingCommand;
            }
        }




        private void New()
        {
            if (PromptForSaveIfNeeded())
            {
                App.Current.New();
                // Replaces the save dialog so it forgets the previous project's file name.
                InitSaveDialog();
            }
        }

        private void Open()
        {
            if (PromptForSaveIfNeeded())
            {
                // ShowDialog returns bool?, and comparing with true treats both null and false as
                // a dismissed dialog.
                if (ofd.ShowDialog() == true)
                {
                    SafeLoad(ofd.FileName);
                }
            }
        }

        private void SaveAs()
        {
            // Always asks for a path, unlike DoSave, and skips the unsaved-changes prompt because
            // it saves those changes itself.
            if (sfd.ShowDialog() == true)
            {
                SafeSave(sfd.FileName);
            }
        }

        private void OpenRecent(object param)
        {
            OpenRecentEventArgs recentArgs = param as OpenRecentEventArgs;
            // Taken before the prompt: saving there puts the saved file first in FileMru.
            string fileName = App.Current.FileMru[recentArgs.Index];

            if (PromptForSaveIfNeeded())
            {
                // A recent entry that fails to load is dropped; for example, a moved file raises
                // FileNotFoundException, SafeLoad shows that message and returns false, and the
                // path is removed.
                if (!SafeLoad(fileName))
                {
                    App.Current.FileMru.Remove(fileName);
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2232:MarkWindowsAsShellInWPF", 
            Justification="This window will never be displayed.")]
        private void Closing(object param)
        {
            // Cancel is true when the user cancels or the save fails.
            bool cancel = !PromptForSaveIfNeeded();

            CancelEventArgs args = param as CancelEventArgs;
            // Only a CancelEventArgs parameter can stop the close; any other parameter is ignored
            // here.
            if (args != null)
            {
                args.Cancel = cancel;
            }

            if (!cancel)
            {
                // Shutdown runs only when the prompt allowed going on.
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// Saves to the current file name if there is one; otherwise asks for a path. Returns true
        /// only when the project was saved: dismissing that dialog or a failed save returns false.
        /// </summary>
        public bool DoSave()
        {
            if (App.Current.FileName != null)
            {
                return SafeSave(App.Current.FileName);
            }
            else if (sfd.ShowDialog() == true)
            {
                return SafeSave(sfd.FileName);
            }

            return false;

        }

        /// <summary>
        /// Returns true when the caller may go on. That happens when nothing is unsaved, the user
        /// chooses not to save, or the save succeeded. Cancelling, dismissing the save dialog, or a
        /// failed save returns false.
        /// </summary>
        private bool PromptForSaveIfNeeded()
        {
            if (App.Current.Unsaved)
            {
                // Demo users are still asked, but the dialog is told whether saving may be
                // offered.
                bool allowSaveAs = App.Current.RegistrationState.RegistrationMode != RegistrationMode.Demo;

                UnsavedChangesResult result = ProjectDialogBoxes.ShowUnsavedChanges(allowSaveAs);


                switch (result)
                {
                    case UnsavedChangesResult.Save:
                        // Goes through DoSave, so dismissing its dialog or a failed save returns
                        // false and the calling action stops.
                        return DoSave();
                    case UnsavedChangesResult.Cancel:
                        return false;
                    case UnsavedChangesResult.DontSave:
                        return true;
                }
            }

            // Also reached if the dialog returns a value none of the three cases handle.
            return true;
        }

        /// <summary>
        /// Returns true when App.Current.Load does not throw; each listed exception shows its
        /// dialog and returns false, and any other exception propagates to the caller.
        /// </summary>
        public static bool SafeLoad(string filename)
        {
            try
            {
                App.Current.Load(filename);

                return true;
            }
            catch (FormatException)
            {
                // A FormatException from Load is reported as a file error, the same as a general
                // IOException.
                ProjectDialogBoxes.ShowFileError(filename);
            }
            catch (FileNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (DirectoryNotFoundException)
            {
                // A missing directory is reported as a missing file.
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (UnauthorizedAccessException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (SecurityException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (IOException)
            {
                // Reached for any other IOException; this catch comes after FileNotFoundException
                // and DirectoryNotFoundException because both derive from IOException.
                ProjectDialogBoxes.ShowFileError(filename);
            }

            return false;
        }

        /// <summary>
        /// Same error mapping as SafeLoad, without a FormatException case: returns true on success,
        /// false after showing the message of a failure.
        /// </summary>
        private bool SafeSave(string filename)
        {
            try
            {
                App.Current.Save(filename);
                return true;
            }
            catch (FileNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (DirectoryNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (UnauthorizedAccessException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (SecurityException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (IOException)
            {
                // The general IOException case comes last for the same reason as in SafeLoad.
                ProjectDialogBoxes.ShowFileError(filename);
            }

            return false;
        }

    
    }
}
