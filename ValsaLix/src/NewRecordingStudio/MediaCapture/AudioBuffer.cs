/*
 * Holds one block of raw audio in unmanaged memory, together with its sample rate, sample size and
 * channel count. The block is sized once at construction and filled by a raw copy.
 */
using System;

namespace ValsaLix.NewRecordingStudio.MediaCapture
{
    public class AudioBuffer : IDisposable
    {
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        public int SamplesPerSecond { get; private set; }
        public int BitsPerSample { get; private set; }
        public int NumChannels { get; private set; }
        public IntPtr Data { get; private set; }
        public int DataLength { get; private set; }

        public AudioBuffer(int samplesPerSecond, int bitsPerSample, int numChannels, int dataLength)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            NumChannels = numChannels;
            DataLength = dataLength;
            // The block is allocated with exactly dataLength bytes and is never resized, so every
            // later copy uses this length.
            Data = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataLength);
        }

        public void CopyFrom(IntPtr source)
        {
            // Copies DataLength bytes, so source must point to at least that many readable bytes.
            CopyMemory(Data, source, (uint)DataLength);
        }

        ~AudioBuffer()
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
