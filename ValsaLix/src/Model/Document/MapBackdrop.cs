using System.Windows;
using System.Windows.Media.Imaging;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// The background image of a slide. The critical region, in image pixels, is the part that must
    /// stay visible whatever the output's aspect.
    /// </summary>
    public class MapBackdrop
    {
        public MapBackdrop(BitmapSource image, Rect criticalRegion, string displayName, bool isUserBackdrop)
        {
            Image = image;
            CriticalRegion = criticalRegion;
            DisplayName = displayName;
            IsUserBackdrop = isUserBackdrop;
        }

        public BitmapSource Image { get; private set; }

        public Rect CriticalRegion { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// True for images the user imported, false for library, PDF and plain-colour backdrops.
        /// </summary>
        public bool IsUserBackdrop { get; private set; }

        public string Category { get; set; }
    }
}
