using ValsaLix.Rendering2;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    /// <summary>
    /// The compositing choice of the setup screen. Compared by value, so a MemoryCell drops a new
    /// instance that repeats the current settings.
    /// </summary>
    public class RecordingCompositingMode
    {
        public CompositingMode Type { get; set; }

        public SplitScreenMode SplitScreenMode { get; set; }

        public PipCorner PipCorner { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RecordingCompositingMode;
            return other != null && other.Type == Type && other.SplitScreenMode == SplitScreenMode && other.PipCorner == PipCorner;
        }

        public override int GetHashCode()
        {
            return ((int)Type * 31 + (int)SplitScreenMode) * 31 + (int)PipCorner;
        }
    }
}
