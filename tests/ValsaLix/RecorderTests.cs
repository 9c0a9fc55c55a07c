using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ValsaLix.NewRecordingStudio;
using ValsaLix.NewRecordingStudio.MediaCapture;
using ValsaLix.NewRecordingStudio.VideoRecording;
using Xunit;

namespace Tests.ValsaLix
{
    // Recorder2 -> WmvEncoding -> the WindowsMediaLib stand-in; the CopyMemory imports need tests/mono.config under Mono.
    public class RecorderTests : IDisposable
    {
        /// <summary>
        /// These are the stream numbers of video and audio and the clean-point flag, as they appear
        /// in the written samples.
        /// </summary>
        private const int VideoStream = 1, AudioStream = 2, CleanPoint = 1;

        /// <summary>
        /// The name is unique per test. File.Delete does not throw when a test wrote no file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N") + ".wmv");

        public void Dispose()
        {
            File.Delete(file);
        }

        private sealed class Sample
        {
            public short Stream;
            public long Time;
            public int Flags;
            public byte[] Data;
        }

        // ValsaLix types stay out of the signatures of public test classes: xunit's discovery reads those,
        // and an early ValsaLix.exe load breaks Mono's WCF contract lookup (tests/SendErrorReport).
        private static class Media
        {
            public static RefCounted<VideoFrame> Frame(byte fill)
            {
                // 24-bit pixels: 160 * 120 * 3 = 57600 bytes.
                var frame = new VideoFrame(160, 120, 160 * 120 * 3, false);
                Capture(fill, frame.DataLength, frame.CopyFrom);
                return frame.RefCount();
            }

            // 100 ms of 16-bit stereo at 44.1 kHz.
            public static RefCounted<AudioBuffer> Audio(byte fill)
            {
                // 44100 Hz * 2 channels * 2 bytes = 176400 bytes per second, so 17640 bytes last
                // 100 ms.
                var buffer = new AudioBuffer(44100, 16, 2, 17640);
                Capture(fill, buffer.DataLength, buffer.CopyFrom);
                return buffer.RefCount();
            }

            private static void Capture(byte fill, int length, Action<IntPtr> copyFrom)
            {
                // The memory is freed right after copyFrom, so copyFrom has to copy the data
                // rather than keep the pointer.
                IntPtr data = Marshal.AllocHGlobal(length);
                Marshal.Copy(Enumerable.Repeat(fill, length).ToArray(), 0, data, length);
                copyFrom(data);
                Marshal.FreeHGlobal(data);
            }
        }

        // The container layout is documented at the top of stubs/WindowsMediaLib/Writer.cs.
        private List<Sample> ReadSamples()
        {
            var samples = new List<Sample>();
            // UTF-8 matches the default encoding BinaryWriter uses for strings.
            using (var r = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
            {
                Assert.Equal("SWMV", Encoding.ASCII.GetString(r.ReadBytes(4)));
                // Two ints and a bool of the header are skipped.
                r.ReadInt32();
                r.ReadInt32();
                r.ReadBoolean();
                int streams = r.ReadInt32();
                for (int i = 0; i < streams; i++)
                {
                    // Stream number and connection name, then 4 + 4 + 8 + 2 bytes for bitrate,
                    // buffer window, key frame spacing and quality, in the order
                    // StreamConfig.Write puts them.
                    r.ReadInt16();
                    r.ReadString();
                    r.ReadBytes(4 + 4 + 8 + 2);
                    int properties = r.ReadInt32();
                    for (int p = 0; p < properties; p++)
                    {
                        r.ReadString();
                        r.ReadInt32();
                        r.ReadBytes(r.ReadInt32());
                    }
                    // Each stream carries two media types.
                    SkipMediaType(r);
                    SkipMediaType(r);
                }
                // A marker byte of 1 comes before each sample. Any other byte ends the list, and
                // the sample count that follows is checked against the samples read.
                while (r.ReadByte() == 1)
                {
                    var s = new Sample { Stream = r.ReadInt16(), Time = r.ReadInt64(), Flags = r.ReadInt32() };
                    s.Data = r.ReadBytes(r.ReadInt32());
                    samples.Add(s);
                }
                Assert.Equal(samples.Count, r.ReadInt32());
            }
            return samples;
        }

        private static void SkipMediaType(BinaryReader r)
        {
            // Three GUIDs of 16 bytes, two bools and the sample size: 48 + 2 + 4 = 54 bytes,
            // followed by the format length and the format block.
            r.ReadBytes(3 * 16 + 2 + 4);
            r.ReadBytes(r.ReadInt32());
        }

        private static void AssertSample(Sample s, int stream, int ms, int flags, byte fill)
        {
            Assert.Equal(stream, s.Stream);
            // Times are in 100-ns ticks, so 100 ms is 1000000.
            Assert.Equal(TimeSpan.FromMilliseconds(ms).Ticks, s.Time);
            Assert.Equal(flags, s.Flags);
            Assert.True(s.Data.All(b => b == fill));
        }

        [Fact]
        public void QueuesFramesUntilAudioArrivesThenWritesAllInOrder()
        {
            var frame1 = Media.Frame(1);
            using (var recorder = new Recorder2(RecorderMode.AudioAndVideo, file))
            {
                recorder.AppendVideoFrame(frame1, TimeSpan.FromMilliseconds(0));
                recorder.AppendVideoFrame(Media.Frame(2), TimeSpan.FromMilliseconds(40));
                // The capture releases its reference; the queue keeps the frame alive.
                frame1.Release();
                Assert.NotEqual(IntPtr.Zero, frame1.Value.Data);
                // Video is only queued until audio arrives, so the writer has not created the file
                // yet.
                Assert.False(File.Exists(file));

                recorder.AppendAudioSample(Media.Audio(10));
                // Written and released by the queue: the last reference is gone.
                Assert.Equal(IntPtr.Zero, frame1.Value.Data);
                recorder.AppendAudioSample(Media.Audio(11));
                recorder.AppendVideoFrame(Media.Frame(3), TimeSpan.FromMilliseconds(80));
            }

            List<Sample> samples = ReadSamples();
            Assert.Equal(5, samples.Count);
            AssertSample(samples[0], VideoStream, 0, CleanPoint, 1);
            AssertSample(samples[1], VideoStream, 40, CleanPoint, 2);
            // Audio is stamped by the running sum of the buffers' durations.
            AssertSample(samples[2], AudioStream, 0, 0, 10);
            AssertSample(samples[3], AudioStream, 100, 0, 11);
            // Samples are written in the order they arrive, so the frame at 80 ms follows the
            // audio at 100 ms.
            AssertSample(samples[4], VideoStream, 80, CleanPoint, 3);
        }

        [Fact]
        public void WritesNothingWithoutBothVideoAndAudio()
        {
            var frame = Media.Frame(1);
            using (var recorder = new Recorder2(RecorderMode.AudioAndVideo, file))
            {
                recorder.AppendVideoFrame(frame, TimeSpan.Zero);
                frame.Release();
            }
            Assert.False(File.Exists(file));
            // The queue's reference went with the recorder.
            Assert.Equal(IntPtr.Zero, frame.Value.Data);
        }

        [Fact]
        public void VideoOnlyDiscardsAudioAndReleasesWhatItQueued()
        {
            var audio = Media.Audio(10);
            using (var recorder = new Recorder2(RecorderMode.VideoOnly, file))
            {
                recorder.AppendAudioSample(audio);
                audio.Release();
                recorder.AppendVideoFrame(Media.Frame(1), TimeSpan.Zero);
                // Audio that came before the first frame was dropped, and its last reference was
                // released.
                Assert.Equal(IntPtr.Zero, audio.Value.Data);
                // The file has no audio stream to write to.
                recorder.AppendAudioSample(Media.Audio(11));
            }

            AssertSample(ReadSamples().Single(), VideoStream, 0, CleanPoint, 1);
        }

        [Fact]
        public void SkipsAFrameTheWriterRefusesForItsTimestamp()
        {
            using (var recorder = new Recorder2(RecorderMode.VideoOnly, file))
            {
                recorder.AppendVideoFrame(Media.Frame(1), TimeSpan.FromMilliseconds(40));
                // This frame is earlier than the 40 ms before it, so the writer refuses it and it
                // is skipped. The frame at 60 ms is still written.
                recorder.AppendVideoFrame(Media.Frame(2), TimeSpan.FromMilliseconds(20));
                recorder.AppendVideoFrame(Media.Frame(3), TimeSpan.FromMilliseconds(60));
            }

            List<Sample> samples = ReadSamples();
            Assert.Equal(2, samples.Count);
            AssertSample(samples[0], VideoStream, 40, CleanPoint, 1);
            AssertSample(samples[1], VideoStream, 60, CleanPoint, 3);
        }
    }
}
