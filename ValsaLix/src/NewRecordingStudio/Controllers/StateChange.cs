using System.Windows;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class StateChange
    {
        /// <summary>
        /// The cell owns exactly one reference. The new frame is AddRef'd before the old one is
        /// released, so setting the frame the cell already holds keeps it alive, and null clears
        /// the cell.
        /// </summary>
        public static void SetPreviewFrame(RecordingState state, RefCounted<VideoFrame> frame)
        {
            if (frame != null)
            {
                frame.AddRef();
            }
            if (state.lastPreviewFrame.GetValue() != null)
            {
                state.lastPreviewFrame.GetValue().Release();
            }
            state.lastPreviewFrame.SetValue(frame);
        }
    }
}
