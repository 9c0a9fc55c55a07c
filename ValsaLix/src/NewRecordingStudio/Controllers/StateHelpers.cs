/*
 * Computes output width from outputHeight and outputAspect with integer math: 720 at 4:3 gives
 * 960, and at 16:9 gives 1280.
 */
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class StateHelpers
    {
        public static int GetOutputWidth(this RecordingState state)
        {
            var aspect = state.outputAspect.GetValue();
            return state.outputHeight.GetValue() * aspect.Item1 / aspect.Item2;
        }
    }
}
