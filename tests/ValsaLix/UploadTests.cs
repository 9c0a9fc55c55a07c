using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Threading;
using System.Xml.Linq;
using ValsaLix.Uploading;
using VideoUploadService;
using Xunit;

namespace Tests.ValsaLix
{
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// A folder per test instance, so parallel classes don't share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "uploads-" + Guid.NewGuid().ToString("N"));
        private readonly string video;
        private readonly byte[] bytes = new byte[300000];
        private readonly int port;

        public UploadTests()
        {
            Directory.CreateDirectory(folder);
            // A fixed seed gives the same content every run.
            new Random(9).NextBytes(bytes);
            video = Path.Combine(folder, "Weather.wmv");
            File.WriteAllBytes(video, bytes);
            // The address tests/App.config gives the upload.
            port = new Uri(ConfigurationManager.AppSettings[ICPWinYoutubeUpload.AddressSetting]).Port;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private readonly List<double> progress = new List<double>();
        private readonly ManualResetEventSlim stored = new ManualResetEventSlim();
        private readonly CancellationTokenSource lifetime = new CancellationTokenSource();

        /// <summary>
        /// Returns once the video is created; the worker then reports straight away, without
        /// xunit's synchronization context, and sets stored at 1.
        /// </summary>
        private void Upload(string title, bool cancelMidway = false)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // Under xunit's context, progress would be posted back to it. With the context
            // cleared, the callback runs on the worker and can set stored while the test thread
            // blocks.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                ICPWinYoutubeUpload.Upload(video, title, "Sun & rain = 50/50", "weather", lifetime.Token, p =>
                {
                    // The list is written on the worker and read by the test thread.
                    lock (progress)
                        progress.Add(p);
                    // Cancel after the first non-zero report, so part of the file has been sent
                    // but not all of it.
                    if (cancelMidway && p > 0)
                        lifetime.Cancel();
                    if (p >= 1)
                        stored.Set();
                });
            }
            finally
            {
                // Restored whatever happens, so the rest of the test runs under xunit's context
                // again.
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public void UploadsTheFileWholeWithItsTitleAndDescription()
        {
            string folderOfService = Path.Combine(folder, "service");
            using (var server = new VideoUploadServer(port, folderOfService))
            {
                server.Start();
                Upload("Sää huomenna");

                // The bound keeps a broken upload from hanging the run.
                Assert.True(stored.Wait(30000));
                Assert.Equal(0, progress.First());
                // Progress never goes backwards.
                Assert.Equal(progress.OrderBy(p => p), progress);
            }
            // The service stores its first video under "1". The file is read after the server is
            // disposed.
            XElement metadata = XElement.Load(Path.Combine(folderOfService, "1", "video.xml"));
            // A non-ASCII title and "&" in the description must survive the round trip unchanged.
            Assert.Equal("Sää huomenna", (string)metadata.Element("title"));
            Assert.Equal("Sun & rain = 50/50", (string)metadata.Element("description"));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folderOfService, "1", "Weather.wmv")));
        }

        [Fact]
        public void AFailingUploadThrowsApplicationExceptionBeforeAnyProgress()
        {
            // Nobody listening.
            Assert.Throws<ApplicationException>(() => Upload("Weather"));
            using (var server = new VideoUploadServer(port, Path.Combine(folder, "service")))
            {
                server.Start();
                // The service refuses a video without a title.
                Assert.Throws<ApplicationException>(() => Upload(""));
            }
            // Both failures occur before the first progress report.
            Assert.Empty(progress);
        }

        [Fact]
        public void CancellingStopsTheUpload()
        {
            string folderOfService = Path.Combine(folder, "service");
            using (var server = new VideoUploadServer(port, folderOfService))
            {
                server.Start();
                Upload("Weather", cancelMidway: true);

                // Uncancelled, the file is stored well within this time.
                Assert.False(stored.Wait(3000));
                Assert.True(lifetime.IsCancellationRequested);
            }
            // A cancelled upload leaves no partial file behind.
            Assert.False(File.Exists(Path.Combine(folderOfService, "1", "Weather.wmv")));
        }
    }
}
