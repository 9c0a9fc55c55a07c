using System.Windows.Media.Imaging;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// The picture of a symbol frame. Frames of one symbol may share an image.
    /// </summary>
    public class SymbolImage
    {
        public SymbolImage(BitmapSource bitmapSource)
        {
            BitmapSource = bitmapSource;
        }

        public BitmapSource BitmapSource { get; private set; }
    }
}
