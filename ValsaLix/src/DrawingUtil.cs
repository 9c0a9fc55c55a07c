/*
 * Helpers for bitmaps and for moving between WPF bitmap sources and GDI+ bitmaps. ZoomToRect fits
 * an aspect ratio centred inside a rectangle, and ScaledBitmap uses it to redraw images into the
 * 1920x1080 backdrop frame. ToBitmap turns a rendered WPF image into a GDI+ bitmap; the drag panel
 * builds its cursor from it. Each method that returns a new Bitmap leaves its disposal to the
 * caller.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValsaLix
{
    public static class DrawingUtil
    {
        /// <summary>
        /// Returns the largest rectangle with size's aspect ratio centred in rect. A size wider
        /// than rect keeps rect's width and shrinks the height: size 200x100 in a 100x100 rect
        /// gives height 50 at Y = 25.
        /// </summary>
        public static Rectangle ZoomToRect(Size size, Rectangle rect)
        {
            float size_ratio = (float)size.Width / (float)size.Height;
            float rect_ratio = (float)rect.Width / (float)rect.Height;
            Rectangle zoomed_rect = new Rectangle();
            if (size_ratio > rect_ratio)
            {
                // Based on width
                zoomed_rect.X = rect.X;
                zoomed_rect.Width = rect.Width;
                float ratio = rect_ratio / size_ratio;
                // The height is truncated to int, and integer division splits the leftover; e.g.
                // 101 − 50 = 51 gives an offset of 25.
                zoomed_rect.Height = (int)(rect.Height * ratio);
                zoomed_rect.Y = rect.Y + (rect.Height - zoomed_rect.Height) / 2;
            }
            else
            {
                // Based on height
                zoomed_rect.Y = rect.Y;
                zoomed_rect.Height = rect.Height;
                float ratio = size_ratio / rect_ratio;
                zoomed_rect.Width = (int)(rect.Width * ratio);
                zoomed_rect.X = rect.X + (rect.Width - zoomed_rect.Width) / 2;
            }

            return zoomed_rect;
        }

        /// <summary>
        /// Float version of the same fit, without rounding.
        /// </summary>
        public static RectangleF ZoomToRect(SizeF size, RectangleF rect)
        {
            float size_ratio = size.Width / size.Height;
            float rect_ratio = rect.Width / rect.Height;
            RectangleF zoomed_rect = new RectangleF();
            if (size_ratio > rect_ratio)
            {
                // Based on width
                zoomed_rect.X = rect.X;
                zoomed_rect.Width = rect.Width;
                float ratio = rect_ratio / size_ratio;
                zoomed_rect.Height = rect.Height * ratio;
                zoomed_rect.Y = rect.Y + (rect.Height - zoomed_rect.Height) / 2;
            }
            else
            {
                // Based on height
                zoomed_rect.Y = rect.Y;
                zoomed_rect.Height = rect.Height;
                float ratio = size_ratio / rect_ratio;
                zoomed_rect.Width = rect.Width * ratio;
                zoomed_rect.X = rect.X + (rect.Width - zoomed_rect.Width) / 2;
            }

            return zoomed_rect;
        }

        /// <summary>
        /// NaN or infinite DPI counts as missing, so ToBitmap leaves that axis unscaled.
        /// </summary>
        private static bool IsDpiValid(double dpi)
        {
            if (Double.IsNaN(dpi) || Double.IsInfinity(dpi))
            {
                return false;
            }
            return true;
        }

        public static Bitmap ToBitmap(this BitmapSource bitmapSource)
        {
            // Scale to screen dpi
            var screenDpi = 96.0;
            // A 192 DPI source gives scale 0.5, so 200 pixels become 100, matching its size at 96
            // DPI.
            var scaleX = 1.0;
            var scaleY = 1.0;
            if (IsDpiValid(bitmapSource.DpiX))
            {
                scaleX = screenDpi / bitmapSource.DpiX;
            }

            if (IsDpiValid(bitmapSource.DpiY))
            {
                scaleY = screenDpi / bitmapSource.DpiY;
            }
            bitmapSource = new TransformedBitmap(bitmapSource, new ScaleTransform(scaleX, scaleY));

            // Convert to a 32 bit format matching the target bitmap
            bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgra32, null, 1);

            // Bgra32 has the same byte order in memory as GDI+ Format32bppArgb, so the pixels are
            // copied without reordering.
            Bitmap bitmap = null;

            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;

            // At 32 bits per pixel a row is width × 4 bytes, e.g. 400 for 100 pixels, which is the
            // GDI+ row length too, so the straight copy lines up.
            int stride = (width * bitmapSource.Format.BitsPerPixel + 7) / 8;
            int padding = width * bitmapSource.Format.BitsPerPixel / 8 - stride;
            byte[] bytes = new byte[height * stride];
            bitmapSource.CopyPixels(bytes, stride, 0);

            bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);

            unsafe
            {
                fixed (byte* pByte = bytes)
                {
                    byte* srcByte = pByte;
                    byte* endByte = pByte + bytes.Length;

                    // Copies the whole pixel buffer into the locked GDI+ bitmap, one byte at a
                    // time in order.
                    byte* dstByte = (byte*)data.Scan0.ToPointer();
                    while (srcByte < endByte)
                    {
                        // Copying byte by byte
                        *dstByte = *srcByte;
                        srcByte++;
                        dstByte++;
                    }
                }
            }

            bitmap.UnlockBits(data);

            return bitmap;
        }

        // Largest frame the recording studio writes (1080 lines); backdrops are scaled to fit it.
        private const int BackdropWidth = 1920;
        /// <summary>
        /// Read only by ScaledBitmap, through ZoomToRect.
        /// </summary>
        private const int BackdropHeight = 1080;

        public static BitmapSource ToBitmapSource(Bitmap bitmap)
        {
            // Copies the pixels out as 32 bit BGRA at 96 DPI, so the result's size in DIPs equals
            // its pixel size and the GDI+ bitmap may be disposed afterwards.
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // LockBits delivers the pixels as 32bppArgb, converting if the bitmap has another
            // format.
            var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var source = BitmapSource.Create(bitmap.Width, bitmap.Height, 96.0, 96.0, PixelFormats.Bgra32, null,
                    data.Scan0, data.Stride * bitmap.Height, data.Stride);
                // Freezing makes the source read-only and usable from other threads; finally
                // unlocks the bitmap even if Create throws.
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// A new 32-bit ARGB bitmap with every pixel set to the given colour.
        /// </summary>
        public static Bitmap CreatePlainImage(int width, int height, System.Drawing.Color color)
        {
            var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            return bitmap;
        }

        public static Bitmap ConvertToFormat(Bitmap source, System.Drawing.Imaging.PixelFormat format)
        {
            // Redraws the image in the new format (not indexed); the property items, e.g. the EXIF
            // orientation, are carried over.
            var result = new Bitmap(source.Width, source.Height, format);
            // A destination rectangle of the source's pixel size keeps the pixel size whatever DPI
            // the source records.
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            }
            foreach (var item in source.PropertyItems)
            {
                result.SetPropertyItem(item);
            }
            return result;
        }

        public static Bitmap ScaledBitmap(Bitmap source)
        {
            // Scales up or down, keeping the aspect ratio, to the largest size that fits the
            // 1920x1080 frame; e.g. a 612x792 page becomes 834x1080.
            var target = ZoomToRect(source.Size, new Rectangle(0, 0, BackdropWidth, BackdropHeight));
            // High-quality bicubic interpolation with half-pixel offset gives a smooth resample
            // without shifting the edges.
            var result = new Bitmap(target.Width, target.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.DrawImage(source, new Rectangle(0, 0, target.Width, target.Height));
            }
            return result;
        }

    }
}
