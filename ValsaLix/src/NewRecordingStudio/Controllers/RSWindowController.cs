/*
 * Swaps the content of the window's container grid each time the recording state's active screen
 * changes, building a setup, recording or post-recording view together with its controllers. Each
 * screen is given the token of a fresh source held in contentLifetime. A switch cancels the
 * previous source before building the next, so the controllers and Dispose calls registered on it
 * are torn down. The window lifetime cancels whichever source is current when it ends.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using ValsaLix.NewRecordingStudio.View;
using ValsaLix.NewRecordingStudio.MediaCapture;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public class RSWindowController
    {
        private readonly Cursor pickCursor;
        private readonly RSWindow mainWindow;
        private Capture2 capture;

        /// <summary>
        /// Replaced on every screen switch. The lambda registered on windowLifetime reads this
        /// field when it runs, so it cancels the source current at that time rather than this first
        /// one.
        /// </summary>
        private CancellationTokenSource contentLifetime = new CancellationTokenSource();

        private RecordingState recordingModel;

        public RSWindowController(RSWindow window, CancellationToken windowLifetime, RecordingState recordingState, Capture2 capture)
        {
            mainWindow = window;
            recordingModel = recordingState;
            this.capture = capture;

            pickCursor = LoadCursor(new Uri("pack://application:,,,/View/Images/PickerTool.png"));
            windowLifetime.Register(() => contentLifetime.Cancel());
            // FromNow starts with the current value, so the first screen is built here and each
            // later change of activeScreen replaces it.
            recordingState.activeScreen.FromNow.Subscribe(windowLifetime, SetActiveScreen);
        }

        private static Cursor LoadCursor(Uri uri)
        {
            var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);
            // Only the first frame of the decoded image becomes the cursor.
            return CursorBuilder.FromBitmap(decoder.Frames[0].ToBitmap());
        }

        private void SetActiveScreen(RSScreen screen)
        {
            // The old screen's token is cancelled before the grid is cleared and the new content
            // is built, so its controllers stop before the new ones are wired to the same model
            // and capture.
            contentLifetime.Cancel();
            contentLifetime = new CancellationTokenSource();
            mainWindow.containerGrid.Children.Clear();
            var content = ContentForScreen(screen, contentLifetime.Token);
            mainWindow.containerGrid.Children.Add(content);
        }

        private UIElement ContentForScreen(RSScreen screen, CancellationToken lifetime)
        {
            switch (screen)
            {
                case RSScreen.Setup:
                    return BuildSetupScreen(lifetime);
                case RSScreen.Recording:
                    return BuildRecordingScreen(lifetime);
                case RSScreen.PostRecording:
                    return BuildPostRecordingScreen(lifetime);
                default:
                    // The grid was already cleared, so an unlisted screen leaves it empty.
                    throw new ArgumentException("Unknown screen type " + screen);
            }
        }

        private UIElement BuildSetupScreen(CancellationToken lifetime)
        {
            var setup = new RSSetup();

            new SetupUIController(lifetime, recordingModel, pickCursor, setup);
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's native handle has been
            // created.
            var handle = new WindowInteropHelper(mainWindow).Handle;
            var setupController = SetupScreenController.Build(recordingModel, handle, capture);
            lifetime.Register(setupController.Dispose);

            return setup;
        }

        private UIElement BuildRecordingScreen(CancellationToken lifetime)
        {
            var screen = new RSRecording();
            screen.countdown.Visibility = System.Windows.Visibility.Visible;
            screen.countdown.Start(RecordingStudioMain.CountdownDuration);
            // Hides the countdown overlay once it finishes. The handler stays attached for as long
            // as the screen lives.
            screen.countdown.Complete += (s, e) => { screen.countdown.Visibility = System.Windows.Visibility.Hidden; };
            new RecordingUIController(lifetime, recordingModel, screen);
            var recordingController = RecordingScreenController.Build(recordingModel, capture);
            lifetime.Register(recordingController.Dispose);
            return screen;
        }

        private UIElement BuildPostRecordingScreen(CancellationToken lifetime)
        {
            var screen = new PostRecordingScreen();
            // Unlike the other two builders, no Dispose is registered here; the lifetime is handed
            // to PostRecordingController.Build instead.
            PostRecordingController.Build(lifetime, screen, recordingModel);
            return screen;
        }
    }
}
