/*
 * Sets up and drives a Windows Media writer that encodes raw RGB frames, and optionally audio,
 * into a WMV file. CreateEncoder builds a profile with a WMV2 video stream as stream 1 and, when
 * requested, an audio stream as stream 2, then describes the uncompressed input it will be fed.
 * Callers then use Begin, any number of WriteSample calls, and End, all on the same
 * WmvEncoderState.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using WindowsMediaLib;
using WindowsMediaLib.Defs;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.VideoRecording
{
    /// <summary>
    /// Keeps the writer and its IWMWriterAdvanced view of the same COM object from CreateEncoder
    /// through End.
    /// </summary>
    public class WmvEncoderState
    {
        public IWMWriter writer;
        public IWMWriterAdvanced writerAdvanced;
    }

    public static class WmvEncoding
    {
        private const long TicksPerMs = 10000; // 10000 ticks per ms
        private const int WMV2FourCC = 0x32564D57; // 'WMV2'

        /// <summary>
        /// pixelFormat must be 24bpp RGB, 16bpp RGB555 or 32bpp RGB; any other value throws after
        /// the writer and profile already exist.
        /// </summary>
        public static WmvEncoderState CreateEncoder(
            string outputFile, 
            int width, 
            int height, 
            int fps,
            System.Drawing.Imaging.PixelFormat pixelFormat,
            bool hasAudio,
            int samplesPerSec,
            int numChannels,
            int bitsPerSample)
        {
            var state = new WmvEncoderState();

            IWMProfileManager profileManager;
            WMUtils.WMCreateProfileManager(out profileManager);

            var profile = CreateProfile(profileManager, width, height, fps, hasAudio, samplesPerSec, numChannels, bitsPerSample);

            WMUtils.WMCreateWriter(IntPtr.Zero, out state.writer);
            state.writerAdvanced = (IWMWriterAdvanced)state.writer;
            
            state.writer.SetProfile(profile);
            state.writer.SetOutputFilename(outputFile);

            // Marks the writer's input as a live source before the input media type is described.
            state.writerAdvanced.SetLiveSource(true);

            // Only input 0 is configured here; this method gives no other input a media type.
            const int inputIndex = 0;
            IWMInputMediaProps mediaProps;
            state.writer.GetInputProps(inputIndex, out mediaProps);

            var mt = new AMMediaType();
            mt.fixedSizeSamples = true;
            mt.temporalCompression = false;

            var videoInfo = new VideoInfoHeader();
            videoInfo.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            videoInfo.BmiHeader.Width = width;
            // A negative height marks a top-down bitmap in BITMAPINFOHEADER, so the first row in
            // each sample is the top of the image.
            videoInfo.BmiHeader.Height = -height;
            videoInfo.BmiHeader.Planes = 1;
            videoInfo.BmiHeader.Compression = 0;
            videoInfo.BmiHeader.ImageSize = 0;
            videoInfo.BmiHeader.XPelsPerMeter = 0;
            videoInfo.BmiHeader.YPelsPerMeter = 0;
            videoInfo.BmiHeader.ClrUsed = 0;
            videoInfo.BmiHeader.ClrImportant = 0;

            switch (pixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    mt.subType = MediaSubType.RGB24;
                    videoInfo.BmiHeader.BitCount = 24;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                    mt.subType = MediaSubType.RGB555;
                    videoInfo.BmiHeader.BitCount = 16;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    mt.subType = MediaSubType.RGB32;
                    videoInfo.BmiHeader.BitCount = 32;
                    break;
                default:
                    throw new Exception("Unrecognized Pixelformat in bitmap");
            }

            videoInfo.SrcRect = new System.Drawing.Rectangle(0, 0, width, height);
            videoInfo.TargetRect = new System.Drawing.Rectangle(0, 0, width, height);
            // Bytes per uncompressed frame: 640x480 at 24 bits gives 640*480*24/8 = 921600.
            videoInfo.BmiHeader.ImageSize = (width * (height * videoInfo.BmiHeader.BitCount)) / 8; // From FFDShow
            // At 30 fps this is 921600*8*30 = 221184000 bits per second.
            videoInfo.BitRate = videoInfo.BmiHeader.ImageSize * 8 * fps;
            videoInfo.BitErrorRate = 0;
            // These are 100 ns ticks per frame; 30 fps gives 10000000/30 = 333333.
            videoInfo.AvgTimePerFrame = TimeSpan.TicksPerSecond / fps;

            mt.majorType = MediaType.Video;
            mt.sampleSize = videoInfo.BmiHeader.ImageSize;
            mt.formatType = FormatType.VideoInfo;
            mt.unkPtr = IntPtr.Zero;
            mt.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));

            // The header is pinned so the native call can read it through formatPtr; the handle is
            // freed right after, so mt must not be reused with this pointer.
            var videoInfoHandle = GCHandle.Alloc(videoInfo, GCHandleType.Pinned);
            try
            {
                mt.formatPtr = videoInfoHandle.AddrOfPinnedObject();
                mediaProps.SetMediaType(mt);
            }
            finally
            {
                videoInfoHandle.Free();
                mt.formatPtr = IntPtr.Zero;
            }

            // The edited input props take effect only once they are handed back to the writer.
            state.writer.SetInputProps(inputIndex, mediaProps);

            return state;
        }

        /// <summary>
        /// Call after CreateEncoder and before any WriteSample.
        /// </summary>
        public static void Begin(WmvEncoderState state)
        {
            state.writer.BeginWriting();
        }

        /// <summary>
        /// Closes writing; call it once, after the last WriteSample.
        /// </summary>
        public static void End(WmvEncoderState state)
        {
            state.writer.EndWriting();
        }

        /// <summary>
        /// Allocates a writer-owned buffer of sampleSize bytes, lets fillBuffer write into it, and
        /// passes it to the writer with timeStamp unchanged as the sample time. The sample buffer
        /// is released whether writing succeeds, is skipped or throws.
        /// </summary>
        public static void WriteSample(WmvEncoderState state, int stream, long timeStamp, int sampleSize, bool cleanPoint, Action<IntPtr> fillBuffer)
        {
            INSSBuffer sampleBuffer;

            state.writer.AllocateSample(sampleSize, out sampleBuffer);

            try
            {
                IntPtr buffer;
                sampleBuffer.GetBuffer(out buffer);
                // fillBuffer receives the raw pointer and must write no more than sampleSize
                // bytes.
                fillBuffer(buffer);

                try
                {
                    // Up to three attempts are made; only the exception from the third reaches the
                    // catch below, where an invalid-timestamp error drops the sample silently and
                    // any other error propagates.
                    TryNTimes(3, () => 
                        state.writer.WriteSample(stream, timeStamp, cleanPoint ? SampleFlag.CleanPoint : SampleFlag.None, sampleBuffer));
                }
                catch (COMException e)
                {
                    // WM_E_INVALID_TIMESTAMP
                    if (e.ErrorCode == -1072889810)  
                    {
                        // Invalid timestamp aren't fatal (e.g. dropped samples might be allowed)
                        return;
                    }
                    else
                        throw;
                }
            }
            finally
            {
                if (sampleBuffer != null)
                {
                    Marshal.ReleaseComObject(sampleBuffer);
                    sampleBuffer = null;
                }
            }
        }

        /// <summary>
        /// Runs action until it succeeds or has failed maxTries times, then rethrows that last
        /// exception; with 3, failures on attempts 1 and 2 are swallowed. Values below 2 allow a
        /// single attempt.
        /// </summary>
        private static void TryNTimes(int maxTries, Action action)
        {
            var iterations = 0;

            while (true)
            {
                try
                {
                    ++iterations;
                    action();
                    break; // done
                }
                catch (Exception)
                {
                    if (iterations < maxTries)
                        continue; // Try again
                    else
                        throw; // Don't try again
                }
            }
        }

        /// <summary>
        /// Builds a version 9 profile holding the video stream as stream 1 and, if hasAudio, the
        /// codec chosen by WmvAudioConfig as stream 2.
        /// </summary>
        public static IWMProfile CreateProfile(
            IWMProfileManager profileManager, 
            int width, 
            int height, 
            int fps, 
            bool hasAudio,
            int samplesPerSec,
            int numChannels,
            int bitsPerSample)
        {
            IWMProfile profile;
            var codecInfo = (IWMCodecInfo3)profileManager;

            profileManager.CreateEmptyProfile(WMVersion.V9_0, out profile);

            var video = CreateVideoStream(profile, 1, width, height, fps);
            profile.AddStream(video);

            if (hasAudio)
            {
                IWMStreamConfig audio = 
                    WmvAudioConfig.FindAudioCodec(profileManager, 2, samplesPerSec, numChannels, bitsPerSample);
                profile.AddStream(audio);
            }

            return profile;
        }

        /// <param name="streamNumber">Stream number this codec should use. At present this is 1.</param>
        /// <param name="height">Must be height >= 120 for wmvfiles</param>
        /// <param name="width">Must be width >= 120 for wmv files</param>
        public static IWMStreamConfig CreateVideoStream(IWMProfile profile, int streamNumber, int width, int height, int fps)
        {
            const int bitrate = 83886080;

            const int bitCount = 24;
            // One second in 100 ns ticks, so a key frame comes at least once per second.
            var maxKeyframeSpacing = TimeSpan.TicksPerSecond; // Keyframe spacing of 1 sec.

            int bufferWindow = 1000; // 1000 ms

            short quality = 95;
            long avgTimePerFrame = TimeSpan.TicksPerSecond / fps;

            // Create and setup the stream
            IWMStreamConfig streamConfig;
            IWMVideoMediaProps videoMediaProps;
            IWMPropertyVault propertyVault;

            profile.CreateNewStream(MediaType.Video, out streamConfig);
            propertyVault = (IWMPropertyVault)streamConfig;
            videoMediaProps = (IWMVideoMediaProps)streamConfig;

            streamConfig.SetStreamNumber((short)streamNumber);
            streamConfig.SetConnectionName("video");
            streamConfig.SetBitrate(bitrate);
            streamConfig.SetBufferWindow(bufferWindow);

            byte[] VBROut = BitConverter.GetBytes(0);
            // A zero Boolean turns variable bitrate off, so the fixed bitrate above applies.
            propertyVault.SetProperty("_VBRENABLED", AttrDataType.BOOL, VBROut, VBROut.Length);

            videoMediaProps.SetMaxKeyFrameSpacing(maxKeyframeSpacing);
            videoMediaProps.SetQuality(quality);

            var mt = new AMMediaType();
            mt.majorType = MediaType.Video;
            mt.subType = MediaSubType.WMV2;
            // Output samples are compressed, so their sizes vary and frames depend on earlier
            // ones.
            mt.fixedSizeSamples = false;
            mt.temporalCompression = true;
            mt.sampleSize = 0;
            mt.unkPtr = IntPtr.Zero;
            mt.formatType = FormatType.VideoInfo;

            var vi = new VideoInfoHeader();
            vi.SrcRect = new System.Drawing.Rectangle(0, 0, width, height);
            vi.TargetRect = new System.Drawing.Rectangle(0, 0, width, height);
            vi.BitRate = bitrate;
            vi.BitErrorRate = 0;
            vi.AvgTimePerFrame = avgTimePerFrame;
            vi.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            vi.BmiHeader.Width = width;
            vi.BmiHeader.Height = height;
            vi.BmiHeader.Planes = 1;
            vi.BmiHeader.BitCount = (short)bitCount;
            vi.BmiHeader.Compression = WMV2FourCC;
            // Uses the fixed 24-bit count; for example, 640x480 gives 921600 bytes.
            vi.BmiHeader.ImageSize = (width * height * bitCount) / 8;
            vi.BmiHeader.XPelsPerMeter = 0;
            vi.BmiHeader.YPelsPerMeter = 0;
            vi.BmiHeader.ClrUsed = 0;
            vi.BmiHeader.ClrImportant = 0;

            mt.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));

            // Same pinning pattern as the input type: the pointer is valid only until Free.
            var handleVI = GCHandle.Alloc(vi, GCHandleType.Pinned);

            try
            {
                mt.formatPtr = handleVI.AddrOfPinnedObject();

                videoMediaProps.SetMediaType(mt);
            }
            finally
            {
                mt.formatPtr = IntPtr.Zero;
                handleVI.Free();
            }

            return streamConfig;
        }
    }
}
