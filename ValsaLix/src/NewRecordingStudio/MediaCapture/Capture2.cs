using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Threading;
using MediaSources;

namespace ValsaLix.NewRecordingStudio.MediaCapture
{
    /// A wrapper for the MediaSources capture API.
    /// Supports:
    /// - getting the list of available video and audio capture device
    /// - capturing from multiple capture devices
    /// - capturing in different modes (resolution/framerate)
    public class Capture2 : IDisposable
    {
        private MediaApi mediaApi;
        private DeviceCollection videoDevices = new DeviceCollection();
        private DeviceCollection audioDevices = new DeviceCollection();
        private CompositeDisposable subs = CompositeDisposable.Empty;


        /// <summary>
        /// The device lists are filled and pruned by the callbacks registered here.
        /// </summary>
        public Capture2()
        {
            mediaApi = new MediaApi();
            subs += mediaApi.ListenForVideoStreams(
                id => videoDevices.Add(id, mediaApi.GetStreamFriendlyName(id)), 
                id => videoDevices.Remove(id));
            subs += mediaApi.ListenForAudioStreams(
                id => audioDevices.Add(id, mediaApi.GetStreamFriendlyName(id)),
                id => audioDevices.Remove(id));
        }

        /// <summary>
        /// Stops device listening only. Streams returned by ObserveVideoStream or
        /// ObserveAudioStream must be disposed separately.
        /// </summary>
        public void Dispose()
        {
            subs.Dispose();
        }

        /// The currently available video devices
        public IObservable<IEnumerable<DeviceDesc>> VideoCaptureDevices
        {
            get { return videoDevices.Devices; }
        }

        /// The currently available audio devices
        public IObservable<IEnumerable<DeviceDesc>> AudioCaptureDevices
        {
            get { return audioDevices.Devices; }
        }
        
        /// The formats supported by the given video stream
        public IEnumerable<VideoStreamFormat> VideoStreamFormats(int videoStreamId)
        {
            // Snapshots the formats into a list.
            return mediaApi.GetSupportedVideoFormats(videoStreamId).ToList();
        }

        /// Show the advanced video properties of a capture device
        public void ShowVideoProperties(int videoStreamId, IntPtr owner)
        {
            mediaApi.ShowVideoPropertyPage(videoStreamId, owner);
        }

        /// Connect to a capture device and stream the video data to the delegate,
        /// in the given format and fps.
        /// @param bufferSize How many frames may be queued in memory at a time
        public IDisposable ObserveVideoStream(
            int videoStreamId, 
            VideoStreamFormat format, 
            double fps,
            int bufferSize,
            System.Windows.Threading.Dispatcher dispatcher, 
            Action<Tuple<RefCounted<VideoFrame>, TimeSpan>> onFrame)
        {
            // Shared by the capture callback and the dispatcher. It is guarded by locking on the
            // queue itself. Each frame is queued with its own timestamp.
            var buffer = new Queue<Tuple<VideoFrame, TimeSpan>>();
            DateTime firstFrame = DateTime.UtcNow;
            bool hasSetFirstFrame = false;

            Action<IVideoBuffer> onVideo = (MediaSources.IVideoBuffer frame) =>
            {
                var frameTimestamp = TimeSpan.Zero;
                // The first frame is stamped zero; later frames get wall-clock time since it, not
                // device timestamps.
                if (!hasSetFirstFrame)
                {
                    hasSetFirstFrame = true;
                    firstFrame = DateTime.UtcNow;
                }
                else
                {
                    frameTimestamp = DateTime.UtcNow - firstFrame;
                }
                
                // Copy it. We can't dispatch it, because we must hold on to the source buffer for the 
                // duration of the callback.
                lock (buffer)
                {
                    buffer.Enqueue(new Tuple<VideoFrame, TimeSpan>(BufferBuilders.MakeVideoFrame(frame), frameTimestamp));
                    // Drops the oldest frames so at most bufferSize remain. A bufferSize of 0
                    // drops every frame, so nothing is delivered.
                    while (buffer.Count > bufferSize)
                    {
                        var old = buffer.Dequeue();
                        old.Item1.Dispose();
                    }
                }

                // Msg
                dispatcher.BeginInvoke((Action)(() =>
                {
                    RefCounted<VideoFrame> front = null;
                    TimeSpan frontTimestamp = TimeSpan.Zero;

                    lock (buffer)
                    {
                        if (buffer.Any())
                        {
                            // Ownership passes to the RefCounted wrapper given to onFrame.
                            // Background priority lets input and rendering run first.
                            var entry = buffer.Dequeue();
                            front = entry.Item1.RefCount();
                            frontTimestamp = entry.Item2;
                        }
                    }

                    if (front != null)
                    {
                        onFrame(new Tuple<RefCounted<VideoFrame>, TimeSpan>(front, frontTimestamp));
                    }
                }), DispatcherPriority.Background);

            };

            var subscription = 
                mediaApi.ListenToVideoStream(
                    videoStreamId,
                    onVideo,
                    () => { }, // on started
                    () => { }, // on stopped
                    format,
                    fps
                    );

            // Stops capture, then frees frames still queued. Frames already handed to onFrame are
            // not freed here.
            return new AnonymousDisposable(() =>
            {
                if (subscription != null)
                {
                    subscription.Dispose();
                }

                foreach (var itm in buffer)
                {
                    itm.Item1.Dispose();
                }

                buffer.Clear();
            });
        }
        
        /// Connect to a capture device and stream the audio data to the callback.
        /// NOTE: buffers are not queued up or copied, so beware storing buffers
        ///       in a structure
        public IDisposable ObserveAudioStream(int audioStreamId, System.Windows.Threading.Dispatcher dispatcher, Action<RefCounted<AudioBuffer>> onBuffer)
        {
            // Each buffer is copied before posting, so onBuffer receives its own copy wrapped in
            // RefCounted.
            Action<MediaSources.IAudioBuffer> onFrame = frame =>
            {
                var copy = BufferBuilders.MakeAudioBuffer(frame);

                dispatcher.BeginInvoke(
                    (Action)(() => onBuffer(copy.RefCount())));
            };

            return (mediaApi.ListenToAudioStream(audioStreamId, onFrame
                , () => { } // on started
                , () => { } // on stopped
                ));

        }
    }

    // Tracks the connected capture devices
    internal class DeviceCollection
    {
        public DeviceCollection()
        {
        }

        private List<DeviceDesc> devices = new List<DeviceDesc>();
        /// <summary>
        /// Starts empty, and replays the latest list to each new subscriber. Every change publishes
        /// a fresh snapshot, so subscribers never see later mutation.
        /// </summary>
        private BehaviorSubject<IEnumerable<DeviceDesc>> deviceSubject = new BehaviorSubject<IEnumerable<DeviceDesc>>(Enumerable.Empty<DeviceDesc>());

        public IObservable<IEnumerable<DeviceDesc>> Devices
        {
            get { return deviceSubject; }
        }

        /// <summary>
        /// Ids are not checked for duplicates; adding one id twice lists it twice.
        /// </summary>
        public void Add(int id, string name)
        {
            devices.Add(new DeviceDesc(id, name));
            deviceSubject.OnNext(devices.ToList());
        }

        /// <summary>
        /// Removes every entry with this id. An unknown id still publishes an unchanged list.
        /// </summary>
        public void Remove(int id)
        {
            devices = devices.Where(x => x.Id != id).ToList();
            deviceSubject.OnNext(devices.ToList());
        }
    }

    public class DeviceDesc
    {
        public readonly int Id;
        public readonly string Name;

        public DeviceDesc(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
