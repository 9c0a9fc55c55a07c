/*
 * Wires the post-recording screen to the finished recording. It pre-fills the upload title from
 * the file name and listens for the screen's buttons: return to setup, show the file in Explorer,
 * play it, or upload it to YouTube. Every listener and the upload itself are tied to the lifetime
 * token, so cancelling the token ends them together.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ValsaLix.NewRecordingStudio.View;
using ValsaLix.Uploading;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    public static class PostRecordingController
    {
        public static void Build(System.Threading.CancellationToken lifetime,
            PostRecordingScreen view,
            RecordingState state)
        {
            // The default title is the file name without folder or extension, so "talk.mp4"
            // becomes "talk".
            view.youtubeTitle.Text = Path.GetFileNameWithoutExtension(state.recordingFile.GetValue());
            view.youtubeDescription.Text =
"\n\nRecorded with I Can Present by Sylezo Software. Twitter: @sylezo";

            // Upload stays disabled while the title is empty and is re-evaluated on each text
            // change.
            BindingListener.Listen<string>( lifetime, view.youtubeTitle, TextBox.TextProperty, (value) =>
                {
                    view.youtubeUpload.IsEnabled = !String.IsNullOrEmpty(value);
                });

            EventListener.Listen(lifetime, view.done, "Click", new RoutedEventHandler((s, e) =>
                {
                    // Going back to Setup is done only by changing activeScreen, and whatever
                    // screen logic watches that cell takes over.
                    state.activeScreen.SetValue(RSScreen.Setup);
                }));

            EventListener.Listen(lifetime, view.openFolder, "Click", new RoutedEventHandler((s, e) =>
                {
                	FileHelpers.ShowFileInExplorer(state.recordingFile.GetValue());
                }));

            EventListener.Listen(lifetime, view.play, "Click", new RoutedEventHandler((s, e) =>
                {
                    try
                    {
                        // The file is opened through its shell association. Any exception, for
                        // example when no player is registered, is caught and discarded without a
                        // message.
                        System.Diagnostics.Process.Start(state.recordingFile.GetValue());
                    }
                    catch
                    {
                    }
                }));

            EventListener.Listen(lifetime, view.youtubeUpload, "Click", new RoutedEventHandler((s, e) =>
                {
                    string videoPath = state.recordingFile.GetValue();
                    string videoTitle = view.youtubeTitle.Text;
                    string videoDescription = view.youtubeDescription.Text;

                    // The flag is shared by all progress callbacks of this one click. It makes the
                    // config panel swap for the progress panel only once, on the first report.
                    bool first = true;
                    try
                    {
                        ICPWinYoutubeUpload.Upload(
                            videoPath,
                            videoTitle,
                            videoDescription,
                            "",
                            lifetime,
                            (progress) =>
                        {
                            if (first)
                            {
                                first = false;
                                view.youtubeConfig.Visibility = Visibility.Collapsed;
                                view.youtubeProgress.Visibility = Visibility.Visible;
                                view.youtubeProgressText.Text = "Uploading...";
                            }

                            view.youtubeProgressBar.Value = progress;
                            // Progress is compared against 1, so a value of 1 or more is shown as
                            // finished.
                            if (progress >= 1)
                            {
                                view.youtubeProgressText.Text = "Upload complete.";
                            }
                        });
                    }
                    catch (ApplicationException ex)
                    {
                        // Only ApplicationException is reported here as a message box. Other
                        // exception types are not caught at this level.
                        MessageBox.Show(ex.Message, "Upload");
                    }
                }));
        }
    }
}
