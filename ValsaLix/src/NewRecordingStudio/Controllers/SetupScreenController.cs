/*
 * Builds the setup screen's reactive wiring. It keeps the camera, format, framerate and audio
 * device selections valid against what the capture object reports, fills the lists the UI shows,
 * and runs live video and audio preview feeds. The selections chain together: the camera yields
 * its available formats, the chosen format yields a framerate range, and camera, format and
 * framerate together restart the video feed. Every subscription is gathered into the one
 * disposable that Build returns, and disposing it also stops both feeds and clears the preview
 * frame. RenderFrame composites one captured frame into an output-sized frame for the preview.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

using ValsaLix.NewRecordingStudio.View;
using ValsaLix.NewRecordingStudio.MediaCapture;
using ValsaLix.Rendering2;
using ValsaLix.Model.Document;

using MediaSources;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class SetupScreenController
    {
        public static IDisposable Build(RecordingState recordingState, IntPtr rsWindowHandle,
            Capture2 capture)
        {
            // Each subscription below is added here with +=, and this value is what the caller
            // disposes.
            var lifetime = CompositeDisposable.Empty;

            // Choose selection for camera
            lifetime += Observing.Subscribe2(recordingState.selectedCamera.FromNow, capture.VideoCaptureDevices, (selection, devices) => {
                // With an empty device list the selection is left as it is, even if it is stale.
                if (devices.Any()) {
                    // The first device is chosen when nothing is selected or the selected id is no
                    // longer in the list.
                    if (!selection.HasValue || !devices.Any(x => x.Id == selection.Value))
                        recordingState.selectedCamera.SetValue(devices.First().Id.ToMaybe());
                }
            });

            // Choose framerate for camera
            lifetime += Observing.Subscribe2(recordingState.selectedFramerate.FromNow, recordingState.availableFramerates.CurrentAndFuture, (selection, rates) => {
                if (rates.Any()) {
                    // Rates are published in ascending order, so Last is the highest; a range of
                    // 5..30 selects 30.
                    if (!selection.HasValue || !rates.Any(x => x.Equals(selection.Value)))
                        recordingState.selectedFramerate.SetValue(rates.Last().ToMaybe());
                }
            });

            // Choose best available format for the selected camera
            var availableFormats = recordingState.selectedCamera.FromNow.Select(x => VideoFormats.AvailableFormats(x, capture));
            // availableFormats is a plain Select, so every subscriber to it calls AvailableFormats
            // on its own for each camera change.
            lifetime += Observing.Subscribe2(recordingState.selectedCameraFormat.FromNow, availableFormats, (selection, formats) => {
                if (formats.Any()) {
                    // GetBestFormat picks the widest least-compressed format no wider than 640, or
                    // else the narrowest one. Widths 320, 640 and 1280 give 640; widths 1280 and
                    // 1920 give 1280.
                    if (!selection.HasValue || !formats.Any(x => x.Equals(selection.Value)))
                        recordingState.selectedCameraFormat.SetValue(VideoFormats.GetBestFormat(formats).ToMaybe());
                }
            });

            // If user selects a resolution, choose the format that matches that resolution
            lifetime += Observing.Subscribe2(recordingState.cameraResolutionSelection.CurrentAndFuture, availableFormats, (selection, formats) => {
                // A resolution choice applies only when some format matches its exact width and
                // height; if several formats match, the first one wins.
                if (selection.HasValue && formats.Any(x => VideoFormats.FormatMatchesSize(x, selection.Value))) {
                    var actualFormat = formats.First(x => VideoFormats.FormatMatchesSize(x, selection.Value));
                    recordingState.selectedCameraFormat.SetValue(actualFormat.ToMaybe());
                }
            });

            // Open the video properties dialog when asked
            lifetime += recordingState.showVideoSettings.Subscribe(x => {
                // The request is ignored while no camera is selected.
                if (recordingState.selectedCamera.GetValue().HasValue) {
                    int actualCamera = recordingState.selectedCamera.GetValue().Value;
                    capture.ShowVideoProperties(actualCamera, rsWindowHandle);
                }
            });

            // Record button clicked
            lifetime += recordingState.startRecording.Subscribe(unit => {
                var target = FileHelpers.PickOutputLocation();
                // When no output location comes back, no state changes and the screen stays on
                // setup.
                if (target != null) {
                    recordingState.recordingFile.SetValue(target);
                    recordingState.timeOfRecordingTransition.SetValue(new Maybe<DateTime>(DateTime.UtcNow));
                    // The recording always starts from the first slide, with the transition time
                    // taken in UTC.
                    recordingState.currentSlide.SetValue(0);
                    recordingState.activeScreen.SetValue(RSScreen.Recording);
                }
            });

            // Chroma color picking
            lifetime += recordingState.imagePickPoint.Subscribe(point => {
                // Clicks that arrive before any preview frame exists are ignored.
                if (recordingState.lastPreviewFrame.GetValue() != null) {
                    var frame = recordingState.lastPreviewFrame.GetValue().Value;
                    // The captured frame is the size of the screen (which may have weird proportions), we have to
                    // do compositing to figure out the actual mapping between the preview-space (normalized 0-1 coords) and captured image space
                    var outputAspect = new System.Drawing.Size(recordingState.outputAspect.Value.Item1, recordingState.outputAspect.Value.Item2);
                    // point holds normalized 0-1 preview coordinates, and zoom is the region of
                    // the captured frame that the output aspect covers. If zoom were X=240, Y=0,
                    // 1440x1080 on a 1920x1080 frame, point (0.5, 0.5) would map to (960, 540),
                    // and the flip below would give Y = 1080 - 540 = 540.
                    var zoom = DrawingUtil.ZoomToRect(outputAspect,
                        new System.Drawing.Rectangle(0, 0, frame.Width, frame.Height));
                    int chromaX = (int)(point.X * zoom.Width + zoom.X);
                    int chromaY = (int)(point.Y * zoom.Height + zoom.Y);
                    // Chromakeyer expects the chroma key color in OpenGL space (lower left origin)
                    chromaY = frame.Height - chromaY;
                    // Avoid crashes in the rare case of a click outside the preview area
                    chromaX = Math.Max(zoom.X, Math.Min((zoom.Right - 1), chromaX));
                    // Clamping comes after the flip and keeps both coordinates inside the zoom
                    // rectangle, from X to Right-1 and from Y to Bottom-1.
                    chromaY = Math.Max(zoom.Y, Math.Min((zoom.Bottom - 1), chromaY));
                    var pickedColor = VideoBufferHelpers.GetPixel(frame, chromaX, chromaY);
                    recordingState.chromaColor.SetValue(pickedColor);
                }
            });

            // Audio devices follow the same rule as cameras, falling back to the first device when
            // the selection is missing or gone.
            lifetime += Observing.Subscribe2(recordingState.selectedAudioDevice.FromNow, capture.AudioCaptureDevices, (selection, devices) => {
                if (devices.Any()) {
                    if (!selection.HasValue || !devices.Any(x => x.Id == selection.Value))
                        recordingState.selectedAudioDevice.SetValue(devices.First().Id.ToMaybe());
                }
            });

            // Update combobox with easy to use data
            lifetime += capture.VideoCaptureDevices.Subscribe(x => {
                // The combobox gets (id, name) pairs, so a selection can be matched back to a
                // device id.
                recordingState.availableCameras.Value = x.Select(y => new Tuple<int, string>(y.Id, y.Name));
            });
            lifetime += capture.AudioCaptureDevices.Subscribe(x => {
                recordingState.availableAudioInputs.Value = x.Select(y => new Tuple<int, string>(y.Id, y.Name));
            });
            lifetime += availableFormats.Subscribe(formats => {
                // Each format becomes its size paired with a label such as "640 x 480".
                recordingState.availableResolutions.Value = formats.Select(x => new Tuple<System.Windows.Size, string>(
                    new System.Windows.Size(x.Width, x.Height), x.Width + " x " + x.Height));
            });

            // Update available framerates when the format of the device changes
            var supportedFramerateRanges = recordingState.selectedCameraFormat.FromNow
                .Select(x => x.IfNotEmpty(y => Tuple.Create(y.MinFrameRate, y.MaxFrameRate)));
            // A format with no value clears the rate list; otherwise the list holds every whole
            // number in the format's range.
            lifetime += supportedFramerateRanges.Subscribe(range => {
                if (!range.HasValue) {
                    recordingState.availableFramerates.Value = System.Linq.Enumerable.Empty<double>();
                }
                else {
                    // Both ends are truncated toward zero, so a range of 7.5 to 30 gives Range(7,
                    // 24), which is 7 through 30.
                    int minWhole = (int)range.Value.Item1;
                    int maxWhole = (int)range.Value.Item2;
                    // After the list is published, a selection below 30 that is also below the new
                    // maximum is raised to that maximum. A selection of 15 in a 5..60 range
                    // becomes 60, while 30 stays.
                    recordingState.availableFramerates.Value = Enumerable.Range(minWhole, maxWhole - minWhole + 1).Select(x => (double)x).ToList();
                    // If the current value is below a reasonable rate, set to max
                    if (recordingState.selectedFramerate.Value.HasValue && recordingState.selectedFramerate.Value.Value < maxWhole && recordingState.selectedFramerate.Value.Value < 30.0)
                        recordingState.selectedFramerate.Value = ((double)maxWhole).ToMaybe();
                }
            });

            // These locals are captured by the closures below and shared across their calls, so
            // they act as state for the feed.
            IDisposable feedSub = null;
            bool feedNeedsUpdate = false;
            Maybe<int> camera;
            Maybe<VideoStreamFormat> format;
            Maybe<double> framerate;

            // Set the feed from the camera to the selected camera and always render it as a preview on the setup screen
            lifetime += Observing.Subscribe3(recordingState.selectedCamera.FromNow, recordingState.selectedCameraFormat.FromNow, recordingState.selectedFramerate.FromNow, (cameraSrc, formatSrc, framerateSrc) => {
                // The flag merges changes: if several values arrive before the dispatcher runs the
                // queued work, only the first queued callback restarts the feed, and it uses the
                // latest camera, format and framerate.
                feedNeedsUpdate = true;
                camera = cameraSrc;
                format = formatSrc;
                framerate = framerateSrc;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                    // Later queued callbacks find the flag already cleared and do nothing.
                    if (!feedNeedsUpdate)
                        return;
                    feedNeedsUpdate = false;
                    System.Diagnostics.Trace.WriteLine("Updating capture");
                    // The old stream is disposed before a new one is opened, so this code never
                    // holds two video feeds at once.
                    if (feedSub != null) {
                        feedSub.Dispose();
                        feedSub = null;
                    }
                    // If any of the three selections is missing, the feed stays off.
                    if (camera.HasValue && format.HasValue && framerate.HasValue) {
                        feedSub = capture.ObserveVideoStream(camera.Value, format.Value, framerate.Value, RecordingStudioMain.CaptureBufferSize,
                            Dispatcher.CurrentDispatcher, frameInfo => {
                            // The raw frame is stored as the preview frame, used by chroma
                            // picking, before it is composited.
                            StateChange.SetPreviewFrame(recordingState, frameInfo.Item1);
                            RenderFrame(recordingState, frameInfo.Item1.Value, finalFrame => {
                                // The captured frame is released only after rendering finishes.
                                // The rendered frame is pushed to subscribers and then released.
                                frameInfo.Item1.Release();
                                recordingState.setupVideoFrame.OnNext(finalFrame.Value);
                                finalFrame.Release();
                            });
                        });
                    }
                }), DispatcherPriority.Input);
            });

            IDisposable audioFeedSub = null;
            // Switching audio devices disposes the old stream first; with no device selected, no
            // audio feed runs.
            lifetime += recordingState.selectedAudioDevice.FromNow.Subscribe(device => {
                if (audioFeedSub != null) {
                    audioFeedSub.Dispose();
                    audioFeedSub = null;
                }
                if (device.HasValue) {
                    audioFeedSub = capture.ObserveAudioStream(device.Value, Dispatcher.CurrentDispatcher, buffer => {
                        // The peak sample of each buffer becomes the setup volume level, and the
                        // buffer is released afterwards.
                        double maxSample = AudioBufferProcessing.MaxSample(buffer.Value);
                        recordingState.setupAudioVolume.Value = maxSample;
                        buffer.Release();
                    });
                }
            });

            // Turn off the feed when we leave the setup screen
            lifetime += new AnonymousDisposable(() => {
                // Disposing the returned lifetime runs this too, stopping both feeds and clearing
                // the preview frame.
                if (feedSub != null) {
                    feedSub.Dispose();
                    feedSub = null;
                }
                if (audioFeedSub != null) {
                    audioFeedSub.Dispose();
                    audioFeedSub = null;
                }
                StateChange.SetPreviewFrame(recordingState, null);
            });

            return lifetime;
        }

        public static void RenderFrame(RecordingState recordingState, MediaCapture.VideoFrame frame, Action<RefCounted<MediaCapture.VideoFrame>> callback)
        {
            int outputHeight = recordingState.outputHeight.GetValue();
            int outputWidth = recordingState.GetOutputWidth();
            // Only the first map of the project is used for the setup preview.
            Map currentMap = recordingState.projectAndMaps.GetValue().Item2[0];

            var curProject = recordingState.projectAndMaps.GetValue().Item1;
            CompositingParameters compositingParams = CompositingParamsBuilder.GetCompositingParams(recordingState);

            // Three bytes per pixel, so a 640x480 output needs 921,600 bytes.
            int finalFrameSize = outputWidth * outputHeight * 3;
            // Outputs top-down data for easy preview rendering with WPF and OpenGL (that will flip it to bottom-up while compositing into a framebuffer)
            var finalFrame = new MediaCapture.VideoFrame(outputWidth, outputHeight, finalFrameSize, false).RefCount();
            // The callback runs from the renderer's completion action and receives the ref-counted
            // output frame. Releasing that frame is left to the callback.
            ValsaLix.App.Current.RenderFrame(finalFrame.Value, frame, frame.NeedsVerticalFlip, currentMap, TickCount.AsNonNegative,
                curProject, compositingParams, () => callback(finalFrame));
        }
    }
}
