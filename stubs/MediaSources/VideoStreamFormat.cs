// Stand-in for the MediaSources capture library's description of one capture mode of a camera.
using System;

namespace MediaSources
{
    /// <summary>
    /// A frame size with its compression (0 = uncompressed, otherwise a FourCC) and frame rate range.
    /// Two formats with the same values are equal.
    /// </summary>
    public class VideoStreamFormat
    {
        public VideoStreamFormat(int width, int height, int compression, double minFrameRate, double maxFrameRate)
        {
            Width = width;
            Height = height;
            Compression = compression;
            MinFrameRate = minFrameRate;
            MaxFrameRate = maxFrameRate;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Compression { get; private set; }
        public double MinFrameRate { get; private set; }
        public double MaxFrameRate { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as VideoStreamFormat;
            return other != null &&
                Width == other.Width &&
                Height == other.Height &&
                Compression == other.Compression &&
                MinFrameRate == other.MinFrameRate &&
                MaxFrameRate == other.MaxFrameRate;
        }

        public override int GetHashCode()
        {
            return ((Width * 397 ^ Height) * 397 ^ Compression) * 397 ^ MinFrameRate.GetHashCode() ^ MaxFrameRate.GetHashCode();
        }

        public override string ToString()
        {
            var codec = Compression == 0 ? "uncompressed" : FourCCText(Compression);
            return string.Format("{0} x {1}, {2}, {3}-{4} fps", Width, Height, codec, MinFrameRate, MaxFrameRate);
        }

        private static string FourCCText(int fourCC)
        {
            var chars = new char[4];
            for (int i = 0; i < 4; ++i)
                chars[i] = (char)((fourCC >> (8 * i)) & 0xFF);
            return new string(chars);
        }
    }
}
