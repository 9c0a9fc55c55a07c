/*
 * Holds all shared state of the recording studio in one object that controllers read and write.
 * MemoryCells hold settings and session values, ObservableValues carry feedback such as device
 * lists and audio levels, and Subjects carry user actions. RecordingScreenController subscribes to
 * the device selections and action subjects and drives the recorder. PostRecordingController reads
 * recordingFile and switches activeScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ValsaLix.Model.Document;
using ValsaLix.NewRecordingStudio.MediaCapture;
using ValsaLix.Rendering2;
using MediaSources;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public class RecordingState
    {
        public MemoryCell<IEnumerable<Tuple<string, string>>> setupAutocueText = new MemoryCell<IEnumerable<Tuple<string, string>>>(Enumerable.Empty<Tuple<string, string>>());

        /// <summary>
        /// Starts as null. RecordingScreenController reads its maps on every camera frame, so it
        /// must be set before a camera feed opens during recording.
        /// </summary>
        public MemoryCell<Tuple<Project, IList<Map>>> projectAndMaps = new MemoryCell<Tuple<Project, IList<Map>>>(null);

        /// <summary>
        /// Advanced by one on each recording-screen click. It can exceed the number of maps, and
        /// per-frame use clamps it to the last map.
        /// </summary>
        public MemoryCell<int> currentSlide = new MemoryCell<int>(0);

        public MemoryCell<RSScreen> activeScreen = new MemoryCell<RSScreen>(RSScreen.Setup);

        /// <summary>
        /// Empty means recording has not begun. Once set, frames and audio are written only after
        /// the countdown duration has passed from this time.
        /// </summary>
        public MemoryCell<Maybe<DateTime>> timeOfRecordingTransition = new MemoryCell<Maybe<DateTime>>(Maybe<DateTime>.Empty);

        /// <summary>
        /// Read once when RecordingScreenController.Build creates the recorder. The post-recording
        /// screen reuses it for the title, Explorer and playback.
        /// </summary>
        public MemoryCell<string> recordingFile = new MemoryCell<string>("");

        public MemoryCell<double> scriptSpeed = new MemoryCell<double>(230);

        // settings

        public MemoryCell<RecordingCompositingMode> compositingMode =
            new MemoryCell<RecordingCompositingMode>(new RecordingCompositingMode { Type = CompositingMode.ChromaKey });

        /// <summary>
        /// Copied to CompositingParameters as ForegroundLimit on each frame.
        /// </summary>
        public MemoryCell<double> chromaTolerance = new MemoryCell<double>(0.4);
        /// <summary>
        /// Copied to CompositingParameters as BackgroundLimit on each frame.
        /// </summary>
        public MemoryCell<double> chromaSmoothness = new MemoryCell<double>(0.2);
        /// <summary>
        /// The key color defaults to pure green, RGB 0, 255, 0.
        /// </summary>
        public MemoryCell<Color> chromaColor = new MemoryCell<Color>(Color.FromRgb(0, 255, 0));

        /// <summary>
        /// Empty means nothing is selected. The camera feed opens only when camera, format and
        /// framerate all hold values.
        /// </summary>
        public MemoryCell<Maybe<int>> selectedCamera = new MemoryCell<Maybe<int>>(Maybe<int>.Empty);
        public MemoryCell<Maybe<VideoStreamFormat>> selectedCameraFormat = new MemoryCell<Maybe<VideoStreamFormat>>(Maybe<VideoStreamFormat>.Empty);
        public MemoryCell<Maybe<double>> selectedFramerate = new MemoryCell<Maybe<double>>(Maybe<double>.Empty);
        /// <summary>
        /// The audio feed opens only while this holds a value.
        /// </summary>
        public MemoryCell<Maybe<int>> selectedAudioDevice = new MemoryCell<Maybe<int>>(Maybe<int>.Empty);

        /// <summary>
        /// Written through StateChange.SetPreviewFrame, which keeps exactly one reference for the
        /// cell.
        /// </summary>
        public MemoryCell<RefCounted<VideoFrame>> lastPreviewFrame = new MemoryCell<RefCounted<VideoFrame>>(null);

        /// <summary>
        /// The height of the output file. For example 720 would mean a 720P recording.
        /// </summary>
        public MemoryCell<int> outputHeight = new MemoryCell<int>(720);

        /// <summary>
        /// The aspect ratio (width:height) of the output file. For example (16, 9) would mean a 16:9 anamorphic recording.
        /// </summary>
        public MemoryCell<Tuple<int, int>> outputAspect = new MemoryCell<Tuple<int, int>>(new Tuple<int, int>(4, 3));

        // feedback

        public ObservableValue<double> setupAudioVolume = new ObservableValue<double>(0);

        /// <summary>
        /// Each entry pairs a device index with its display name.
        /// </summary>
        public ObservableValue<IEnumerable<Tuple<int, string>>> availableCameras =
            new ObservableValue<IEnumerable<Tuple<int, string>>>(Enumerable.Empty<Tuple<int, string>>());
        public ObservableValue<IEnumerable<Tuple<Size, string>>> availableResolutions =
            new ObservableValue<IEnumerable<Tuple<Size, string>>>(Enumerable.Empty<Tuple<Size, string>>());
        public ObservableValue<IEnumerable<double>> availableFramerates =
            new ObservableValue<IEnumerable<double>>(Enumerable.Empty<double>());
        public ObservableValue<IEnumerable<Tuple<int, string>>> availableAudioInputs =
            new ObservableValue<IEnumerable<Tuple<int, string>>>(Enumerable.Empty<Tuple<int, string>>());

        public ObservableValue<Maybe<Size>> cameraResolutionSelection = new ObservableValue<Maybe<Size>>(Maybe<Size>.Empty);

        // actions

        public System.Reactive.Subjects.Subject<Unit> startRecording = new System.Reactive.Subjects.Subject<Unit>();
        public System.Reactive.Subjects.Subject<Unit> showVideoSettings = new System.Reactive.Subjects.Subject<Unit>();

        public System.Reactive.Subjects.Subject<Point> imagePickPoint = new System.Reactive.Subjects.Subject<Point>();

        /// <summary>
        /// Peak sample of the latest audio buffer during recording.
        /// </summary>
        public ObservableValue<double> recordingAudioVolume = new ObservableValue<double>(0);

        /// <summary>
        /// Each event advances currentSlide by one.
        /// </summary>
        public System.Reactive.Subjects.Subject<Unit> recordingScreenClicked = new System.Reactive.Subjects.Subject<Unit>();

        /// <summary>
        /// Disposes the recorder and switches activeScreen to PostRecording. The capture feeds stay
        /// open until the session disposable is disposed.
        /// </summary>
        public System.Reactive.Subjects.Subject<Unit> stopRecording = new System.Reactive.Subjects.Subject<Unit>();

        public System.Reactive.Subjects.Subject<VideoFrame> setupVideoFrame = new System.Reactive.Subjects.Subject<VideoFrame>();

        /// <summary>
        /// Carries each composited output frame. The controller releases its reference right after
        /// OnNext returns.
        /// </summary>
        public System.Reactive.Subjects.Subject<VideoFrame> recordingVideoFrame = new System.Reactive.Subjects.Subject<VideoFrame>();
    }
}
