using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Drawing;

namespace ValsaLix
{
    public static class CursorBuilder
    {
        public static Cursor FromBitmap(Bitmap image) {
            if (image == null) {
                throw new ArgumentException("Image must not be null");
            }
            // The hotspot sits at the image centre, e.g. a 32x32 image gives (16,16); odd sizes
            // round down.
            return FromBitmap(image, image.Width/2, image.Height/2);
        }

        public static Cursor FromBitmap(Bitmap image, int hotspotX, int hotspotY) {
            if (image == null) {
                throw new ArgumentException("Image must not be null");
            }
            // Monochrome mask of the same size as the image; CreateIconIndirect needs a mask even
            // when a colour bitmap is given.
            var bitmap = new Bitmap(image.Width, image.Height,
                                       System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

            var iconInfo = new IconInfo();
            // False makes Win32 build a cursor, so the hotspot fields are used; for an icon they
            // would be ignored.
            iconInfo.fIcon = false;
            iconInfo.xHotspot = hotspotX;
            iconInfo.yHotspot = hotspotY;
            iconInfo.hbmColor = image.GetHbitmap();
            iconInfo.hbmMask = bitmap.GetHbitmap();
            // As the cursor itself calls CreateIconIndirect(&ii) and afterwards destroys 
            // the icon by itself, we must take this value and don’t have to call 
            // DestroyIcon() on our own!

            var unmanagedIconHandle = new IconHandle(NativeMethods.CreateIconIndirect(ref iconInfo));
            // CreateIconIndirect copies both bitmaps, so ours are freed here.
            NativeMethods.DeleteObject(iconInfo.hbmColor);
            NativeMethods.DeleteObject(iconInfo.hbmMask);
            bitmap.Dispose();

            return CursorInteropHelper.Create(unmanagedIconHandle);
        }

        // Struct that describes our Icon
        // The used type definitions are representations of unmanaged Win32 API types,
        // declared here as BOOL, DWORD and HBITMAP.
        private struct IconInfo
        {
            /// <summary>
            /// Fields must stay in this order to match the native ICONINFO layout passed by ref.
            /// </summary>
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        // Definition of our external unmanaged methods
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern IntPtr CreateIconIndirect(ref IconInfo icon);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteObject(IntPtr hObject);
        }
    }
}
