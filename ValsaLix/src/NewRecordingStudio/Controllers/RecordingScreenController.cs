/*
 * Runs a recording session. Build creates a Recorder2 for recordingFile, then connects
 * RecordingState cells and subjects to camera and audio capture. Each camera frame is composited
 * with the current slide into an output-sized frame and published on recordingVideoFrame. Once the
 * countdown after timeOfRecordingTransition has passed, that frame is also appended to the
 * recorder. Audio buffers drive the volume meter and are recorded under the same countdown check.
 * Changing a device or format closes the old feed first. The returned disposable closes both feeds
 * and the recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ValsaLix.Model.Document;
using ValsaLix.NewRecordingStudio.MediaCapture;
using ValsaLix.NewRecordingStudio.VideoRecording;
using ValsaLix.Rendering2;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class RecordingScreenController
    {
        private static IEnumerable<Tuple<string, string>> GetAutocueText(IList<Map> maps)
        {
            // Labels are 1-based, so the first map is paired with "Slide 1" and its Script text.
            return maps.Select((item, index) => new Tuple<string, string>("Slide " + (index + 1), item.Script));
        }

        /// <summary>
        /// Don't make any physical recording until the countdown has elapsed.
        /// </summary>
        private static bool ShouldRecord(RecordingState recordingState)
        {
            // An empty transition time means recording has not been started, so nothing is
            // written.
            if (!recordingState.timeOfRecordingTransition.GetValue().HasValue)
            {
                return false;
            }
            // Frames and audio are written only once CountdownDuration seconds have passed since
            // the transition, so the countdown itself never reaches the file.
            return System.DateTime.UtcNow >=
                recordingState.timeOfRecordingTransition.GetValue().Value + TimeSpan.FromSeconds(RecordingStudioMain.CountdownDuration);
        }

        public static IDisposable Build(RecordingState recordingState, ValsaLix.NewRecordingStudio.MediaCapture.Capture2 capture)
        {
            // video
            Recorder2 recorder = new Recorder2(RecorderMode.AudioAndVideo, recordingState.recordingFile.GetValue());
            int outputHeight = recordingState.outputHeight.GetValue();
            // Output size is fixed when Build runs. Later changes to outputHeight or outputAspect
            // do not affect this session.
            int outputWidth = StateHelpers.GetOutputWidth(recordingState);
            // Every subscription is added to this composite so that disposing the result tears
            // down all of them.
            var disp = CompositeDisposable.Empty;

            disp += recordingState.recordingScreenClicked.Subscribe(unit =>
                {
                    // Each click advances the slide with no upper bound. The frame handler clamps
                    // the index to the last slide.
                    recordingState.currentSlide.SetValue(recordingState.currentSlide.GetValue() + 1);
                });

            disp += recordingState.stopRecording.Subscribe(unit =>
                {
                    // The null check keeps this and the final disposable from disposing the
                    // recorder twice, whichever runs first.
                    if (recorder != null)
                    {
                        recorder.Dispose();
                        recorder = null;
                    }
                    recordingState.activeScreen.SetValue(RSScreen.PostRecording);
                });

            // when we select a camera, open its video device
            IDisposable feedSub = null;
            TimeSpan firstFrameTimestamp = TimeSpan.MinValue;
            // Fires whenever any of the three selections changes, starting from their current
            // values.
            disp += Observing.Subscribe3(
                recordingState.selectedCamera.FromNow,
                recordingState.selectedCameraFormat.FromNow,
                recordingState.selectedFramerate.FromNow,
                (camera, format, framerate) =>
            {
                // The previous feed is closed before anything new opens, so a change of camera,
                // format or framerate never leaves two feeds running.
                if (feedSub != null)
                {
                    feedSub.Dispose();
                    feedSub = null;
                }
                // A feed opens only when camera, format and framerate are all selected. Clearing
                // any one of them leaves no camera feed.
                if (camera.HasValue && format.HasValue && framerate.HasValue)
                {
                    feedSub = capture.ObserveVideoStream(
                        camera.Value, format.Value, framerate.Value, RecordingStudioMain.CaptureBufferSize,
                        Dispatcher.CurrentDispatcher,
                        (frameInfo) =>
                    {
                        var frame = frameInfo.Item1;
                        var timestamp = frameInfo.Item2;

                        // adjunct properties for final render pass
                        var maps = recordingState.projectAndMaps.GetValue().Item2;
                        // With 3 maps and currentSlide at 5, the index is clamped to 2, so clicks
                        // past the end keep the last slide.
                        int slideIndex = Math.Min(recordingState.currentSlide.GetValue(), maps.Count - 1);
                        Map map = maps[slideIndex];
                        Project project = recordingState.projectAndMaps.GetValue().Item1;
                        var compositingParams = CompositingParamsBuilder.GetCompositingParams(recordingState);

                        // The output frame uses three bytes per pixel. At 960×720 that is 960 ×
                        // 720 × 3 = 2,073,600 bytes, and a new frame is allocated for each
                        // captured frame.
                        int finalFrameSize = outputWidth * outputHeight * 3;
                        var finalFrame = new VideoFrame(outputWidth, outputHeight, finalFrameSize, false).RefCount();
                        // render frame
                        App.Current.RenderFrame(
                            finalFrame.Value,
                            frame.Value,
                            frame.Value.NeedsVerticalFlip,
                            map,
                            TickCount.AsNonNegative,
                            project,
                            compositingParams, () =>
                            {
                                // The source frame is released once rendering completes. The final
                                // frame stays referenced until the end of this callback, after it
                                // has been published and possibly recorded.
                                frame.Release();
                                // distribute final frame
                                recordingState.recordingVideoFrame.OnNext(finalFrame.Value);
                                // record final frame
                                if (ShouldRecord(recordingState))
                                {
                                    if (recorder != null)
                                    {
                                        TimeSpan ts = TimeSpan.Zero;
                                        // The first recorded frame gets time zero and sets the
                                        // baseline, and later frames are timed relative to it. The
                                        // baseline is declared outside the feed lambda, so it
                                        // survives camera changes.
                                        if (firstFrameTimestamp == TimeSpan.MinValue)
                                        {
                                            firstFrameTimestamp = timestamp;
                                        }
                                        else
                                        {
                                            ts = timestamp - firstFrameTimestamp;
                                        }
                                        recorder.AppendVideoFrame(finalFrame, ts);
                                    }
                                }
                                // This drops the controller's reference, so subscribers of
                                // recordingVideoFrame should use or copy the frame during OnNext.
                                finalFrame.Release();
                            });
                    });
                }
            });

            // when we select an audio device, open its audio device
            IDisposable audioFeedSub = null;
            disp += recordingState.selectedAudioDevice.FromNow.Subscribe(device =>
                    {
                        if (audioFeedSub != null)
                        {
                            audioFeedSub.Dispose();
                            audioFeedSub = null;
                        }
                        // The audio device is handled like the camera. The old feed is disposed
                        // first, and a new feed opens only for a selected device.
                        if (device.HasValue)
                        {
                            audioFeedSub = capture.ObserveAudioStream(
                                device.Value,
                                Dispatcher.CurrentDispatcher,
                                (buffer) =>
                            {
                                // The volume meter is updated for every buffer, even during the
                                // countdown. Only recording is gated.
                                recordingState.recordingAudioVolume.Value = AudioBufferProcessing.MaxSample(buffer.Value);
                                if (ShouldRecord(recordingState))
                                {
                                    if (recorder != null)
                                    {
                                        recorder.AppendAudioSample(buffer);
                                    }
                                }
                                buffer.Release();
                            });
                        }
                    });

            // Runs last when the session is disposed. It closes whatever feeds and recorder are
            // still open.
            disp += new AnonymousDisposable(() =>
                {
                    if (feedSub != null)
                    {
                        feedSub.Dispose();
                        feedSub = null;
                    }
                    if (audioFeedSub != null)
                    {
                        audioFeedSub.Dispose();
                        audioFeedSub = null;
                    }
                    if (recorder != null)
                    {
                        recorder.Dispose();
                        recorder = null;
                    }
                });

            return disp;
        }
    }
}
