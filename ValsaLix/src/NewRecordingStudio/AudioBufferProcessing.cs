using ValsaLix.NewRecordingStudio.MediaCapture;

using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValsaLix.NewRecordingStudio
{
    public static class AudioBufferProcessing
    {
        // return the maximum sample in the buffer. Only supports 16-bit buffers.
        public static double MaxSample(AudioBuffer buffer)
        {
            double maxVal = 0.0f;

            if (buffer.BitsPerSample == 16)
            {
                // Samples are little-endian signed 16-bit. Any other depth, or an empty buffer,
                // returns 0.
                for (int i = 0; i < buffer.DataLength; i += 2)
                {
                    short sample = (short)((Marshal.ReadByte(buffer.Data, i + 1) << 8) | Marshal.ReadByte(buffer.Data, i));
                    // Dividing by 32768 keeps the result within 0..1, so -32768 gives exactly 1.0.
                    var normSample = (float)sample / 32768.0f;
                    maxVal = Math.Max(maxVal, Math.Abs(normSample));
                }
            }

            return maxVal;
        }
    }
}
