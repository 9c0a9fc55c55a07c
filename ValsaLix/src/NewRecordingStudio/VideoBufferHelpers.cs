using ValsaLix.NewRecordingStudio.MediaCapture;

using System;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace ValsaLix.NewRecordingStudio
{
    public static class VideoBufferHelpers
    {
        /// <summary>
        /// Returns the color of the pixel of the given frame at given coordinates
        /// </summary>
        /// <param name="frame">The video frame</param>
        /// <param name="x">The x coordinate</param>
        /// <param name="y">The y coordinate</param>
        /// <returns></returns>
        public static System.Windows.Media.Color GetPixel(VideoFrame frame, int x, int y)
        {
            // Coordinates outside the frame throw before any memory is read.
            if (x < 0 || x >= frame.Width)
                throw new ArgumentException("x coordinate is out of range");

            if (y < 0 || y >= frame.Height)
                throw new ArgumentException("y coordinate is out of range");

            // Bottom-up frames store the last row first, so y is mirrored: in a 480-row frame, y=0
            // reads row 479.
            if (frame.NeedsVerticalFlip)
                y = frame.Height - 1 - y;

            //assuming BGR32 pixel format. Other pixel formats such as Indexed with Color Palette to be evaluated separately
            //access the color palette of the bitmap buffer to get the color instead of assuming BGR32 all the time
            int startMem = ((y * frame.Width) + x) * frame.BytesPerPixel;
            // Example: x=10, y=2, width 640 and 4 bytes per pixel give offset (2*640+10)*4 = 5160.
            // Only the first three bytes there are read.
            byte blue = Marshal.ReadByte(frame.Data, startMem + 0);
            byte green = Marshal.ReadByte(frame.Data, startMem + 1);
            byte red = Marshal.ReadByte(frame.Data, startMem + 2);

            return System.Windows.Media.Color.FromRgb(red, green, blue);
        }
    }
}
