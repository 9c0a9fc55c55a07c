// Stand-in for the Windows Media Format SDK writer, as seen through the WindowsMediaLib interop.
// It encodes nothing: it stores the profile and every sample it is given in a container of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsMediaLib
{
    /// <summary>
    /// File layout (little-endian, strings length-prefixed UTF-8):
    /// "SWMV", int32 version (1), int32 profile version, bool live source, int32 stream count;
    /// per stream, in profile order (= input order): int16 stream number, string connection name,
    /// int32 bitrate, int32 buffer window (ms), int64 max key frame spacing, int16 quality,
    /// int32 property count and per property (string name, int32 type, int32 length, bytes),
    /// the stream's media type, then the input's media type. A media type is: major type, subtype
    /// and format type GUIDs (16 bytes each), bool fixed size samples, bool temporal compression,
    /// int32 sample size, int32 format length, format bytes.
    /// Then one record per sample: byte 1, int16 stream number, int64 time (100 ns units),
    /// int32 flags, int32 length, data. Last: byte 0, int32 sample count.
    /// </summary>
    internal class Writer : IWMWriter, IWMWriterAdvanced
    {
        private const int FileVersion = 1;

        private readonly object sync = new object();
        private Profile profile;
        private List<StreamConfig> streams = new List<StreamConfig>();
        private List<MediaTypeData> inputs = new List<MediaTypeData>();
        private string filename;
        private bool liveSource;

        private BinaryWriter output;
        private long[] lastTimes;
        private int sampleCount;

        public void SetProfile(IWMProfile pProfile)
        {
            var newProfile = pProfile as Profile;
            if (newProfile == null)
                throw HResult.Error(HResult.E_INVALIDARG, "Not a profile of this library.");
            lock (sync)
            {
                CheckNotWriting();
                profile = newProfile;
                streams = newProfile.Streams.Select(x => x.Copy()).ToList();
                inputs = streams.Select(x => x.MediaType.Copy()).ToList();
            }
        }

        public void SetOutputFilename(string pwszFilename)
        {
            if (string.IsNullOrEmpty(pwszFilename))
                throw HResult.Error(HResult.E_INVALIDARG, "No file name given.");
            lock (sync)
            {
                CheckNotWriting();
                filename = pwszFilename;
            }
        }

        public void SetLiveSource(bool fIsLiveSource)
        {
            lock (sync)
            {
                CheckNotWriting();
                liveSource = fIsLiveSource;
            }
        }

        public void GetInputProps(int dwInputNum, out IWMInputMediaProps ppInput)
        {
            lock (sync)
            {
                CheckInput(dwInputNum);
                ppInput = new InputMediaProps(inputs[dwInputNum].Copy());
            }
        }

        public void SetInputProps(int dwInputNum, IWMInputMediaProps pInput)
        {
            var props = pInput as InputMediaProps;
            if (props == null)
                throw HResult.Error(HResult.E_INVALIDARG, "Not input properties of this library.");
            lock (sync)
            {
                CheckNotWriting();
                CheckInput(dwInputNum);
                inputs[dwInputNum] = props.MediaType.Copy();
            }
        }

        public void BeginWriting()
        {
            lock (sync)
            {
                CheckNotWriting();
                if (profile == null || streams.Count == 0 || filename == null)
                    throw HResult.Error(HResult.E_UNEXPECTED, "A profile with streams and an output file must be set first.");

                output = new BinaryWriter(File.Create(filename), Encoding.UTF8);
                output.Write(Encoding.ASCII.GetBytes("SWMV"));
                output.Write(FileVersion);
                output.Write((int)profile.Version);
                output.Write(liveSource);
                output.Write(streams.Count);
                for (int i = 0; i < streams.Count; ++i)
                {
                    streams[i].Write(output);
                    inputs[i].Write(output);
                }
                lastTimes = Enumerable.Repeat(long.MinValue, streams.Count).ToArray();
                sampleCount = 0;
            }
        }

        public void AllocateSample(int dwSampleSize, out INSSBuffer ppSample)
        {
            if (dwSampleSize < 0)
                throw HResult.Error(HResult.E_INVALIDARG, "Negative sample size.");
            ppSample = SampleBuffer.Create(dwSampleSize);
        }

        /// <summary>
        /// A sample earlier than the last one written to the same input is refused with
        /// WM_E_INVALID_TIMESTAMP.
        /// </summary>
        public void WriteSample(int dwInputNum, long cnsSampleTime, SampleFlag dwFlags, INSSBuffer pSample)
        {
            if (pSample == null)
                throw HResult.Error(HResult.E_POINTER, "No sample given.");
            IntPtr data;
            int length;
            pSample.GetBuffer(out data);
            pSample.GetLength(out length);

            lock (sync)
            {
                if (output == null)
                    throw HResult.Error(HResult.E_UNEXPECTED, "WriteSample outside BeginWriting and EndWriting.");
                CheckInput(dwInputNum);
                if (cnsSampleTime < lastTimes[dwInputNum])
                    throw HResult.Error(HResult.WM_E_INVALID_TIMESTAMP, "Sample time " + cnsSampleTime + " is before the last one on input " + dwInputNum + ".");

                var bytes = new byte[length];
                Marshal.Copy(data, bytes, 0, length);
                output.Write((byte)1);
                output.Write(streams[dwInputNum].StreamNumber);
                output.Write(cnsSampleTime);
                output.Write((int)dwFlags);
                output.Write(length);
                output.Write(bytes);
                lastTimes[dwInputNum] = cnsSampleTime;
                ++sampleCount;
            }
        }

        public void EndWriting()
        {
            lock (sync)
            {
                if (output == null)
                    throw HResult.Error(HResult.E_UNEXPECTED, "EndWriting without BeginWriting.");
                output.Write((byte)0);
                output.Write(sampleCount);
                output.Dispose();
                output = null;
            }
        }

        private void CheckNotWriting()
        {
            if (output != null)
                throw HResult.Error(HResult.E_UNEXPECTED, "Not allowed while writing.");
        }

        private void CheckInput(int input)
        {
            if (input < 0 || input >= inputs.Count)
                throw HResult.Error(HResult.E_INVALIDARG, "No input " + input + ".");
        }
    }
}
