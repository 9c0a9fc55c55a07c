/*
 * Binds the setup screen's controls both ways to the recording model for as long as a token lives.
 * Model observables push values into combos, sliders, the autocue and the preview image, and
 * BindingListener and EventListener callbacks write user changes back into the model. The
 * compositing sub-mode combo is rebuilt whenever the main mode's type changes, and its bindings
 * run on a nested token source that is replaced each time. Flags stop list refreshes of the
 * resolution and framerate combos from being written back as user choices. The file also runs a
 * mouse-capture colour pipette over the preview and prints a rendered preview frame through a
 * print dialog.
 */
using ValsaLix.NewRecordingStudio.MediaCapture;
using ValsaLix.NewRecordingStudio.View;
using ValsaLix.Rendering2;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing.Printing;
using Cursor = System.Windows.Input.Cursor;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using PrintDialog = System.Windows.Forms.PrintDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ValsaLix.NewRecordingStudio.Controllers
{
    /// <summary>
    /// All the wiring happens in the constructor. RSWindowController creates an instance and keeps
    /// no reference to it.
    /// </summary>
    public class SetupUIController
    {
#region Image conversion
        /// <summary>
        /// RtlMoveMemory copies Length bytes from Source to Destination.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        /// <summary>
        /// The frame's bytes are copied in one block into the locked bitmap buffer, so the frame
        /// must already use the bitmap's 24bpp row layout. For example, 640x480 has a stride of
        /// 1920 bytes and needs 921,600 bytes. The caller owns the returned bitmap and must dispose
        /// it.
        /// </summary>
        private static Bitmap VideoFrameToBitmap(VideoFrame frame)
        {
            var bitmap = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            CopyMemory(data.Scan0, frame.Data, (uint)frame.DataLength);
            bitmap.UnlockBits(data);

            return bitmap;
        }
#endregion

        /// <summary>
        /// Each preview frame is copied through this cache before it is shown.
        /// </summary>
        private FrameCache frameCache = new FrameCache();
        public SetupUIController(CancellationToken lifetime, RecordingState model, Cursor pickCursor, RSSetup setup)
        {
            // The quality options are output heights. The selection made below is set before the
            // listener on videoQuality exists, so it is not written to the model; the outputHeight
            // subscription then replaces it with the model's value.
            setup.videoQuality.Items.Add(360);
            setup.videoQuality.Items.Add(480);
            setup.videoQuality.Items.Add(720);
            setup.videoQuality.Items.Add(1080);
            setup.videoQuality.SelectedItem = 480;

            setup.compositingModeMain.Items.Add(CompositingMode.ChromaKey);
            setup.compositingModeMain.Items.Add(CompositingMode.SplitScreen);
            setup.compositingModeMain.Items.Add(CompositingMode.PictureInPicture);

            setup.printPhotoButton.Visibility = App.Current.enablePhotoBooth ? Visibility.Visible : Visibility.Hidden;

            setup.autocue.ClearSlides();

            // Each pair's Item1 and Item2 form one slide.
            foreach (var pair in model.setupAutocueText.Value)
            {
                setup.autocue.AddSlide(pair.Item1, pair.Item2);
            }
            setup.autocue.Play(true, false);

            // Holds the bindings of the current sub-mode only. The registration below reads the
            // variable when it fires, so when the outer lifetime ends it cancels whichever source
            // is current.
            var compositingModeSubscription = new CancellationTokenSource();
            lifetime.Register(() => compositingModeSubscription.Cancel());
            // Starts as null so the first value always counts as a change and fills the sub-mode
            // combo.
            CompositingMode? lastMode = null;
            model.compositingMode.FromNow.Subscribe(lifetime, value =>
            {
                // Manage visibility of controls
                setup.chromaOptionsCanvas.Visibility =
                    value.Type == CompositingMode.ChromaKey ? Visibility.Visible : Visibility.Collapsed;

                // Update the compositing sub-mode combo, if needed
                if (!value.Type.Equals(lastMode))
                {
                    // Mode has changed
                    lastMode = value.Type;
                    // Drops the previous mode's subscriptions between the model and the combo so
                    // they stop writing split or corner values where the other mode's belong.
                    compositingModeSubscription.Cancel();
                    // Cancelling comes before Clear, so the selection reset that clearing the
                    // items causes happens after the old listeners' token is already cancelled.
                    compositingModeSubscription = new CancellationTokenSource();
                    setup.compositingModeSub.Items.Clear();

                    if (value.Type == CompositingMode.ChromaKey)
                    {
                        setup.compositingModeSub.Visibility = Visibility.Hidden;
                    }
                    else if (value.Type == CompositingMode.SplitScreen)
                    {
                        setup.compositingModeSub.Visibility = Visibility.Visible;
                        setup.compositingModeSub.Items.Add(SplitScreenMode.VideoOnLeft);
                        setup.compositingModeSub.Items.Add(SplitScreenMode.VideoOnRight);
                        model.compositingMode.FromNow.Subscribe(compositingModeSubscription.Token, x =>
                        {
                            // Checks the model's current type, not x's, so the combo is never
                            // handed a split value while the model is in another mode.
                            if (model.compositingMode.Value.Type == CompositingMode.SplitScreen)
                            {
                                // Update from model, e.g. user picked by dragging divider instead of the combo
                                setup.compositingModeSub.SelectedValue = x.SplitScreenMode;
                            }
                        });
                        BindingListener.Listen(compositingModeSubscription.Token, setup.compositingModeSub, Selector.SelectedItemProperty, (SplitScreenMode subValue) =>
                        {
                            // Copies Type and PipCorner from the model so only the split side
                            // changes. For example, {SplitScreen, VideoOnLeft, TopRight} becomes
                            // {SplitScreen, VideoOnRight, TopRight}.
                            model.compositingMode.Value = new RecordingCompositingMode
                            {
                                Type = model.compositingMode.Value.Type,
                                SplitScreenMode = subValue,
                                PipCorner = model.compositingMode.Value.PipCorner
                            };
                        });
                    }
                    else if (value.Type == CompositingMode.PictureInPicture)
                    {
                        setup.compositingModeSub.Visibility = Visibility.Visible;
                        setup.compositingModeSub.Items.Add(PipCorner.BottomLeft);
                        setup.compositingModeSub.Items.Add(PipCorner.BottomRight);
                        setup.compositingModeSub.Items.Add(PipCorner.TopLeft);
                        setup.compositingModeSub.Items.Add(PipCorner.TopRight);
                        model.compositingMode.FromNow.Subscribe(compositingModeSubscription.Token, x =>
                        {
                            if (model.compositingMode.Value.Type == CompositingMode.PictureInPicture)
                            {
                                setup.compositingModeSub.SelectedValue = x.PipCorner;
                            }
                        });
                        BindingListener.Listen(compositingModeSubscription.Token, setup.compositingModeSub, Selector.SelectedItemProperty, (PipCorner subValue) =>
                        {
                            // Likewise keeps Type and SplitScreenMode and replaces only the
                            // corner.
                            model.compositingMode.Value = new RecordingCompositingMode
                            {
                                Type = model.compositingMode.Value.Type,
                                SplitScreenMode = model.compositingMode.Value.SplitScreenMode,
                                PipCorner = subValue
                            };
                        });
                    }
                    else
                    {
                        // Thrown inside the subscription callback for any type other than the
                        // three handled above.
                        throw new NotImplementedException("unrecognized compositing mode " + value.Type);
                    }
                }
            });

            // The combo is set from the camera list and the current selection together.
            Observing.Subscribe2(lifetime, model.availableCameras.CurrentAndFuture, model.selectedCamera.FromNow,
                (cameras, selection) => setup.cameraCombo.SetState(cameras, selection));
            BindingListener.Listen(lifetime, setup.cameraCombo, Selector.SelectedItemProperty,
                (UICollectionItem<int, string> item) =>
                {
                    // A null item, such as no selection, clears the model's camera.
                    model.selectedCamera.Value = item == null ? Maybe<int>.Empty : item.Key.ToMaybe();
                });

            // SetState changes the combo's selection, which fires the listener below. The flag
            // keeps that programmatic change from being stored in cameraResolutionSelection, which
            // is a separate value from the selectedCameraFormat it was read from.
            bool suspendFormatNotify = false;
            Observing.Subscribe2(lifetime, model.availableResolutions.CurrentAndFuture, model.selectedCameraFormat.FromNow,
                (resolutions, selection) =>
                {
                    suspendFormatNotify = true;
                    // The format is turned into a Size so it matches the combo keys. For example,
                    // a 1280x720 format becomes Size(1280, 720).
                    setup.resolutionCombo.SetState(resolutions, selection.IfNotEmpty(x => new Size(x.Width, x.Height)));
                    suspendFormatNotify = false;
                });
            BindingListener.Listen(lifetime, setup.resolutionCombo, Selector.SelectedItemProperty,
                (UICollectionItem<Size, string> item) =>
                {
                    if (!suspendFormatNotify)
                        model.cameraResolutionSelection.Value = item == null ? Maybe<Size>.Empty : item.Key.ToMaybe();
                });

            bool suspendFpsNotify = false;
            Observing.Subscribe2(lifetime, model.availableFramerates.CurrentAndFuture, model.selectedFramerate.FromNow,
                (framerates, selection) =>
                {
                    suspendFpsNotify = true;
                    // Each rate gets a label. For example, 30 becomes the item (30, "30fps").
                    setup.fpsCombo.SetState(framerates.Select(x => new Tuple<double, string>(x, x + "fps")).ToList(), selection);
                    suspendFpsNotify = false;
                });
            // Ignored while the refresh above is running, for the same reason as with the
            // resolution combo.
            BindingListener.Listen(lifetime, setup.fpsCombo, Selector.SelectedItemProperty,
                (UICollectionItem<double, string> item) =>
                {
                    if (!suspendFpsNotify)
                        model.selectedFramerate.Value = item == null ? Maybe<double>.Empty : item.Key.ToMaybe();
                });

            model.compositingMode.FromNow.Subscribe(lifetime, x => setup.compositingModeMain.SelectedValue = x.Type);
            // scriptSpeed drives both the slider and the autocue's words per minute, and the
            // slider writes back to it further down.
            model.scriptSpeed.FromNow.Subscribe(lifetime, speed => setup.autocueSpeedSlider.Value = speed);
            model.scriptSpeed.FromNow.Subscribe(lifetime, speed => setup.autocue.WordsPerMinute = speed);
            model.setupAudioVolume.CurrentAndFuture.Subscribe(lifetime, volume => setup.audioVolume.Value = volume);
            // A null frame is skipped, so the last image stays on screen.
            model.setupVideoFrame.Subscribe(lifetime, frame =>
            {
                if (frame != null)
                {
                    // To force refresh
                    setup.feedImage.Source = null;
                    setup.feedImage.Source = frameCache.CopyFrame(frame);
                    setup.feedImage.InvalidateVisual();
                }
            });
            Observing.Subscribe2(lifetime, model.availableAudioInputs.CurrentAndFuture, model.selectedAudioDevice.FromNow,
                (audioDevices, selection) => setup.micCombo.SetState(audioDevices, selection));
            model.chromaColor.FromNow.Subscribe(lifetime, x => setup.chromaColor.Fill = new SolidColorBrush(x));
            model.outputHeight.FromNow.Subscribe(lifetime, x =>
            {
                // Reselecting only when the value differs avoids firing the videoQuality listener,
                // which would write the same height back to the model. The cast needs SelectedItem
                // to be non-null, which the default selection of 480 provides.
                if ((int)setup.videoQuality.SelectedItem != x)
                {
                    setup.videoQuality.SelectedItem = x;
                }
            });
            model.chromaTolerance.FromNow.Subscribe(lifetime, value => setup.toleranceSlider.Value = value);
            model.chromaSmoothness.FromNow.Subscribe(lifetime, value => setup.smoothnessSlider.Value = value);

            BindingListener.Listen(lifetime, setup.autocueSpeedSlider, RangeBase.ValueProperty, model.scriptSpeed);
            BindingListener.Listen(lifetime, setup.compositingModeMain, Selector.SelectedItemProperty,
                (CompositingMode value) =>
                {
                    model.compositingMode.Value = new RecordingCompositingMode
                    {
                        Type = value,
                        SplitScreenMode = model.compositingMode.Value.SplitScreenMode,
                        PipCorner = model.compositingMode.Value.PipCorner
                    };
                });
            BindingListener.Listen(lifetime, setup.toleranceSlider, RangeBase.ValueProperty, model.chromaTolerance);
            BindingListener.Listen(lifetime, setup.smoothnessSlider, RangeBase.ValueProperty, model.chromaSmoothness);
            BindingListener.Listen(lifetime, setup.videoQuality, Selector.SelectedItemProperty, model.outputHeight);
            BindingListener.Listen(lifetime, setup.micCombo, Selector.SelectedItemProperty,
                (UICollectionItem<int, string> item) =>
                {
                    model.selectedAudioDevice.Value = item == null ? Maybe<int>.Empty : item.Key.ToMaybe();
                });
            // Recording starts when the button becomes pressed, not on release. The false
            // transition is ignored.
            BindingListener.Listen(lifetime, setup.recordButton, ButtonBase.IsPressedProperty, (bool x) =>
            {
                if (x)
                {
                    model.startRecording.OnNext(Unit.Value);
                }
            });

            // Restarting at the end makes the setup autocue loop.
            EventListener.Listen(lifetime, setup.autocue, "ReachedEnd", new EventHandler((s, e) => setup.autocue.Play(true, false)));
            EventListener.Listen(lifetime, setup.settingsButton, "Click", new RoutedEventHandler((s, e) => model.showVideoSettings.OnNext(Unit.Value)));

            // Shared by the three handlers below: the pipette click turns it on, MouseMove
            // publishes points while it is on, and MouseDown turns it off.
            var isPicking = false;
            EventListener.Listen(lifetime, setup.colorPipette, "Click", new RoutedEventHandler((s, e) =>
            {
                // If capture fails, picking does not start and the cursor is left as it was. While
                // capture is held, mouse moves reach feedImage even outside its bounds, which is
                // why MouseMove checks ElementContains.
                isPicking = setup.feedImage.CaptureMouse();
                if (isPicking)
                {
                    setup.Cursor = pickCursor;
                }
            }));

            EventListener.Listen(lifetime, setup.feedImage, "MouseMove", new System.Windows.Input.MouseEventHandler((s, e) =>
            {
                if (isPicking)
                {
                    var point = e.GetPosition(setup.feedImage);
                    if (ElementContains(setup.feedImage, point))
                    {
                        // Points are published continuously while the mouse moves, so the pick is
                        // the last position before the click.
                        model.imagePickPoint.OnNext(Normalize(setup.feedImage, point));
                    }
                }
            }));

            EventListener.Listen(lifetime, setup.feedImage, "MouseDown", new System.Windows.Input.MouseButtonEventHandler((s, e) =>
            {
                if (isPicking)
                {
                    // Any button ends picking and restores the default cursor.
                    setup.feedImage.ReleaseMouseCapture();
                    isPicking = false;
                    setup.Cursor = null;
                }
            }));

            EventListener.Listen(lifetime, setup.printPhotoButton, "Click", new RoutedEventHandler((s, e) =>
            {
                // Does nothing until a preview frame has been stored.
                if (model.lastPreviewFrame.Value != null)
                {
                    SetupScreenController.RenderFrame(model, model.lastPreviewFrame.Value.Value, finalFrame =>
                    {
                        // The bitmap holds its own copy of the pixels, so the frame is released
                        // right away. The bitmap must outlive the dialog and Print, which is why
                        // both run inside this using.
                        using (var bitmap = VideoFrameToBitmap(finalFrame.Value))
                        {
                            finalFrame.Release();

                            var dialog = new PrintDialog();
                            var printDoc = new PrintDocument();
                            printDoc.DocumentName = "I Can Present Photo";
                            dialog.Document = printDoc;
                            printDoc.BeginPrint += (printSender, printArgs) =>
                            {
                                var paperSizes = printDoc.PrinterSettings.PaperSizes.Cast<PaperSize>();
                                // PaperSize dimensions are in hundredths of an inch, so this looks
                                // for 4x6 inch paper. FirstOrDefault gives null when the printer
                                // lists no such size.
                                var photoPaper = paperSizes.FirstOrDefault(x => x.Width == 400 && x.Height == 600);
                                printDoc.DefaultPageSettings.PaperSize = photoPaper;
                                printDoc.DefaultPageSettings.Landscape = true;
                                printDoc.OriginAtMargins = false;
                            };
                            printDoc.PrintPage += (printSender, printArgs) =>
                            {
                                // PrintableArea is reported in portrait orientation even when
                                // Landscape is set, so X and Y and Width and Height are swapped.
                                // For example, a 400x600 area becomes a rectangle 600 wide and 400
                                // high.
                                var printerArea = new Rectangle(
                                    (int)printArgs.PageSettings.PrintableArea.Y,
                                    (int)printArgs.PageSettings.PrintableArea.X,
                                    (int)printArgs.PageSettings.PrintableArea.Height,
                                    (int)printArgs.PageSettings.PrintableArea.Width);
                                var dest = DrawingUtil.ZoomToRect(bitmap.Size, printerArea);
                                printArgs.Graphics.DrawImage(bitmap, dest);
                            };
                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                // PrintDocument.Print runs synchronously, so the PrintPage handler
                                // uses the bitmap before the using disposes it.
                                printDoc.Print();
                            }
                        }
                    });
                }
            }));
        }

        private bool ElementContains(FrameworkElement element, Point point)
        {
            // The range is half-open: x runs from 0 up to but not including ActualWidth. A
            // zero-sized element therefore contains no points, which keeps Normalize from dividing
            // by zero.
            return point.X >= 0 && point.Y >= 0 && point.X < element.ActualWidth && point.Y < element.ActualHeight;
        }

        private Point Normalize(FrameworkElement element, Point point)
        {
            // Maps the point into the 0–1 range with y flipped so that 0 is the bottom. For
            // example, on a 320x240 element, (80, 60) becomes (0.25, 0.75).
            return new Point(point.X / element.ActualWidth, 1 - point.Y / element.ActualHeight);
        }
    }
}
