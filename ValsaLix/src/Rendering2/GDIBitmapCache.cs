using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Drawing2D;

namespace ValsaLix.Rendering2
{
    /// <summary>
    /// Turns WPF images into renderer bitmaps, each image once; later calls with the same image
    /// hand back the same bitmap.
    /// </summary>
    public class GDIBitmapCache
    {
        private IDrawingFactory factory;
        /// <summary>
        /// Entries are keyed by image instance and never removed.
        /// </summary>
        private Dictionary<BitmapSource, IBitmap> bitmaps = new Dictionary<BitmapSource, IBitmap>();

        public GDIBitmapCache(IDrawingFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// The bitmap has the image's size in pixels.
        /// </summary>
        public IBitmap Get(BitmapSource image)
        {
            IBitmap bitmap;
            if (!bitmaps.TryGetValue(image, out bitmap))
            {
                bitmap = Convert(image);
                bitmaps.Add(image, bitmap);
            }
            return bitmap;
        }

        private IBitmap Convert(BitmapSource image)
        {
            // Any source format is converted to Bgra32 first.
            var bgra = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
            int width = bgra.PixelWidth;
            int height = bgra.PixelHeight;
            // Four bytes per pixel, rows packed: a 100×50 image gives stride 400 and 20000 bytes.
            int stride = width * 4;
            byte[] pixels = new byte[stride * height];
            bgra.CopyPixels(pixels, stride, 0);

            IBitmap bitmap = factory.CreateBitmap(width, height, ImageFormat.Bgra32);
            // Pinning keeps the garbage collector from moving the array while SetData reads its
            // address. The finally block always releases it.
            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                bitmap.SetData(new DataBuffer(pin.AddrOfPinnedObject(), pixels.Length), stride, false);
            }
            finally
            {
                pin.Free();
            }
            return bitmap;
        }
    }
}
