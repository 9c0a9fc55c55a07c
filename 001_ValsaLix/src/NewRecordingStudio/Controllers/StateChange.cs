using System.Windows;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class StateChange
    {
        /// <summary>
        /// The cell owns exactly one reference. The old frame is released and the new one AddRef'd,
        /// and null clears the cell.
        /// </summary>
        public static void SetPreviewFrame(RecordingState state, RefCounted<VideoFrame> frame)
        {
            if (state.lastPreviewFrame.GetValue() != null)
            {
                state.lastPreviewFrame.GetValue().Release();
            }
            if (frame != null)
            {
                frame.AddRef();
            }
            state.lastPreviewFrame.SetValue(frame);
        }
    }
}
