using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using MediaSources;
using ValsaLix;
using ValsaLix.NewRecordingStudio;
using ValsaLix.NewRecordingStudio.Controllers;
using ValsaLix.NewRecordingStudio.MediaCapture;
using Xunit;

namespace Tests.ValsaLix
{
    // The rules the recording studio's setup and recording rest on.
    public class StudioRuleTests
    {
        /// <summary>
        /// A compressed format's code. The other formats here use 0.
        /// </summary>
        private const int MJPG = 0x47504A4D;

        [Fact]
        public void OnlyTheLeastCompressedFormatsAreOfferedAndTheBestIsTheWidestUpTo640()
        {
            var formats = new[]
            {
                new VideoStreamFormat(1280, 720, 0, 5, 30),
                new VideoStreamFormat(640, 480, 0, 5, 30),
                new VideoStreamFormat(320, 240, 0, 5, 30),
                new VideoStreamFormat(1920, 1080, MJPG, 5, 30),
            };

            // The 1080p format drops out for being compressed. The rest keep their input order.
            Assert.Equal(formats.Take(3), VideoFormats.GetUserVisibleFormats(formats));
            // 640 is the widest width that does not exceed 640.
            Assert.Equal(formats[1], VideoFormats.GetBestFormat(formats));
        }

        [Fact]
        public void WithNothingUpTo640WideTheBestFormatIsTheNarrowest()
        {
            var formats = new[]
            {
                new VideoStreamFormat(1280, 720, 0, 5, 30),
                new VideoStreamFormat(800, 600, 0, 5, 30),
                // Narrow enough, but compressed: not offered.
                new VideoStreamFormat(640, 480, MJPG, 5, 30),
            };

            // Of the offered formats, 800 is the narrowest. The 640 one would win if compression
            // were ignored.
            Assert.Equal(formats[1], VideoFormats.GetBestFormat(formats));
        }

        [Fact]
        public void TheLevelMeterReadsTheLoudest16BitSampleAndDurationFollowsTheFormat()
        {
            // The loudest sample counts by magnitude, so a negative one counts too: 16384 / 32768
            // = 0.5.
            short[] samples = { 1000, -16384, 8192, 0 };
            // The size is in bytes: 4 samples × 2 bytes = 8 bytes, which is 2 stereo frames.
            using (var buffer = new AudioBuffer(22050, 16, 2, samples.Length * 2))
            using (var eightBit = new AudioBuffer(22050, 8, 2, 8))
            {
                Marshal.Copy(samples, 0, buffer.Data, samples.Length);
                Marshal.Copy(Enumerable.Repeat((byte)255, 8).ToArray(), 0, eightBit.Data, 8);

                Assert.Equal(0.5, AudioBufferProcessing.MaxSample(buffer));
                // Full-scale 8-bit data reads 0, so only 16-bit data is measured.
                Assert.Equal(0, AudioBufferProcessing.MaxSample(eightBit));
                // 2 stereo frames at 22.05 kHz.
                Assert.Equal(TimeSpan.FromTicks(2 * TimeSpan.TicksPerSecond / 22050), buffer.GetDuration());
            }
        }

        [Fact]
        public void ZoomToRectCentresTheLargestRectangleOfTheAspect()
        {
            var square = new Rectangle(10, 20, 100, 100);

            // 4:3 fits as 100×75. The spare 25 is split around it, and 20 + 12.5 truncates to 32.
            // For 1:2 the result is 50 wide, at 10 + 25 = 35.
            Assert.Equal(new Rectangle(10, 32, 100, 75), DrawingUtil.ZoomToRect(new Size(4, 3), square));
            Assert.Equal(new Rectangle(35, 20, 50, 100), DrawingUtil.ZoomToRect(new Size(1, 2), square));
        }

        [Fact]
        public void ASelectionCellPassesOnChangesOnly()
        {
            var cell = new MemoryCell<Maybe<VideoStreamFormat>>(Maybe<VideoStreamFormat>.Empty);
            var seen = new List<Maybe<VideoStreamFormat>>();
            using (cell.FromNow.Subscribe(seen.Add))
            {
                cell.Value = Maybe<VideoStreamFormat>.Empty;
                // VideoStreamFormat is compared by value, not by reference.
                cell.Value = new VideoStreamFormat(640, 480, 0, 5, 30).ToMaybe();
                // The camera's format list enumerated again: an equal format is no change.
                cell.Value = new VideoStreamFormat(640, 480, 0, 5, 30).ToMaybe();
                cell.Value = new VideoStreamFormat(640, 480, 0, 5, 15).ToMaybe();
            }

            Assert.Equal(new[] { "None", "30", "15" },
                seen.Select(m => m.HasValue ? m.Value.MaxFrameRate.ToString() : "None"));
        }

        [Fact]
        public void StoppingDisposesInTheOrderThingsWereAdded()
        {
            var order = new List<string>();
            var lifetime = CompositeDisposable.Empty;
            lifetime += new AnonymousDisposable(() => order.Add("clicks"));
            lifetime += new AnonymousDisposable(() => order.Add("camera feed"));
            lifetime += new AnonymousDisposable(() => order.Add("recorder"));

            // Order matters: the resource added last is disposed last.
            lifetime.Dispose();

            Assert.Equal(new[] { "clicks", "camera feed", "recorder" }, order);
        }
    }
}
