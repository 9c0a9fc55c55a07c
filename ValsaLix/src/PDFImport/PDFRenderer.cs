using ValsaLix.Model.Document;

using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValsaLix.View;

using Apitron.PDF.Rasterizer;
using Apitron.PDF.Rasterizer.Configuration;

namespace ValsaLix.PDFImport
{
    public static class PDFRenderer
    {
        // renders every page of the pdf in the background and hands each one to the callback on the calling thread
        public static void Render(string path, CancellationToken cancellation, Action<MapBackdrop, int, int> callback, Action completed)
        {
            // Captured here, so the callback always runs on the thread that called Render.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            // Runs whether all pages finished, the work was cancelled, or an exception stopped it;
            // an exception is then shown as a file error.
            worker.RunWorkerCompleted += (s, e) =>
            {
                completed();
                if (e.Error != null)
                    ProjectDialogBoxes.ShowFileError(path);
            };

            cancellation.Register(() => worker.CancelAsync());

            worker.DoWork += (s, e) =>
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    Document document = new Document(stream);

                    for (int i = 0; i < document.Pages.Count; i++)
                    {
                        Page page = document.Pages[i];
                        System.Drawing.Bitmap bitmapSlide = GenerateBitmapFromPage(page);

                        // Checked after each page is rendered, so a cancel drops the page in
                        // progress and stops at most one page late.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // Invoke waits for the callback, so i and the document are still current
                        // while it runs.
                        dispatcher.Invoke(new Action(() =>
                        {
                            BitmapSource source = DrawingUtil.ToBitmapSource(bitmapSlide);
                            MapBackdrop backdrop = new MapBackdrop(source, new Rect(0d, 0d, source.Width, source.Height), "", false);
                            callback(backdrop, i, document.Pages.Count);
                        }));
                    }
                }
            };

            worker.RunWorkerAsync();
        }

        private static System.Drawing.Bitmap GenerateBitmapFromPage(Page page)
        {
            // Rendered at the page's own width and height, then scaled by DrawingUtil.
            System.Drawing.Bitmap rendered = page.Render((int)page.Width, (int)page.Height, new RenderingSettings(), null);
            return DrawingUtil.ScaledBitmap(rendered);
        }
    }
}
