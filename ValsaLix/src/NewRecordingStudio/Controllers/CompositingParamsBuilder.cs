/*
 * Copies the chroma-key settings and the selected compositing mode from a RecordingState into a
 * new CompositingParameters object. RecordingScreenController calls it for every rendered frame,
 * so a settings change applies from the next frame on.
 */
using ValsaLix.Rendering2;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class CompositingParamsBuilder
    {
        public static CompositingParameters GetCompositingParams(RecordingState recordingState)
        {
            // Tolerance is copied to ForegroundLimit and smoothness to BackgroundLimit. Callers
            // that tune the key should change those two cells.
            var compositingParams = new CompositingParameters
            {
                KeyColor = recordingState.chromaColor.GetValue(),
                ForegroundLimit = recordingState.chromaTolerance.GetValue(),
                BackgroundLimit = recordingState.chromaSmoothness.GetValue()
            };

            compositingParams.CompositingMode = recordingState.compositingMode.Value.Type;
            compositingParams.SplitScreenMode = recordingState.compositingMode.Value.SplitScreenMode;
            compositingParams.PipCorner = recordingState.compositingMode.Value.PipCorner;
            return compositingParams;
        }
    }
}
