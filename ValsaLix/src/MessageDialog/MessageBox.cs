/*
 * Shows a modal dialog with a caption, a message, an icon and sound picked by the box type, and a
 * row of labelled buttons, then returns the window's Result once the dialog closes. The params
 * overload marks every button enabled and passes the work to the full overload. That overload
 * checks that the two arrays match in length, maps the type to a system icon and sound, and turns
 * the icon into a WPF bitmap. It then fills an InternalMessageBoxWindow owned by the application's
 * main window.
 */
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
            // The flags array is built from buttons.Length, so the length check in the other
            // overload always passes for this path.
            bool[] enableButtons = new bool[buttons.Length];

            for (int i = 0; i < enableButtons.Length; i++)
            {
                enableButtons[i] = true;
            }

            return Show(caption, message, boxType, buttons, enableButtons);
        }

        public static int Show(string caption, string message, MessageBoxType boxType, string[] buttons, bool[] buttonsEnabled)
        {
            // A length mismatch throws ArgumentException before any icon or window is made.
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

            // Int32Rect.Empty takes the whole icon, not a cropped part of it.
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

            return messageBox.Result;
        }

    }
}
