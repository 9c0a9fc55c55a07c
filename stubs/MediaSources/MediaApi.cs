// Stand-in for the MediaSources capture library's entry point: it offers one synthetic camera and
// one synthetic microphone instead of real capture devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MediaSources
{
    /// <summary>
    /// Stream ids: 1 is the camera, 2 the microphone. The camera delivers 32-bit BGRA frames of a
    /// moving disc on pure green (0, 255, 0); the microphone delivers 100 ms blocks of a 440 Hz
    /// tone as 16-bit mono PCM at 44100 Hz. Callbacks run on the capture threads.
    /// </summary>
    public class MediaApi
    {
        private const int CameraId = 1;
        private const int MicrophoneId = 2;
        private const int MJPG = 0x47504A4D; // 'MJPG'

        private const int AudioSampleRate = 44100;
        private const double ToneHz = 440.0;
        private static readonly TimeSpan AudioBlock = TimeSpan.FromMilliseconds(100);

        private static readonly VideoStreamFormat[] cameraFormats =
        {
            new VideoStreamFormat(320, 240, 0, 5, 30),
            new VideoStreamFormat(640, 480, 0, 5, 30),
            new VideoStreamFormat(1280, 720, 0, 5, 10),
            new VideoStreamFormat(1280, 720, MJPG, 5, 30),
            new VideoStreamFormat(1920, 1080, MJPG, 5, 30),
        };

        private readonly object sync = new object();
        private readonly List<Tuple<Action<int>, Action<int>>> deviceListeners = new List<Tuple<Action<int>, Action<int>>>();
        private readonly Dictionary<CaptureThread, string> runningVideo = new Dictionary<CaptureThread, string>();

        /// <summary>
        /// Reports the present cameras through onStreamAdded before returning. The synthetic devices
        /// never come or go, so nothing is reported later; disposing ends the subscription.
        /// </summary>
        public IDisposable ListenForVideoStreams(Action<int> onStreamAdded, Action<int> onStreamRemoved)
        {
            return ListenForStreams(CameraId, onStreamAdded, onStreamRemoved);
        }

        public IDisposable ListenForAudioStreams(Action<int> onStreamAdded, Action<int> onStreamRemoved)
        {
            return ListenForStreams(MicrophoneId, onStreamAdded, onStreamRemoved);
        }

        private IDisposable ListenForStreams(int presentStream, Action<int> onStreamAdded, Action<int> onStreamRemoved)
        {
            var listener = Tuple.Create(onStreamAdded, onStreamRemoved);
            lock (sync)
                deviceListeners.Add(listener);
            onStreamAdded(presentStream);
            return new Subscription(() =>
            {
                lock (sync)
                    deviceListeners.Remove(listener);
            });
        }

        public string GetStreamFriendlyName(int streamId)
        {
            switch (streamId)
            {
                case CameraId:
                    return "Synthetic Camera";
                case MicrophoneId:
                    return "Synthetic Microphone";
                default:
                    throw new ArgumentException("No capture stream with id " + streamId, "streamId");
            }
        }

        public IEnumerable<VideoStreamFormat> GetSupportedVideoFormats(int videoStreamId)
        {
            CheckStream(videoStreamId, CameraId);
            return cameraFormats;
        }

        /// <summary>
        /// Shows the device's name and the format it is capturing in, if any.
        /// </summary>
        public void ShowVideoPropertyPage(int videoStreamId, IntPtr owner)
        {
            CheckStream(videoStreamId, CameraId);
            string current;
            lock (sync)
                current = runningVideo.Values.LastOrDefault();

            var name = GetStreamFriendlyName(videoStreamId);
            var text = name + Environment.NewLine + Environment.NewLine +
                "Format: " + (current ?? "not capturing");
            System.Windows.Forms.MessageBox.Show(owner == IntPtr.Zero ? null : new OwnerWindow(owner), text, name + " Properties");
        }

        /// <summary>
        /// Delivers frames of the given format at fps (kept within the format's frame rate range)
        /// until the result is disposed. Each frame is 32-bit BGRA, top-down.
        /// </summary>
        public IDisposable ListenToVideoStream(int videoStreamId, Action<IVideoBuffer> onVideo, Action onStarted, Action onStopped, VideoStreamFormat format, double fps)
        {
            CheckStream(videoStreamId, CameraId);
            if (format == null || !cameraFormats.Contains(format))
                throw new ArgumentException("Format not supported by " + GetStreamFriendlyName(videoStreamId) + ": " + format, "format");
            if (!(fps > 0))
                throw new ArgumentOutOfRangeException("fps");
            fps = Math.Max(format.MinFrameRate, Math.Min(format.MaxFrameRate, fps));

            var width = format.Width;
            var height = format.Height;
            var gcd = Gcd(width, height);
            var buffer = new CaptureBuffer(width * height * 4)
            {
                MediaWidth = width,
                MediaHeight = height,
                XAspect = width / gcd,
                YAspect = height / gcd,
                VerticalFlip = false,
            };
            var pixels = new int[width * height];

            CaptureThread capture = null;
            capture = new CaptureThread(
                TimeSpan.FromSeconds(1.0 / fps),
                frameIndex =>
                {
                    DrawTestPicture(pixels, width, height, frameIndex / fps);
                    Marshal.Copy(pixels, 0, buffer.Data, pixels.Length);
                    onVideo(buffer);
                },
                onStarted,
                () =>
                {
                    lock (sync)
                        runningVideo.Remove(capture);
                    buffer.Free();
                    onStopped();
                });
            lock (sync)
                runningVideo[capture] = format + " at " + fps + " fps";
            capture.Start();
            return capture;
        }

        /// <summary>
        /// Delivers 100 ms blocks of a continuous 440 Hz tone, 16-bit mono PCM at 44100 Hz, until
        /// the result is disposed.
        /// </summary>
        public IDisposable ListenToAudioStream(int audioStreamId, Action<IAudioBuffer> onAudio, Action onStarted, Action onStopped)
        {
            CheckStream(audioStreamId, MicrophoneId);

            var samplesPerBlock = (int)(AudioSampleRate * AudioBlock.TotalSeconds);
            var buffer = new CaptureBuffer(samplesPerBlock * 2)
            {
                SamplesPerSecond = AudioSampleRate,
                BitsPerSample = 16,
                NumChannels = 1,
            };
            var samples = new short[samplesPerBlock];

            var capture = new CaptureThread(
                AudioBlock,
                blockIndex =>
                {
                    long first = blockIndex * samplesPerBlock;
                    for (int i = 0; i < samples.Length; ++i)
                        samples[i] = (short)(8000 * Math.Sin(2 * Math.PI * ToneHz * (first + i) / AudioSampleRate));
                    Marshal.Copy(samples, 0, buffer.Data, samples.Length);
                    onAudio(buffer);
                },
                onStarted,
                () =>
                {
                    buffer.Free();
                    onStopped();
                });
            capture.Start();
            return capture;
        }

        /// <summary>
        /// A disc with a checker pattern, swinging across a pure green background, as BGRA pixels.
        /// </summary>
        private static void DrawTestPicture(int[] pixels, int width, int height, double seconds)
        {
            const int green = unchecked((int)0xFF00FF00);
            const int light = unchecked((int)0xFFE0A080);
            const int dark = unchecked((int)0xFF402080);

            for (int i = 0; i < pixels.Length; ++i)
                pixels[i] = green;

            double radius = height / 4.0;
            double cx = width / 2.0 + width / 3.0 * Math.Sin(2 * Math.PI * seconds / 4.0);
            double cy = height / 2.0 + height / 8.0 * Math.Sin(2 * Math.PI * seconds / 3.0);
            int square = Math.Max(4, height / 16);
            int shift = (int)(seconds * square * 2);

            int top = Math.Max(0, (int)(cy - radius));
            int bottom = Math.Min(height - 1, (int)(cy + radius));
            for (int y = top; y <= bottom; ++y)
            {
                double dy = y - cy;
                double half = Math.Sqrt(Math.Max(0, radius * radius - dy * dy));
                int left = Math.Max(0, (int)(cx - half));
                int right = Math.Min(width - 1, (int)(cx + half));
                int row = y * width;
                for (int x = left; x <= right; ++x)
                    pixels[row + x] = (((x + shift) / square + y / square) & 1) == 0 ? light : dark;
            }
        }

        private void CheckStream(int streamId, int expected)
        {
            if (streamId != expected)
                throw new ArgumentException("No " + (expected == CameraId ? "video" : "audio") + " stream with id " + streamId, "streamId");
        }

        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                var t = a % b;
                a = b;
                b = t;
            }
            return a;
        }

        private class Subscription : IDisposable
        {
            private Action onDispose;

            public Subscription(Action onDispose)
            {
                this.onDispose = onDispose;
            }

            public void Dispose()
            {
                var action = Interlocked.Exchange(ref onDispose, null);
                if (action != null)
                    action();
            }
        }

        private class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }

    /// <summary>
    /// A background thread that calls deliver(n) for n = 0, 1, 2, ... every interval (paced against
    /// the clock) until disposed; onStarted and onStopped run on the thread.
    /// </summary>
    internal class CaptureThread : IDisposable
    {
        private readonly TimeSpan interval;
        private readonly Action<long> deliver;
        private readonly Action onStarted;
        private readonly Action onStopped;
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private readonly Thread thread;

        public CaptureThread(TimeSpan interval, Action<long> deliver, Action onStarted, Action onStopped)
        {
            this.interval = interval;
            this.deliver = deliver;
            this.onStarted = onStarted;
            this.onStopped = onStopped;
            thread = new Thread(Run) { IsBackground = true, Name = "Synthetic capture" };
        }

        public void Start()
        {
            thread.Start();
        }

        private void Run()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                onStarted();
                for (long n = 0; ; ++n)
                {
                    deliver(n);
                    var wait = TimeSpan.FromTicks(interval.Ticks * (n + 1)) - clock.Elapsed;
                    if (stop.WaitOne(wait > TimeSpan.Zero ? wait : TimeSpan.Zero))
                        break;
                }
            }
            finally
            {
                onStopped();
            }
        }

        /// <summary>
        /// Stops delivery and waits for the thread to end (unless called from a callback on it).
        /// </summary>
        public void Dispose()
        {
            stop.Set();
            if (Thread.CurrentThread != thread && thread.IsAlive)
                thread.Join();
        }
    }
}
