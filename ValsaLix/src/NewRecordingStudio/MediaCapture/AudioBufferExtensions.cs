/*
 * Computes how long an audio buffer plays from its byte length and format.
 */
using System;

namespace ValsaLix.NewRecordingStudio.MediaCapture
{
    public static class AudioBufferExtensions
    {
        public static TimeSpan GetDuration(this AudioBuffer buffer)
        {
            int samples = buffer.DataLength * 8 / buffer.BitsPerSample / buffer.NumChannels;
            // For example, 17640 bytes of 16-bit stereo at 44100 Hz give 4410 samples, which is
            // 0.1 s.
            long ticks = samples * TimeSpan.TicksPerSecond / buffer.SamplesPerSecond;
            return TimeSpan.FromTicks(ticks);
        }
    }
}
