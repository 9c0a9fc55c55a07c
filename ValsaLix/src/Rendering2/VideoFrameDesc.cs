using System;
using ValsaLix.Model.Document;

namespace ValsaLix.Rendering2
{
    /// <summary>
    /// Everything VideoFrameRenderer needs for one frame: the camera input (BGRA, 4 bytes a
    /// pixel), the output buffer (RGB24), the slide, the project for the overlays and the time.
    /// </summary>
    public class VideoFrameDesc
    {
        /// <summary>
        /// The camera frame, or IntPtr.Zero for none.
        /// </summary>
        public IntPtr sourceFrame;
        public int inputWidth;
        public int inputHeight;
        /// <summary>
        /// True when the camera rows arrive bottom-up.
        /// </summary>
        public bool flipInput;

        /// <summary>
        /// Receives outputWidth x outputHeight x 3 bytes.
        /// </summary>
        public IntPtr result;
        public int outputWidth;
        public int outputHeight;

        public Map map;
        public Project project;
        public CompositingParameters compositingParams;

        /// <summary>
        /// Milliseconds since an arbitrary start (TickCount.AsNonNegative); moves the news ticker.
        /// </summary>
        public int tickCount;

        public bool showDebugInfo;
    }
}
