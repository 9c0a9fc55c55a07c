/*
 * Turns captured VideoFrames into one reusable WriteableBitmap for display. The bitmap is
 * reallocated only when the frame size changes. Each call overwrites the bitmap's pixels in place
 * and returns that same instance, so an earlier result always shows the latest frame.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public class FrameCache
    {
        WriteableBitmap liveFrameCache;

        public FrameCache()
        {
        }

        public WriteableBitmap CopyFrame(VideoFrame frame)
        {
            // The bitmap is 24-bit BGR at 96 DPI, matching three bytes per pixel in the frame
            // data.
            if (liveFrameCache == null || liveFrameCache.PixelWidth != frame.Width || liveFrameCache.PixelHeight != frame.Height)
            {
                liveFrameCache = new WriteableBitmap(frame.Width, frame.Height, 96, 96, PixelFormats.Bgr24, null);
            }
            
            // The back buffer is written only between Lock and Unlock. Marking the whole area
            // dirty makes WPF redraw the full frame.
            liveFrameCache.Lock();
            CopyMemory(liveFrameCache.BackBuffer, frame.Data, (uint)frame.DataLength );
            liveFrameCache.AddDirtyRect( new Int32Rect(0, 0, liveFrameCache.PixelWidth, liveFrameCache.PixelHeight) );
            liveFrameCache.Unlock();
            return liveFrameCache;
        }

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
    }
}
