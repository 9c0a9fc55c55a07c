/*
 * Holds one video frame's pixels in unmanaged memory, with the frame size and whether its rows
 * need a vertical flip. The block is sized once and filled by a raw copy.
 */
using System;

namespace ValsaLix.NewRecordingStudio.MediaCapture
{
    public class VideoFrame : IDisposable
    {
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool NeedsVerticalFlip { get; private set; }

        public readonly int BytesPerPixel = 4;

        public IntPtr Data { get; private set; }

        public int DataLength { get; private set; }

        public VideoFrame(int width, int height, int dataLength, bool needsVerticalFlip)
        {
            Width = width;
            Height = height;
            DataLength = dataLength;
            NeedsVerticalFlip = needsVerticalFlip;

            // Exactly dataLength bytes are allocated and never resized; the caller supplies this
            // length, and it is not derived from Width, Height or BytesPerPixel.
            Data = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataLength);
        }

        public void CopyFrom(IntPtr source)
        {
            // Copies DataLength bytes, so source must point to at least that many readable bytes.
            CopyMemory(Data, source, (uint)DataLength);
        }

        ~VideoFrame()
        {
            DoDispose(false);
        }

        public void Dispose()
        {
            DoDispose(true);
        }

        protected void DoDispose(bool freeManagedObjectsAlso)
        {
            // Checking and then zeroing Data makes a second Dispose, or the finalizer running
            // after Dispose, do nothing.
            if (Data != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(Data);
                Data = IntPtr.Zero;
            }
        }

    }
}
