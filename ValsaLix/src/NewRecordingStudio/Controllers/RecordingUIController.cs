/*
 * Wires the recording screen's view to the shared RecordingState, passing the lifetime token to
 * each subscription and listener. State streams drive the view: video frames feed the preview
 * image, project maps become autocue slides, the current slide and speed steer the autocue, and
 * the audio level moves the meter. View input flows the other way, with the stop button press and
 * clicks on the screen pushing Unit values into state subjects.
 */
using System;
using System.Linq;
using System.Threading;
using ValsaLix.Model.Document;
using ValsaLix.NewRecordingStudio.View;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public class RecordingUIController
    {
        /// <summary>
        /// One cache instance is shared by every frame update, so each CopyFrame call goes through
        /// it.
        /// </summary>
        private FrameCache frameCache = new FrameCache();

        public RecordingUIController(CancellationToken lifetime, RecordingState state,
            RSRecording recording)
        {
            // Update camera preview image when a new frame is available
            state.recordingVideoFrame.Subscribe(lifetime, frame => {
                // A null frame leaves the previous preview image in place.
                if (frame != null) {
                    recording.feedImage.Source = frameCache.CopyFrame(frame);
                    recording.feedImage.InvalidateVisual();
                }
            });

            // Update autocue when the script changes
            state.projectAndMaps.FromNow.Subscribe(lifetime, x => {
                // Only the maps list (Item2) matters here; the project in Item1 is ignored.
                var text = GetAutocueText(x.Item2);
                // Clearing first keeps slides from an earlier script from piling up with the new
                // ones.
                recording.autocue.ClearSlides();
                foreach (var item in text)
                    recording.autocue.AddSlide(item.Item1, item.Item2);
                // Play is queued on the current dispatcher at Input priority, so it runs after
                // this handler returns rather than in the middle of rebuilding the slides.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() => recording.autocue.Play(false, true)),
                    System.Windows.Threading.DispatcherPriority.Input);
            });

            // Scroll the autocue
            state.currentSlide.FromNow.Subscribe(lifetime,
                x => recording.autocue.SeekToSlide(x));

            // Update autocue speed from ui
            state.scriptSpeed.FromNow.Subscribe(lifetime, x => recording.autocue.WordsPerMinute = x);

            // Update VU meter
            state.recordingAudioVolume.CurrentAndFuture.Subscribe(lifetime,
                x => recording.audioVolume.Value = x);

            // Stop the recording session
            BindingListener.Listen<bool>(lifetime, recording.stopButton, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty,
                x => { if (x) state.stopRecording.OnNext(Unit.Value); });

            // Notify when the recording screen is clicked
            EventListener.Listen(lifetime, recording.splitterGrid, "MouseDown",
                new System.Windows.Input.MouseButtonEventHandler((s, e) => {
                    // Only the click itself is reported; the mouse position and button are not
                    // passed on.
                    state.recordingScreenClicked.OnNext(Unit.Value);
                }));
        }

        /// <summary>
        /// Slide titles are numbered from 1, so two maps give ("Slide 1", first script) and ("Slide
        /// 2", second script).
        /// </summary>
        static System.Collections.Generic.IEnumerable<Tuple<string, string>> GetAutocueText(System.Collections.Generic.IList<Map> maps)
        {
            return maps.Select((item, index) => new Tuple<string, string>("Slide " + (index + 1), item.Script));
        }
    }
}
