// Stand-in for the buffer types of the MediaSources capture library: a captured video frame
// and a captured block of audio, each readable only inside WithData.
using System;

namespace MediaSources
{
    public interface IVideoBuffer
    {
        int MediaWidth { get; }
        int MediaHeight { get; }
        /// <summary>Picture aspect of the source, e.g. 4 and 3.</summary>
        int XAspect { get; }
        int YAspect { get; }
        int NumBytes { get; }
        /// <summary>True when the rows are stored bottom-up.</summary>
        bool VerticalFlip { get; }
        /// <summary>The pointer is valid only during the call.</summary>
        void WithData(Action<IntPtr> action);
    }

    public interface IAudioBuffer
    {
        int SamplesPerSecond { get; }
        int BitsPerSample { get; }
        int NumChannels { get; }
        int NumBytes { get; }
        /// <summary>The pointer is valid only during the call.</summary>
        void WithData(Action<IntPtr> action);
    }

    /// <summary>
    /// A block of unmanaged memory that a capture thread refills and hands out for one callback at a time.
    /// </summary>
    internal class CaptureBuffer : IVideoBuffer, IAudioBuffer
    {
        private readonly IntPtr data;

        public CaptureBuffer(int numBytes)
        {
            NumBytes = numBytes;
            data = System.Runtime.InteropServices.Marshal.AllocHGlobal(numBytes);
        }

        public int MediaWidth { get; set; }
        public int MediaHeight { get; set; }
        public int XAspect { get; set; }
        public int YAspect { get; set; }
        public bool VerticalFlip { get; set; }
        public int SamplesPerSecond { get; set; }
        public int BitsPerSample { get; set; }
        public int NumChannels { get; set; }
        public int NumBytes { get; private set; }

        public IntPtr Data
        {
            get { return data; }
        }

        public void WithData(Action<IntPtr> action)
        {
            action(data);
        }

        public void Free()
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(data);
        }
    }
}
