/*
 * Builds a new single-selection open dialog for image files, starting in the user's documents
 * folder, with one filter made from the localized allImagesDescription text and the extension
 * list.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Reflection;
using System.Resources;

namespace ValsaLix.ViewModel
{
    public static class ImagePickerHelper
    {
        public static OpenFileDialog BuildPicker()
        {
            ResourceManager resourceManager = new ResourceManager(
                "ValsaLix.View.StringTable",
                Assembly.GetExecutingAssembly()
            );

            string imgExts = "*.bmp; *.png; *.jpg; *.jpeg; *.tif; *.gif";

            // The part before the bar is shown to the user and the part after it is matched;
            // semicolons separate the patterns.
            string imgFilter = resourceManager.GetString("allImagesDescription") +
                "(" + imgExts + ")|" + imgExts;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ofd.Filter = imgFilter;
            ofd.FilterIndex = 1;
            return ofd;
        }
    }
}
