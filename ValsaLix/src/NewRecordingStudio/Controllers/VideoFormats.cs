using System.Collections.Generic;
using System.Linq;

using MediaSources;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    /// <summary>
    /// Format selection rules for the setup screen.
    /// </summary>
    public static class VideoFormats
    {
        public static IEnumerable<VideoStreamFormat> AvailableFormats(Maybe<int> deviceId, Capture2 capture)
        {
            // No camera means no formats, which leaves the format selection unchanged.
            if (!deviceId.HasValue)
                return Enumerable.Empty<VideoStreamFormat>();
            return GetUserVisibleFormats(capture.VideoStreamFormats(deviceId.Value));
        }

        public static IEnumerable<VideoStreamFormat> GetUserVisibleFormats(IEnumerable<VideoStreamFormat> possibleFormats)
        {
            // Min would throw on an empty sequence, hence the early return.
            if (!possibleFormats.Any())
                return possibleFormats;

            // Only show the least compressed formats
            var minCompression = possibleFormats.Select(x => x.Compression).Min();
            // Every format that shares the lowest compression value is kept, so ties all stay
            // visible.
            return possibleFormats.Where(x => x.Compression == minCompression);
        }

        public static VideoStreamFormat GetBestFormat(IEnumerable<VideoStreamFormat> possibleFormats)
        {
            // Returns null for an empty list; the caller only asks when at least one format
            // exists.
            if (!possibleFormats.Any())
                return null;

            // Decent default, good compromise for framerate and framesize.
            // We don't want by default to render to a framebuffer at higher res than 640x480 because our
            // export dialog defaults to that.
            var selectedFormat = GetUserVisibleFormats(possibleFormats).Where(x => x.Width <= 640).OrderBy(x => x.Width).LastOrDefault();
            // Nothing is 640 wide or narrower, so the narrowest visible format is taken instead;
            // e.g. widths 800 and 1280 give 800.
            if (selectedFormat == null)
                selectedFormat = GetUserVisibleFormats(possibleFormats).OrderBy(x => x.Width).First();
            return selectedFormat;
        }

        public static bool FormatMatchesSize(VideoStreamFormat format, System.Windows.Size size)
        {
            // Both dimensions must match exactly; a format that matches only in width does not
            // count.
            return format.Width == size.Width && format.Height == size.Height;
        }
    }
}
