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
        private readonly string folder = Path.Combine(Path.GetTempPath(), "uploads-" + Guid.NewGuid().ToString("N"));
        private readonly string video;
        private readonly byte[] bytes = new byte[300000];
        private readonly int port;

        public UploadTests()
        {
            Directory.CreateDirectory(folder);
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

        private double[] Upload(string title, bool cancelMidway = false)
        {
            // Progress is reported straight away, without xunit's synchronization context.
            var progress = new List<double>();
            var lifetime = new CancellationTokenSource();
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                ICPWinYoutubeUpload.Upload(video, title, "Sun & rain = 50/50", "weather", lifetime.Token, p =>
                {
                    progress.Add(p);
                    if (cancelMidway && p > 0)
                        lifetime.Cancel();
                });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            return progress.ToArray();
        }

        [Fact]
        public void UploadsTheFileWholeWithItsTitleAndDescription()
        {
            string stored = Path.Combine(folder, "service");
            using (var server = new VideoUploadServer(port, stored))
            {
                server.Start();
                double[] progress = Upload("Sää huomenna");

                Assert.Equal(0, progress.First());
                Assert.Equal(1, progress.Last());
                Assert.Equal(progress.OrderBy(p => p), progress);
            }
            XElement metadata = XElement.Load(Path.Combine(stored, "1", "video.xml"));
            Assert.Equal("Sää huomenna", (string)metadata.Element("title"));
            Assert.Equal("Sun & rain = 50/50", (string)metadata.Element("description"));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(stored, "1", "Weather.wmv")));
        }

        [Fact]
        public void AFailingUploadThrowsApplicationException()
        {
            // Nobody listening.
            Assert.Throws<ApplicationException>(() => Upload("Weather"));
            using (var server = new VideoUploadServer(port, Path.Combine(folder, "service")))
            {
                server.Start();
                // The service refuses a video without a title.
                Assert.Throws<ApplicationException>(() => Upload(""));
            }
        }

        [Fact]
        public void CancellingStopsTheUpload()
        {
            string stored = Path.Combine(folder, "service");
            using (var server = new VideoUploadServer(port, stored))
            {
                server.Start();
                double[] progress = Upload("Weather", cancelMidway: true);

                Assert.DoesNotContain(1.0, progress);
            }
            Assert.False(File.Exists(Path.Combine(stored, "1", "Weather.wmv")));
        }
    }
}
