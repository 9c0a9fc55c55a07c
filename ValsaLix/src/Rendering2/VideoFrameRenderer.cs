using System;
using System.Diagnostics;
using Drawing2D;

using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;

namespace ValsaLix.Rendering2
{
    public class VideoFrameRenderer
    {
        private IDrawingFactory factory;
        private IRenderTarget rt;
        private IBitmap cameraBitmap;
        private IFontFace debugTextFont;
        private IEffect chromaKeyEffect;
        private GDIBitmapCache imageCache;
        private FontCache fontCache;
        private SlideRendering slideRenderer;
        private OverlayRendering overlayRenderer;

        public VideoFrameRenderer(IDrawingFactory factory)
        {
            this.factory = factory;
            imageCache = new GDIBitmapCache(factory);
            fontCache = new FontCache(factory);
            debugTextFont = factory.CreateFontFace("Arial", 16f, FontWeight.Normal);
            chromaKeyEffect = factory.GetEffect("chromaKey");
            slideRenderer = new SlideRendering(factory, imageCache, fontCache);
            overlayRenderer = new OverlayRendering(factory, imageCache, fontCache);
        }

        /// <summary>
        /// Draws one composited frame from a BGRA camera input into frame.result as packed RGB24.
        /// </summary>
        public void Render(VideoFrameDesc frame)
        {
            Stopwatch stopwatch = null;
            if (frame.showDebugInfo)
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
            }

            // Both are kept in fields and handed back on the next call.
            rt = SizeHelpers.EnsureRenderTargetSize(factory, rt, frame.outputWidth, frame.outputHeight);
            cameraBitmap = SizeHelpers.EnsureBitmapSize(factory, cameraBitmap, frame.inputWidth, frame.inputHeight, ImageFormat.Bgra32);
            // The input is 4 bytes per pixel: 640x480 gives 1,228,800 bytes with a row stride of
            // 2560. With no camera input there is nothing to upload.
            if (frame.sourceFrame != IntPtr.Zero)
                cameraBitmap.SetData(new DataBuffer(frame.sourceFrame, frame.inputWidth * frame.inputHeight * 4), frame.inputWidth * 4, frame.flipInput);

            rt.BeginDraw();
            DoRender(frame);

            // The time shown covers setup and compositing, but not the debug text or the copy out.
            if (frame.showDebugInfo)
            {
                stopwatch.Stop();
                rt.FillRectangle(new RectangleF(0f, 0f, frame.outputWidth / 3, 18f), Color.Black);
                rt.DrawText(debugTextFont, stopwatch.Elapsed.TotalMilliseconds.ToString() + "ms", Color.Yellow, new RectangleF(0f, 0f, 0f, 0f), TextAlign.Left, VerticalTextAlign.Top);
            }

            rt.EndDraw();
            // The output is 3 bytes per pixel, so 1280x720 needs 2,764,800 bytes in frame.result.
            rt.CopyToRgb24(new DataBuffer(frame.result, frame.outputWidth * frame.outputHeight * 3));
        }

        private void DoRender(VideoFrameDesc frame)
        {
            // no camera input: only the slide and its overlays
            if (frame.sourceFrame == IntPtr.Zero)
            {
                slideRenderer.RenderMap(frame, frame.map, 0, rt);
                overlayRenderer.RenderOverlays(frame, rt);
                return;
            }

            // Chroma key draws the slide first, then the camera image over the whole output
            // through the chroma key effect.
            if (frame.compositingParams.CompositingMode == CompositingMode.ChromaKey)
            {
                slideRenderer.RenderMap(frame, frame.map, 0, rt);

                chromaKeyEffect.SetValue("foregroundLimit", (float)frame.compositingParams.ForegroundLimit);
                chromaKeyEffect.SetValue("backingLimit", (float)frame.compositingParams.BackgroundLimit);
                System.Windows.Media.Color keyColor = frame.compositingParams.KeyColor;
                // Channels are passed in linear scRGB form, with alpha last.
                float[] keyColorRgb = new float[] { keyColor.ScR, keyColor.ScG, keyColor.ScB, keyColor.ScA };
                chromaKeyEffect.SetValue("keyColorRgb", keyColorRgb);

                RectangleF outputRect = new RectangleF(0f, 0f, frame.outputWidth, frame.outputHeight);
                rt.SetClippingRect(Rectangle.Round(outputRect));
                // The camera image is cropped to fill the frame rather than letterboxed, and the
                // clip trims the overflow.
                RectangleF cameraRect = ZoomToFill(outputRect, new SizeF(cameraBitmap.Width, cameraBitmap.Height));
                rt.DrawImage(cameraBitmap, cameraRect, 0f, 1f, chromaKeyEffect);

                overlayRenderer.RenderOverlays(frame, rt);
                return;
            }

            if (frame.compositingParams.CompositingMode == CompositingMode.PictureInPicture)
            {
                slideRenderer.RenderMap(frame, frame.map, 0, rt);

                // Example at 1920x1080: the inset is 480x270 and the margin 48x27. The container
                // shrinks by 96 and 54 on each side, so a top-left inset sits at (96,54).
                float pipScale = 0.25f;
                float marginScale = pipScale * 0.1f;
                SizeF pipSize = new SizeF(frame.outputWidth * pipScale, frame.outputHeight * pipScale);
                SizeF margin = new SizeF(frame.outputWidth * marginScale, frame.outputHeight * marginScale);

                RectangleF container = new RectangleF(0f, 0f, frame.outputWidth, frame.outputHeight);
                // Inflate with negative values shrinks every side by that amount.
                container.Inflate(-margin.Width * 2f, -margin.Height * 2f);

                RectangleF pipRect = AlignToCorner(container, pipSize, frame.compositingParams.PipCorner);
                rt.FillRectangle(pipRect, Color.Black);
                // Shrinking by 2 leaves a 2-pixel black border around the camera image.
                pipRect.Inflate(-2f, -2f);
                rt.DrawImage(cameraBitmap, pipRect, 0f, 1f, null);

                overlayRenderer.RenderOverlays(frame, rt);
                return;
            }

            if (frame.compositingParams.CompositingMode == CompositingMode.SplitScreen)
            {
                Rectangle slideRect, videoRect;
                int gap = 8;

                // The video gets the left third or the right third, and the slide gets the rest.
                if (frame.compositingParams.SplitScreenMode == SplitScreenMode.VideoOnLeft)
                {
                    MakeSplitRects(1f / 3, frame.outputWidth, frame.outputHeight, gap, out videoRect, out slideRect);
                }
                else
                {
                    MakeSplitRects(2f / 3, frame.outputWidth, frame.outputHeight, gap, out slideRect, out videoRect);
                }

                rt.SetClippingRect(slideRect);
                // Centres the slide within its part. At 1280 wide with video on the left, the
                // slide part starts at 430 and is 850 wide, giving 430-(1280-850)/2 = 215.
                float slideOffset = slideRect.X - (frame.outputWidth - slideRect.Width) / 2f;
                slideRenderer.RenderMap(frame, frame.map, (int)slideOffset, rt);

                rt.SetClippingRect(videoRect);
                RectangleF cameraRect = ZoomToFill(videoRect, new SizeF(cameraBitmap.Width, cameraBitmap.Height));
                rt.DrawImage(cameraBitmap, cameraRect, 0f, 1f, null);
                // Cleared so the overlays can draw across both parts.
                rt.ClearClippingRect();

                overlayRenderer.RenderOverlays(frame, rt);
                return;
            }

            throw new NotImplementedException("Unsupported compositing mode in renderer: " + frame.compositingParams.CompositingMode);
        }

        /// <summary>
        /// Splits the width at fraction with gap pixels between the parts. For 1280 at one third,
        /// the split is at 426: left is 422 wide, and right starts at 430 and is 850 wide.
        /// </summary>
        private void MakeSplitRects(float fraction, int width, int height, int gap, out Rectangle left, out Rectangle right)
        {
            int halfGap = gap / 2;
            int split = (int)(fraction * width);
            left = new Rectangle(0, 0, split - halfGap, height);
            right = new Rectangle(split + halfGap, 0, width - split - halfGap, height);
        }

        /// <summary>
        /// The container passed in already excludes the margin.
        /// </summary>
        private static RectangleF AlignToCorner(RectangleF container, SizeF frame, PipCorner corner)
        {
            switch (corner)
            {
                case PipCorner.TopLeft:
                    return new RectangleF(container.X, container.Y, frame.Width, frame.Height);
                case PipCorner.TopRight:
                    return new RectangleF(container.Right - frame.Width, container.Y, frame.Width, frame.Height);
                case PipCorner.BottomLeft:
                    return new RectangleF(container.X, container.Bottom - frame.Height, frame.Width, frame.Height);
                case PipCorner.BottomRight:
                    return new RectangleF(container.Right - frame.Width, container.Bottom - frame.Height, frame.Width, frame.Height);
                default:
                    throw new NotImplementedException("AlignToCorner: corner = " + corner);
            }
        }

        // scales the frame to cover the whole container, keeping its aspect ratio and centring it
        private static RectangleF ZoomToFill(RectangleF container, SizeF frame)
        {
            float containerAspect = container.Width / container.Height;
            float frameAspect = frame.Width / frame.Height;
            RectangleF result = default(RectangleF);

            // When the container is wider than the frame, widths match and the frame overflows
            // vertically. Example: a 1280x720 container and a 640x480 frame give height 960,
            // placed at y=-120.
            if (containerAspect > frameAspect)
            {
                result.X = container.X;
                result.Width = container.Width;
                float height = container.Width / frameAspect;
                result.Y = container.Y + (container.Height / 2f - height / 2f);
                result.Height = height;
            }
            else
            {
                result.Y = container.Y;
                result.Height = container.Height;
                float width = container.Height * frameAspect;
                result.X = container.X + (container.Width / 2f - width / 2f);
                result.Width = width;
            }

            return result;
        }
    }
}
