/*
 * Copies frames and audio blocks handed out by the capture source into owned VideoFrame and
 * AudioBuffer objects, so the data outlives the source's callback. Video whose pixel size
 * disagrees with its configured aspect ratio is first redrawn at a corrected width through GDI+
 * bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace ValsaLix.NewRecordingStudio.MediaCapture
{
    internal static class BufferBuilders
    {
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        public static VideoFrame MakeVideoFrame(MediaSources.IVideoBuffer buffer)
        {
            VideoFrame result = null;

            buffer.WithData(data =>
            {
                double bufferAspect = (double)buffer.MediaWidth / (double)buffer.MediaHeight;
                double configuredAspect = ((double)buffer.XAspect / (double)buffer.YAspect);

                // How different are the aspects?
                bool workAround = Math.Abs(bufferAspect - configuredAspect) > 0.001;

                // Differences above 0.001 count as a mismatch; for example, a 640x480 buffer
                // (1.333) configured as 16:9 (1.778) takes this path.
                if (workAround)
                {
                    var src = new Bitmap(buffer.MediaWidth, buffer.MediaHeight, PixelFormat.Format24bppRgb);
                    var srcData = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, src.PixelFormat);
                    // NumBytes bytes go straight into the locked bitmap, so the source layout must
                    // match its 24-bit rows and stride.
                    CopyMemory(srcData.Scan0, data, (uint)(buffer.NumBytes));
                    src.UnlockBits(srcData);

                    // Assume the height is right and derive the width from the configured aspect
                    var newWidth = buffer.MediaHeight * buffer.XAspect / buffer.YAspect;
                    // The width is integer math from the height: 480 rows at 16:9 give 480*16/9 =
                    // 853 columns, and DrawImage does the scaling.
                    var copy = new Bitmap(newWidth, buffer.MediaHeight, PixelFormat.Format24bppRgb);
                    BitmapData copyData;
                    using (var g = Graphics.FromImage(copy))
                    {
                        g.DrawImage(src, new Rectangle(0, 0, copy.Width, copy.Height));
                    }

                    src.Dispose();
                    copyData = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly, copy.PixelFormat);
                    // The frame length comes from the copy's stride times its height, which
                    // includes any row padding GDI+ adds.
                    result = new VideoFrame(newWidth, buffer.MediaHeight, copyData.Stride * copyData.Height, buffer.VerticalFlip);
                    result.CopyFrom(copyData.Scan0);
                    copy.UnlockBits(copyData);
                    copy.Dispose();
                }
                else
                {
                    result = new VideoFrame(buffer.MediaWidth, buffer.MediaHeight, buffer.NumBytes, buffer.VerticalFlip);
                    result.CopyFrom(data);
                }
            });

            return result;
        }


        public static AudioBuffer MakeAudioBuffer(MediaSources.IAudioBuffer source)
        {
            AudioBuffer result = null;

            // result stays null unless WithData runs the callback, which does the allocation and
            // copy while the source data is available.
            source.WithData(data =>
            {
                result = new AudioBuffer(
                    source.SamplesPerSecond,
                    source.BitsPerSample,
                    source.NumChannels,
                    source.NumBytes);
                result.CopyFrom(data);
            });

            return result;
        }
    }
}
