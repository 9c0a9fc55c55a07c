namespace ValsaLix.ViewModel
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;
    using Color = System.Windows.Media.Color;
    using C = System.Drawing;
    using System.Drawing.Drawing2D;
    using D = System.Drawing;
    using Microsoft.Win32;
    using System.Windows.Media.Imaging;
    using ValsaLix.Model.Document;
    using ValsaLix.View;
    using ValsaLix.Utility;



    public static class BackgroundImporter
    {
        public static OpenFileDialog importDialog = ImagePickerHelper.BuildPicker();
        private static OpenFileDialog libraryDialog = ImagePickerHelper.BuildPicker();

        public static OpenFileDialog GetLibraryDialog()
        {
            var assemblyFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var libraryFolder = Path.Combine(assemblyFolder, @"Data\Library Images");
            libraryDialog.InitialDirectory = libraryFolder;
            return libraryDialog;
        }

        /// <summary>
        /// Returns null when the user cancels the file dialog or the region picker. In both success
        /// paths the backdrop is flagged true.
        /// </summary>
        public static MapBackdrop ImportBackground(OpenFileDialog ofd, Size projectAspect)
        {
            var dialogResult = ofd.ShowDialog();

            if (dialogResult == true)
            {
                // The next import starts in the folder that was just used.
                ofd.InitialDirectory = Path.GetDirectoryName(ofd.FileName);
                var filename = ofd.FileName;
                var shortname = Path.GetFileName(filename);

                var bitmap = OpenBitmapWithOrientation(filename);

                // the image is too small, start with whole image as region
                if (bitmap.PixelWidth < 200 || bitmap.PixelHeight < 200)
                {
                    Rect region = CriticalRegionPickController.ZoomToFill(new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), projectAspect);
                    return new MapBackdrop(bitmap, region, shortname, true);
                }
                // do the zoom-to-fit critical region picking
                else
                {

                    var newRegion = CriticalRegionPickController.Pick(App.Current.MainWindow, bitmap, projectAspect);

                    if (newRegion != null)
                    {
                        return new MapBackdrop(bitmap, newRegion.Value, shortname, true);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Maps EXIF orientation 1 to 8 onto the System.Drawing flip and rotate that makes the
        /// image upright; for example, 6 (camera rotated) becomes a 90 degree clockwise turn.
        /// Unknown values leave the image unchanged.
        /// </summary>
        static D.RotateFlipType ExifOrientationTransform(int orientation)
        {
            //orientation values ranging from 1 to 8
            switch (orientation)
            {
                case 1:
                    return D.RotateFlipType.RotateNoneFlipNone;

                case 2:
                    return D.RotateFlipType.RotateNoneFlipX;

                case 3:
                    return D.RotateFlipType.Rotate180FlipNone;

                case 4:
                    return D.RotateFlipType.Rotate180FlipX;

                case 5:
                    return D.RotateFlipType.Rotate90FlipX;

                case 6:
                    return D.RotateFlipType.Rotate90FlipNone;

                case 7:
                    return D.RotateFlipType.Rotate270FlipX;

                case 8:
                    return D.RotateFlipType.Rotate270FlipNone;

                default:
                    return D.RotateFlipType.RotateNoneFlipNone;
            }
        }

        /// <summary>
        /// Returns the exif orientation if it's found, a value of 1 is returned if no info found
        /// </summary>
        static int GetExifOrientation(System.Drawing.Bitmap bitmap)
        {
            const int EXIF_ORIENTATION = 0x0112;
            if (-1 < Array.IndexOf(bitmap.PropertyIdList, EXIF_ORIENTATION))
            {
                // Only the first byte of the tag value is read. The 16-bit value is little-endian
                // in the usual layout, so the valid range 1 to 8 fits in that byte.
                return bitmap.GetPropertyItem(EXIF_ORIENTATION).Value[0];
            }

            return 1;
        }

        static void RemoveExifOrientation(D.Bitmap bitmap)
        {
            const int EXIF_ORIENTATION = 0x0112;

            if (bitmap.PropertyIdList.Contains(EXIF_ORIENTATION))
                bitmap.RemovePropertyItem(EXIF_ORIENTATION);
        }

        /// <summary>
        /// Returns the exif orientation if it's found, a value of 1 is returned if no info found
        /// </summary>
        static int GetExifOrientation(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            // Tag 274 is the same orientation tag (0x0112) read through the WPF metadata query
            // path. A bitmap without metadata would make meta null.
            const string EXIFQUERY = "/app1/{ushort=0}/{ushort=274}";
            var meta = (BitmapMetadata)bitmap.Metadata;

            if (meta.ContainsQuery(EXIFQUERY))
            {
                return (int)meta.GetQuery(EXIFQUERY);
            }

            return 1;
        }

        static BitmapSource OpenBitmapWithOrientation(string path)
        {
            var src = (D.Bitmap)D.Bitmap.FromFile(path);

            // The format is normalised before rotating, so RotateFlip and the conversion to
            // BitmapSource only ever see 24 or 32 bpp data.
            src = Ensure24or32bit(src);

            var orientation = GetExifOrientation(src);
            var transformType = ExifOrientationTransform(orientation);

            // RotateFlip swaps width and height for 90 and 270 degree cases, so the pixel size
            // checked by the caller is the upright size.
            src.RotateFlip(transformType);

            // While it is commonly considered to be unacceptable to modify the metadata of an image the EXIF orientation tag breaks a number of applications. 
            RemoveExifOrientation(src);

            var bitmap = DrawingUtil.ToBitmapSource(src);

            // The GDI+ bitmap holds a lock on the file until it is disposed; it must be disposed
            // only after ToBitmapSource has copied the pixels out.
            src.Dispose();

            return bitmap;
        }

        /// <summary>
        /// Returns a supported pixel format for high-color images
        /// </summary>
        static D.Bitmap Ensure24or32bit(D.Bitmap src)
        {
            int bitsPerPixel = D.Image.GetPixelFormatSize(src.PixelFormat);
            if (bitsPerPixel == 24 || bitsPerPixel == 32)
            {
                return src;
            }

            // Lower depths such as indexed 8 bpp and 48 or 64 bpp both end up as 24bppRgb, so any
            // alpha in a 64 bpp image is lost.
            var result = DrawingUtil.ConvertToFormat(src, D.Imaging.PixelFormat.Format24bppRgb);

            src.Dispose();

            return result;
        }


    }
}
