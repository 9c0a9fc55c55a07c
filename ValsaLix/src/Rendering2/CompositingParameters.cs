namespace ValsaLix.Rendering2
{
    /// <summary>
    /// The compositing settings of one frame, built by CompositingParamsBuilder.
    /// </summary>
    public class CompositingParameters
    {
        public CompositingMode CompositingMode { get; set; }

        public SplitScreenMode SplitScreenMode { get; set; }

        public PipCorner PipCorner { get; set; }

        /// <summary>
        /// The chroma key colour.
        /// </summary>
        public System.Windows.Media.Color KeyColor { get; set; }

        /// <summary>
        /// The key distance from which a camera pixel stays opaque (the tolerance).
        /// </summary>
        public double ForegroundLimit { get; set; }

        /// <summary>
        /// The key distance below which a camera pixel is fully transparent (the smoothness);
        /// between the two limits it fades.
        /// </summary>
        public double BackgroundLimit { get; set; }
    }
}
