/*
 * Picks an audio stream configuration for a Windows Media profile by walking every format of every
 * audio codec the profile manager reports. A format whose sample rate, channel count and bit depth
 * all equal the captured audio wins; otherwise the first enumerated format is used. The chosen
 * config gets the given stream number and the connection name "audio".
 */
using System;
using System.Text;
using WindowsMediaLib;

namespace ValsaLix.NewRecordingStudio.VideoRecording
{
    public static class WmvAudioConfig
    {
        public static WindowsMediaLib.IWMStreamConfig FindAudioCodec(
            WindowsMediaLib.IWMProfileManager profileManager, 
            int streamNum, 
            int samplesPerSec, 
            int numChannels, 
            int bitsPerSample)
        {
            // The profile manager object must also implement IWMCodecInfo3, or this cast throws.
            var codecInfo = (IWMCodecInfo3)profileManager;

            WindowsMediaLib.IWMStreamConfig firstCodec = null;
            WindowsMediaLib.IWMStreamConfig matchingCodec = null;

            WithCodecFormats(codecInfo, config =>
            {
                if (firstCodec == null)
                    firstCodec = config;

                // Only the first exact match is kept, even though enumeration continues through
                // all formats.
                if (matchingCodec == null && AcceptFormat(config, samplesPerSec, numChannels, bitsPerSample))
                    matchingCodec = config;
            });

            // Prefer the codec that exactly matches our audio format, as otherwise Windows Media Encoder will upsample our audio
            var stream = matchingCodec != null ? matchingCodec : firstCodec;
            // stream is null only when no audio codec reports any format, and the caller then gets
            // null.
            if (stream != null)
            {
                stream.SetStreamNumber((short)streamNum);
                stream.SetConnectionName("audio");
            }
            return stream;
        }

        private static bool AcceptFormat(
            WindowsMediaLib.IWMStreamConfig config, 
            int samplesPerSec, 
            int numChannels, 
            int bitsPerSample)
        {
            var mt = GetMediaType(config);
            try
            {
                if (mt.formatType != WindowsMediaLib.Defs.FormatType.WaveEx)
                    return false;

                var fmt = new WindowsMediaLib.Defs.WaveFormatEx();
                // This read is valid only because of the WaveEx check above, which guarantees that
                // formatPtr holds a WAVEFORMATEX.
                System.Runtime.InteropServices.Marshal.PtrToStructure(mt.formatPtr, fmt);
                return 
                    (fmt.nSamplesPerSec == samplesPerSec &&
                     fmt.nChannels == numChannels &&
                     fmt.wBitsPerSample == bitsPerSample);
            }
            finally
            {
                // Frees the media type's format block on every path, including the early false
                // return.
                WMUtils.FreeWMMediaType(mt);
            }
        }

        private static WindowsMediaLib.Defs.AMMediaType GetMediaType(WindowsMediaLib.IWMStreamConfig config)
        {
            var props = (WindowsMediaLib.IWMMediaProps)config;
            var bufferSize = 0;
            // The first call with a null type only reports the needed size, which the second call
            // then uses to fill mt.
            props.GetMediaType(null, ref bufferSize);
            var mt = new WindowsMediaLib.Defs.AMMediaType();
            mt.formatSize = bufferSize;
            props.GetMediaType(mt, ref bufferSize);
            return mt;
        }

        private static void WithCodecFormats(
            WindowsMediaLib.IWMCodecInfo3 codecInfo, 
            Action<WindowsMediaLib.IWMStreamConfig> action)
        {
            int numCodec;
            codecInfo.GetCodecInfoCount(WindowsMediaLib.Defs.MediaType.Audio, out numCodec);
            for (int c = 0; c < numCodec; ++c)
            {
                // This instructs the codec to not use variable bitrate encoding
                var vbrOff = BitConverter.GetBytes(0);
                // Failures here are ignored, so a codec that rejects the setting is still
                // enumerated.
                try { codecInfo.SetCodecEnumerationSetting(WindowsMediaLib.Defs.MediaType.Audio, c, "_VBRENABLED", AttrDataType.BOOL, vbrOff, vbrOff.Length); }
                catch { }

                int numStreamConfig;
                codecInfo.GetCodecFormatCount(WindowsMediaLib.Defs.MediaType.Audio, c, out numStreamConfig);
                // Each format index pair c, i yields a fresh stream config, which is passed to the
                // action.
                for (int i = 0; i < numStreamConfig; ++i)
                {
                    WindowsMediaLib.IWMStreamConfig streamConfig;
                    codecInfo.GetCodecFormat(WindowsMediaLib.Defs.MediaType.Audio, c, i, out streamConfig);
                    action(streamConfig);
                }
            }
        }
    }
}
