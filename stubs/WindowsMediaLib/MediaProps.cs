// Stand-in for the media type handling of the Windows Media Format SDK objects (stream
// configurations and writer inputs), as seen through the WindowsMediaLib interop.
using System;
using System.IO;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    internal static class HResult
    {
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        public const int E_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);
        public const int WM_E_INVALID_TIMESTAMP = -1072889810;

        public static COMException Error(int hr, string message)
        {
            return new COMException(message, hr);
        }
    }

    /// <summary>
    /// A media type held by value, with its own copy of the format block.
    /// </summary>
    internal class MediaTypeData
    {
        public Guid MajorType;
        public Guid SubType;
        public bool FixedSizeSamples;
        public bool TemporalCompression;
        public int SampleSize;
        public Guid FormatType;
        public byte[] Format = new byte[0];

        public MediaTypeData Copy()
        {
            var copy = (MediaTypeData)MemberwiseClone();
            copy.Format = (byte[])Format.Clone();
            return copy;
        }

        public static MediaTypeData From(AMMediaType type)
        {
            if (type == null)
                throw HResult.Error(HResult.E_POINTER, "No media type given.");
            if (type.formatSize < 0 || (type.formatSize > 0 && type.formatPtr == IntPtr.Zero))
                throw HResult.Error(HResult.E_POINTER, "The media type's format block is missing.");

            var format = new byte[type.formatSize];
            if (format.Length > 0)
                Marshal.Copy(type.formatPtr, format, 0, format.Length);
            return new MediaTypeData
            {
                MajorType = type.majorType,
                SubType = type.subType,
                FixedSizeSamples = type.fixedSizeSamples,
                TemporalCompression = type.temporalCompression,
                SampleSize = type.sampleSize,
                FormatType = type.formatType,
                Format = format,
            };
        }

        /// <summary>Fills type, with the format block in newly allocated task memory.</summary>
        public void CopyTo(AMMediaType type)
        {
            type.majorType = MajorType;
            type.subType = SubType;
            type.fixedSizeSamples = FixedSizeSamples;
            type.temporalCompression = TemporalCompression;
            type.sampleSize = SampleSize;
            type.formatType = FormatType;
            type.unkPtr = IntPtr.Zero;
            type.formatSize = Format.Length;
            type.formatPtr = IntPtr.Zero;
            if (Format.Length > 0)
            {
                type.formatPtr = Marshal.AllocCoTaskMem(Format.Length);
                Marshal.Copy(Format, 0, type.formatPtr, Format.Length);
            }
        }

        public void Write(BinaryWriter output)
        {
            output.Write(MajorType.ToByteArray());
            output.Write(SubType.ToByteArray());
            output.Write(FormatType.ToByteArray());
            output.Write(FixedSizeSamples);
            output.Write(TemporalCompression);
            output.Write(SampleSize);
            output.Write(Format.Length);
            output.Write(Format);
        }
    }

    internal class MediaProps : IWMMediaProps
    {
        protected MediaTypeData mediaType;

        public MediaProps(MediaTypeData mediaType)
        {
            this.mediaType = mediaType;
        }

        public MediaTypeData MediaType
        {
            get { return mediaType; }
        }

        public void GetMediaType(AMMediaType pType, ref int pcbType)
        {
            // Counts only the format block. In the Windows Media Format SDK the size asked for
            // with a null pType also covers the WM_MEDIA_TYPE structure, because the format block
            // is placed in the same buffer.
            var needed = mediaType.Format.Length;
            if (pType == null)
            {
                pcbType = needed;
                return;
            }
            if (pcbType < needed)
                throw HResult.Error(HResult.E_INSUFFICIENT_BUFFER, "The media type needs " + needed + " bytes.");
            mediaType.CopyTo(pType);
            pcbType = needed;
        }

        public void SetMediaType(AMMediaType pType)
        {
            mediaType = MediaTypeData.From(pType);
        }
    }

    internal class InputMediaProps : MediaProps, IWMInputMediaProps
    {
        public InputMediaProps(MediaTypeData mediaType)
            : base(mediaType)
        {
        }
    }
}
