namespace ValsaLix.Registration
{
    /// <summary>
    /// Fowler / Noll /Vo hashing algorithim
    /// </summary>
    public static class FNVHash
    {
        private const uint FNVOffset32 = 2166136261;
        private const uint FNVPrime32 = 16777619;

        public static uint FNV_1_32bit(byte[] bytes)
        {
            // An empty array returns the offset basis 2166136261 unchanged.
            uint hash = FNVOffset32;
            foreach (var oneByte in bytes)
            {
                // This multiplies before the XOR, which is FNV-1 rather than FNV-1a; the stored
                // hashes depend on that order, so swapping the two lines changes every result.
                // Overflow wraps silently because the arithmetic is unchecked uint.
                hash = hash * FNVPrime32;
                hash = hash ^ oneByte;
            }
            return hash;
        }
    }
}
namespace ValsaLix.Registration
{
    using System.Security.Principal;
    public static class Permissions
    {
        public static bool UserIsAdmin()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
namespace ValsaLix.MessageDialog
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interaction logic for InternalMessageBoxWindow.xaml
    /// </summary>
    internal partial class InternalMessageBoxWindow : Window
    {
        private static class NativeMethods
        {
            public const int GWL_EXSTYLE = -20;
            public const int WS_EX_DLGMODALFRAME = 0x0001;
            public const int SWP_NOSIZE = 0x0001;
            public const int SWP_NOMOVE = 0x0002;
            public const int SWP_NOZORDER = 0x0004;
            public const int SWP_FRAMECHANGED = 0x0020;
            public const uint WM_SETICON = 0x0080;

            [DllImport("user32.dll")]
            public static extern int GetWindowLong(IntPtr hwnd, int index);

            [DllImport("user32.dll")]
            public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

            [DllImport("user32.dll")]
            public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
        }

        public InternalMessageBoxWindow()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(InternalMessageBoxWindow_Loaded);
        }

        /// <summary>
        /// The sound plays once the window has loaded, so it matches the dialog appearing rather
        /// than its construction.
        /// </summary>
        void InternalMessageBoxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Sound != null)
            {
                this.Sound.Play();
            }
        }

        public string Message
        {
            get { return this.messageBlock.Text; }
            set { this.messageBlock.Text = value; }
        }

        public ImageSource DialogIcon
        {
            get { return this.iconControl.Source; }
            set { this.iconControl.Source = value; }
        }

        public System.Media.SystemSound Sound { get; set; }

        public string Caption
        {
            get { return this.Title; }
            set { this.Title = value; }
        }

        public void SetButtons(string[] buttons, bool[] buttonsEnabled)
        {
            if (buttons.Length != buttonsEnabled.Length)
            {
                throw new ArgumentException("buttons array must be the same length as buttonsEnabled array");
            }

            this.buttonsPanel.Children.Clear();

            // Buttons are added in reverse order, so in the right-aligned horizontal panel the
            // last array entry is leftmost and the first entry sits at the far right; each
            // button's Tag still holds its original array index.
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                Button button = new Button();
                button.Content = buttons[i];
                button.Height = 24;
                button.MinWidth = 90;
                button.Margin = new Thickness(0, 0, 12, 0);
                button.Padding = new Thickness(8, 0, 8, 0);
                button.Tag = i;
                button.Click += new RoutedEventHandler(this.button_Click);
                button.IsEnabled = buttonsEnabled[i];

                this.buttonsPanel.Children.Add(button);
            }

            // Set the default result if the window is closed without clicking a button
            this.Result = buttons.Length - 1;
        }

        /// <summary>
        /// e.Source is checked instead of sender, and if it isn't a Button the earlier default
        /// result is kept. The window still closes either way.
        /// </summary>
        void button_Click(object sender, RoutedEventArgs e)
        {
            Button clicked = e.Source as Button;

            if (clicked != null)
            {
                // Set the result to the tag (index) of the clicked button
                this.Result = (int)clicked.Tag;
            }

            this.Close();
        }

        public int Result { get; private set; }

        /// <summary>
        /// The extended style has to be changed once the HWND exists and before the window is
        /// shown; SourceInitialized is the earliest point where WindowInteropHelper returns a real
        /// handle.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            int extendedStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
            // WS_EX_DLGMODALFRAME gives the window a dialog frame without the icon in the title
            // bar.
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, extendedStyle | NativeMethods.WS_EX_DLGMODALFRAME);

            // Style changes take effect only after SetWindowPos is called with SWP_FRAMECHANGED;
            // the other flags keep position, size and Z-order unchanged.
            NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                (NativeMethods.SWP_FRAMECHANGED | NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER));
        }
    }
}
namespace ValsaLix.MessageDialog
{
    using System;

    public static class MessageBox
    {
        /// <summary>
        /// Every button is enabled. A null buttons array throws NullReferenceException here.
        /// </summary>
        public static int Show(string caption, string message, MessageBoxType boxType, params string[] buttons)
        {
            bool[] enableButtons = new bool[buttons.Length];

            for (int i = 0; i < enableButtons.Length; i++)
            {
                enableButtons[i] = true;
            }

            return Show(caption, message, boxType, buttons, enableButtons);
        }

        public static int Show(string caption, string message, MessageBoxType boxType, string[] buttons, bool[] buttonsEnabled)
        {
            if (buttons.Length != buttonsEnabled.Length)
            {
                throw new ArgumentException("buttons array must be the same length as buttonsEnabled array");
            }

            System.Drawing.Icon icon = null;
            System.Media.SystemSound sound = null;

            switch (boxType)
            {
                case MessageBoxType.Warning:
                    icon = System.Drawing.SystemIcons.Warning;
                    sound = System.Media.SystemSounds.Exclamation;
                    break;
                case MessageBoxType.Error:
                    icon = System.Drawing.SystemIcons.Error;
                    sound = System.Media.SystemSounds.Beep;
                    break;
            }

            // Only Warning and Error are mapped; any other MessageBoxType throws here before a
            // window is created.
            if (icon == null)
            {
                throw new NotSupportedException("Icon type is not supported");
            }

            var bmpSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // Get main window
            var parent = System.Windows.Application.Current.MainWindow;

            var messageBox = new InternalMessageBoxWindow();
            messageBox.Owner = parent;
            messageBox.Message = message;
            messageBox.DialogIcon = bmpSource;
            messageBox.Sound = sound;
            messageBox.Caption = caption;
            messageBox.SetButtons(buttons, buttonsEnabled);
            // This blocks until the dialog closes, so Result is final when it is read.
            messageBox.ShowDialog();

            int result = messageBox.Result;

            return result;
        }

    }
}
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
                        var backdrop = new MapBackdrop(bitmap, newRegion.Value, shortname, true);
                        return backdrop;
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
                return (int)bitmap.GetPropertyItem(EXIF_ORIENTATION).Value[0];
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
