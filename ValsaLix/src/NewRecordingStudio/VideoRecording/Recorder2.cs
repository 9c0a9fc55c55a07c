using ValsaLix.NewRecordingStudio.MediaCapture;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;


namespace ValsaLix.NewRecordingStudio.VideoRecording
{
    // serializes audio and video data into a wmv file

    public class Recorder2 : IDisposable
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] uint Length);

        /// <summary>
        /// Frames and buffers wait here until the encoder can be created. Each entry holds its own
        /// reference.
        /// </summary>
        Queue<Tuple<TimeSpan, RefCounted<VideoFrame>>> videoFrames = new Queue<Tuple<TimeSpan, RefCounted<VideoFrame>>>();
        Queue<RefCounted<AudioBuffer>> audioBuffers = new Queue<RefCounted<AudioBuffer>>();

        TimeSpan audioOffset = TimeSpan.Zero;

        RecorderMode mode;
        string filename;

        WmvEncoderState encoderState = null;

        public Recorder2(RecorderMode mode, string filename)
        {
            this.mode = mode;
            this.filename = filename;
        }

        /// <summary>
        /// The file is ended only if an encoder was ever created; otherwise nothing is written and
        /// the queued frames and buffers are released.
        /// </summary>
        public void Dispose()
        {
            if (this.encoderState != null)
            {
                WmvEncoding.End(encoderState);
                this.encoderState = null;
            }
            foreach (var entry in this.videoFrames)
                entry.Item2.Release();
            this.videoFrames.Clear();
            foreach (var buffer in this.audioBuffers)
                buffer.Release();
            this.audioBuffers.Clear();
        }

        /// <summary>
        /// The encoder needs the first frame's size and, with audio, the first buffer's format, so
        /// it is created only once those have arrived.
        /// </summary>
        void InitIfPossible()
        {
            switch (mode)
            {
                case RecorderMode.VideoOnly:
                    if (videoFrames.Any())
                    {
                        VideoFrame f = videoFrames.Peek().Item2.Value;
                        // Fixed at 15 frames per second and 24-bit RGB. The audio arguments are
                        // passed, but audio is switched off.
                        encoderState = WmvEncoding.CreateEncoder(filename, f.Width, f.Height, 15, System.Drawing.Imaging.PixelFormat.Format24bppRgb, false, 44100, 1, 16);
                        WmvEncoding.Begin(encoderState);
                    }
                    break;
                case RecorderMode.AudioAndVideo:
                    if (videoFrames.Any() && audioBuffers.Any())
                    {
                        VideoFrame v = videoFrames.Peek().Item2.Value;
                        AudioBuffer a = audioBuffers.Peek().Value;
                        encoderState = WmvEncoding.CreateEncoder(filename, v.Width, v.Height, 15, System.Drawing.Imaging.PixelFormat.Format24bppRgb, true,
                            a.SamplesPerSecond, a.NumChannels, a.BitsPerSample);
                        WmvEncoding.Begin(encoderState);
                    }
                    break;
                default:
                    throw new ArgumentException("unrecognized recorder mode: " + mode.ToString());
            }

            // write all the queued samples
            if (this.encoderState != null)
            {
                // Queued frames go out in arrival order with their own offsets, and the queue's
                // reference is released after each write.
                foreach (var entry in this.videoFrames)
                {
                    long timestamp = entry.Item1.Ticks;
                    WriteVideoSample(encoderState, timestamp, entry.Item2.Value);
                    entry.Item2.Release();
                }
                this.videoFrames.Clear();

                if (this.mode == RecorderMode.AudioAndVideo)
                {
                    foreach (var buffer in this.audioBuffers)
                    {
                        WriteAudioSample(encoderState, buffer.Value);
                        buffer.Release();
                    }
                }
                else
                {
                    // In video-only mode, queued audio is discarded.
                    foreach (var buffer in this.audioBuffers)
                        buffer.Release();
                }
                this.audioBuffers.Clear();
            }
        }

        public void AppendVideoFrame(RefCounted<VideoFrame> frame, TimeSpan offset)
        {
            if (encoderState == null)
            {
                // save this video frame until we are initialized
                frame.AddRef();
                this.videoFrames.Enqueue(new Tuple<TimeSpan, RefCounted<VideoFrame>>(offset, frame));
                InitIfPossible();
            }
            else
            {
                WriteVideoSample(encoderState, offset.Ticks, frame.Value);
            }
        }

        public void AppendAudioSample(RefCounted<AudioBuffer> buffer)
        {
            if (this.encoderState == null)
            {
                // save this audio buffer until we are initialized
                buffer.AddRef();
                audioBuffers.Enqueue(buffer);
                InitIfPossible();
            }
            // In video-only mode the file has no audio stream, so audio is not written.
            else if (this.mode == RecorderMode.AudioAndVideo)
            {
                WriteAudioSample(this.encoderState, buffer.Value);
            }
        }

        void WriteVideoSample(WmvEncoderState encoder, long timestamp, VideoFrame frame)
        {
            // Stream 0 is video and stream 1 is audio. The frame's full DataLength is copied into
            // the encoder's sample.
            WmvEncoding.WriteSample(encoder, 0, timestamp, frame.DataLength, true, wmvSample =>
            {
                CopyMemory(wmvSample, frame.Data, (uint)frame.DataLength);
            });
        }

        void WriteAudioSample(WmvEncoderState encoder, AudioBuffer buffer)
        {
            // Audio timestamps come from the running sum of buffer durations, not from capture
            // time: three 100 ms buffers are stamped 0, 100 and 200 ms.
            long timestamp = audioOffset.Ticks;
            // increment the offset so we don't write two overlapping samples in convert
            audioOffset += buffer.GetDuration();

            WmvEncoding.WriteSample(encoder, 1, timestamp, buffer.DataLength, false, wmvSampleBuffer =>
            {
                CopyMemory(wmvSampleBuffer, buffer.Data, (uint)buffer.DataLength);
            });
        }
    }
}
