// Stand-in for the profile manager, codec information, profiles and stream configurations of
// the Windows Media Format SDK, as seen through the WindowsMediaLib interop. The only codec is
// uncompressed PCM audio, offered in a few formats.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    internal class StreamConfig : MediaProps, IWMStreamConfig, IWMVideoMediaProps, IWMPropertyVault
    {
        public short StreamNumber;
        public string ConnectionName = "";
        public int Bitrate;
        public int BufferWindow;
        public long MaxKeyFrameSpacing;
        public short Quality;
        public List<Tuple<string, AttrDataType, byte[]>> Properties = new List<Tuple<string, AttrDataType, byte[]>>();

        public StreamConfig(MediaTypeData mediaType)
            : base(mediaType)
        {
        }

        public StreamConfig Copy()
        {
            var copy = (StreamConfig)MemberwiseClone();
            copy.mediaType = mediaType.Copy();
            copy.Properties = Properties.ToList();
            return copy;
        }

        public void SetStreamNumber(short wStreamNum)
        {
            StreamNumber = wStreamNum;
        }

        public void SetConnectionName(string pwszInputName)
        {
            ConnectionName = pwszInputName ?? "";
        }

        public void SetBitrate(int pdwBitrate)
        {
            Bitrate = pdwBitrate;
        }

        public void SetBufferWindow(int msBufferWindow)
        {
            BufferWindow = msBufferWindow;
        }

        public void SetMaxKeyFrameSpacing(long llTime)
        {
            MaxKeyFrameSpacing = llTime;
        }

        public void SetQuality(short dwQuality)
        {
            Quality = dwQuality;
        }

        public void SetProperty(string pszName, AttrDataType pType, byte[] pValue, int dwSize)
        {
            Properties = SetAttribute(Properties, pszName, pType, pValue, dwSize);
        }

        /// <summary>Replaces or adds the named attribute, keeping dwSize bytes of the value.</summary>
        public static List<Tuple<string, AttrDataType, byte[]>> SetAttribute(
            List<Tuple<string, AttrDataType, byte[]>> attributes, string name, AttrDataType type, byte[] value, int size)
        {
            if (string.IsNullOrEmpty(name) || value == null || size < 0 || size > value.Length)
                throw HResult.Error(HResult.E_INVALIDARG, "Invalid attribute " + name + ".");
            var result = attributes.Where(x => x.Item1 != name).ToList();
            result.Add(Tuple.Create(name, type, value.Take(size).ToArray()));
            return result;
        }

        public void Write(BinaryWriter output)
        {
            output.Write(StreamNumber);
            output.Write(ConnectionName);
            output.Write(Bitrate);
            output.Write(BufferWindow);
            output.Write(MaxKeyFrameSpacing);
            output.Write(Quality);
            output.Write(Properties.Count);
            foreach (var property in Properties)
            {
                output.Write(property.Item1);
                output.Write((int)property.Item2);
                output.Write(property.Item3.Length);
                output.Write(property.Item3);
            }
            mediaType.Write(output);
        }
    }

    internal class Profile : IWMProfile
    {
        public readonly WMVersion Version;
        public readonly List<StreamConfig> Streams = new List<StreamConfig>();

        public Profile(WMVersion version)
        {
            Version = version;
        }

        public void CreateNewStream(Guid guidStreamType, out IWMStreamConfig ppConfig)
        {
            // Only video and audio are accepted. Profiles in the SDK also take other major types,
            // such as script streams.
            if (guidStreamType != MediaType.Video && guidStreamType != MediaType.Audio)
                throw HResult.Error(HResult.E_INVALIDARG, "Unsupported stream type " + guidStreamType + ".");
            ppConfig = new StreamConfig(new MediaTypeData { MajorType = guidStreamType });
        }

        public void AddStream(IWMStreamConfig pConfig)
        {
            var config = pConfig as StreamConfig;
            if (config == null)
                throw HResult.Error(HResult.E_INVALIDARG, "Not a stream configuration of this library.");
            // As in the SDK, stream numbers run from 1 to 63, and the profile keeps its own copy
            // of the configuration.
            if (config.StreamNumber < 1 || config.StreamNumber > 63 || Streams.Any(x => x.StreamNumber == config.StreamNumber))
                throw HResult.Error(HResult.E_INVALIDARG, "Stream number " + config.StreamNumber + " is invalid or already used.");
            Streams.Add(config.Copy());
        }
    }

    internal class ProfileManager : IWMProfileManager, IWMCodecInfo3
    {
        private static readonly Guid PcmSubType = new Guid("00000001-0000-0010-8000-00aa00389b71");
        private const short WaveFormatPcm = 1;

        // (samples per second, channels, bits per sample) of the one audio codec, uncompressed PCM.
        private static readonly int[][] pcmFormats =
        {
            new[] { 44100, 2, 16 },
            new[] { 48000, 2, 16 },
            new[] { 44100, 1, 16 },
            new[] { 22050, 1, 16 },
            new[] { 22050, 1, 8 },
        };

        private List<Tuple<string, AttrDataType, byte[]>> pcmSettings = new List<Tuple<string, AttrDataType, byte[]>>();

        public void CreateEmptyProfile(WMVersion dwVersion, out IWMProfile ppProfile)
        {
            ppProfile = new Profile(dwVersion);
        }

        public void GetCodecInfoCount(Guid guidType, out int pcCodecs)
        {
            pcCodecs = guidType == MediaType.Audio ? 1 : 0;
        }

        public void GetCodecFormatCount(Guid guidType, int dwCodecIndex, out int pcFormat)
        {
            CheckCodec(guidType, dwCodecIndex);
            pcFormat = pcmFormats.Length;
        }

        public void GetCodecFormat(Guid guidType, int dwCodecIndex, int dwFormatIndex, out IWMStreamConfig ppIStreamConfig)
        {
            CheckCodec(guidType, dwCodecIndex);
            if (dwFormatIndex < 0 || dwFormatIndex >= pcmFormats.Length)
                throw HResult.Error(HResult.E_INVALIDARG, "No format " + dwFormatIndex + ".");

            var f = pcmFormats[dwFormatIndex];
            var blockAlign = (short)(f[1] * f[2] / 8);
            var wave = new WaveFormatEx
            {
                wFormatTag = WaveFormatPcm,
                nChannels = (short)f[1],
                nSamplesPerSec = f[0],
                nAvgBytesPerSec = f[0] * blockAlign,
                nBlockAlign = blockAlign,
                wBitsPerSample = (short)f[2],
                cbSize = 0,
            };

            var config = new StreamConfig(new MediaTypeData
            {
                MajorType = MediaType.Audio,
                SubType = PcmSubType,
                FixedSizeSamples = true,
                TemporalCompression = false,
                SampleSize = blockAlign,
                FormatType = FormatType.WaveEx,
                Format = ToBytes(wave),
            });
            config.Bitrate = wave.nAvgBytesPerSec * 8;
            config.Properties = pcmSettings.ToList();
            ppIStreamConfig = config;
        }

        public void SetCodecEnumerationSetting(Guid guidType, int dwCodecIndex, string pszName, AttrDataType Type, byte[] pValue, int dwSize)
        {
            CheckCodec(guidType, dwCodecIndex);
            pcmSettings = StreamConfig.SetAttribute(pcmSettings, pszName, Type, pValue, dwSize);
        }

        private static void CheckCodec(Guid guidType, int codecIndex)
        {
            if (guidType != MediaType.Audio || codecIndex != 0)
                throw HResult.Error(HResult.E_INVALIDARG, "No codec " + codecIndex + " of type " + guidType + ".");
        }

        private static byte[] ToBytes(WaveFormatEx wave)
        {
            var size = Marshal.SizeOf(typeof(WaveFormatEx));
            var memory = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(wave, memory, false);
                var bytes = new byte[size];
                Marshal.Copy(memory, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }
    }
}
