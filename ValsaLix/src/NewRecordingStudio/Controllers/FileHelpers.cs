/*
 * Two shell helpers used by the recording screens. One reveals an existing file in Windows
 * Explorer. The other asks the user where to save an export and returns the chosen path, or null
 * if the dialog is cancelled.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class FileHelpers
    {
        public static void ShowFileInExplorer(string path)
        {
            // A path that does not exist as a file launches nothing, and no error is raised.
            if (File.Exists(path))
            {
                // combine the arguments together
                string argument = @"/e, /select, """ + Path.GetFullPath(path) + @"""";

                ProcessStartInfo si = new ProcessStartInfo();
                si.FileName = "explorer";
                si.Arguments = argument;
                Process.Start(si);
            }
        }

        public static string PickOutputLocation()
        {
            ResourceManager stringTable = new ResourceManager("ValsaLix.View.StringTable", Assembly.GetExecutingAssembly());

            var sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            // The dialog opens in the user's Documents folder. Its filter text is read from the
            // exportFileFilter resource.
            sfd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            sfd.Filter = stringTable.GetString("exportFileFilter");
            sfd.FilterIndex = 1;
            // ShowDialog returns a nullable bool. Only true counts as accepted, so a cancel or a
            // null result makes the method return null.
            var result = sfd.ShowDialog();
            if (result == true)
            {
                return sfd.FileName;
            }
            else
            {
                return null;
            }
        }
    }
}
