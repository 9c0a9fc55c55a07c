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
