using ValsaLix.Model.Commands;
using ValsaLix.Model.Document;
using ValsaLix.View;
using ValsaLix.ViewModel;

using System;
using System.Threading;
using Microsoft.Win32;

namespace ValsaLix.PDFImport
{
    public static class PDFRendering
    {
        public static void ImportPDF()
        {
            Tuple<string, bool> location = GetNewPDFLocation();
            if (location.Item2)
            {
                ImportPDFWithWindow(location.Item1);
            }
        }

        /// <summary>
        /// Returns the chosen path and true, or an empty path and false when the dialog is
        /// cancelled.
        /// </summary>
        private static Tuple<string, bool> GetNewPDFLocation()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "PDF Files (.pdf)|*.pdf";
            dialog.FilterIndex = 1;
            dialog.Multiselect = false;

            if (dialog.ShowDialog() == true)
            {
                return new Tuple<string, bool>(dialog.FileName, true);
            }

            return new Tuple<string, bool>("", false);
        }

        private static void ImportPDFWithWindow(string pdfLocation)
        {
            CancellationTokenSource renderingCancellation = new CancellationTokenSource();
            PDFRenderingProgressWindow window = new PDFRenderingProgressWindow();

            // each rendered page becomes the background of a new slide
            Action<MapBackdrop, int, int> progressCallback = (mapBackdrop, index, pageCount) =>
            {
                // The background goes to whichever map is selected after this runs. If no slide
                // can be added, that is the existing selection.
                CreateSlide();
                SetSlideBackgroundCommand command = new SetSlideBackgroundCommand(App.Current.GetSelectedMap(), mapBackdrop);
                App.Current.CommandBuffer.Apply(command);

                window.DescriptionLabel.Content = string.Format("Converting PDF... {0}/{1}", index + 1, pageCount);
                // Example: index 0 of 4 pages shows 1/4 and 25%.
                window.pbStatus.Value = (float)(index + 1) / (float)pageCount * 100f;
            };

            // Rendering starts only once the window has been drawn, and completion closes the
            // window.
            window.ContentRendered += (s, e) =>
            {
                PDFRenderer.Render(pdfLocation, renderingCancellation.Token, progressCallback, () => window.Close());
            };

            // Cancel stops before the next page is handed over, and pages already imported stay as
            // slides.
            window.cancelButton.Click += (s, e) =>
            {
                renderingCancellation.Cancel();
                window.Close();
            };

            // Modal: returns once either completion or cancel closes the window.
            window.ShowDialog();
        }

        private static void CreateSlide()
        {
            MainWindowViewModel viewModel = App.Current.viewModel;
            if (viewModel != null)
            {
                if (viewModel.AddSlideCommand.CanExecute(null))
                {
                    viewModel.AddSlideCommand.Execute(null);
                }
            }
        }
    }
}
