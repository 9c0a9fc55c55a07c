using System;
using Drawing2D;
using ValsaLix.Model.Document;

using Color = System.Drawing.Color;
using RectangleF = System.Drawing.RectangleF;

namespace ValsaLix.Rendering2
{
    /// <summary>
    /// Draws the project's overlays over a composited frame, each when the project shows it: the
    /// watermark in its corner, the timestamp at the top left and the news ticker along the
    /// bottom. Sizes follow the output height, as in the main window at 720 lines.
    /// </summary>
    public class OverlayRendering
    {
        private const string OverlayFont = "Arial";
        // Ticker speed in output heights a second.
        private const float TickerSpeed = 0.2f;
        // A rough mean character width in ems, to know when the ticker text has passed.
        private const float MeanCharWidth = 0.6f;

        private static readonly Color TickerBackground = Color.FromArgb(0xC0, 0x00, 0x33, 0x66);
        private static readonly Color TextShadow = Color.FromArgb(0xA0, 0, 0, 0);

        private GDIBitmapCache imageCache;
        private FontCache fontCache;

        public OverlayRendering(IDrawingFactory factory, GDIBitmapCache imageCache, FontCache fontCache)
        {
            this.imageCache = imageCache;
            this.fontCache = fontCache;
        }

        public void RenderOverlays(VideoFrameDesc frame, IRenderTarget renderTarget)
        {
            Project project = frame.project;
            if (project == null)
            {
                return;
            }

            float unit = frame.outputHeight / 720f;
            float margin = 8f * unit;
            float tickerHeight = project.ShowNewsTicker ? (float)Math.Round(32f * unit) : 0f;

            if (project.ShowWatermark && project.WatermarkImage != null)
            {
                RenderWatermark(frame, project.WatermarkImage, project.WatermarkLocation, margin, tickerHeight, unit, renderTarget);
            }

            if (project.ShowTimestamp && !String.IsNullOrEmpty(project.Timestamp))
            {
                IFontFace font = fontCache.Get(OverlayFont, (float)Math.Round(20f * unit), FontWeight.Bold);
                // A shadow one unit down and right keeps white text readable on any backdrop.
                float shadow = Math.Max(1f, unit);
                renderTarget.DrawText(font, project.Timestamp, TextShadow, new RectangleF(margin + shadow, margin + shadow, 0f, 0f), TextAlign.Left, VerticalTextAlign.Top);
                renderTarget.DrawText(font, project.Timestamp, Color.White, new RectangleF(margin, margin, 0f, 0f), TextAlign.Left, VerticalTextAlign.Top);
            }

            if (project.ShowNewsTicker)
            {
                RenderTicker(frame, WeatherMap.NewsTickerHelper.ToDisplayFormat(project.NewsTickerText ?? ""), tickerHeight, renderTarget);
            }
        }

        /// <summary>
        /// The image keeps its aspect inside a box a sixth of the output high, in the corner the
        /// project names; at the bottom it stays above the ticker.
        /// </summary>
        private void RenderWatermark(VideoFrameDesc frame, System.Windows.Media.Imaging.BitmapSource image, WatermarkLocation location,
            float margin, float tickerHeight, float unit, IRenderTarget renderTarget)
        {
            IBitmap bitmap = imageCache.Get(image);
            float box = 120f * unit;
            float scale = Math.Min(box / bitmap.Width, box / bitmap.Height);
            float width = bitmap.Width * scale;
            float height = bitmap.Height * scale;

            bool left = location == WatermarkLocation.TopLeft || location == WatermarkLocation.BottomLeft;
            bool top = location == WatermarkLocation.TopLeft || location == WatermarkLocation.TopRight;
            float x = left ? margin : frame.outputWidth - margin - width;
            float y = top ? margin : frame.outputHeight - tickerHeight - margin - height;
            renderTarget.DrawImage(bitmap, new RectangleF(x, y, width, height), 0f, 1f, null);
        }

        /// <summary>
        /// A band along the bottom; the text enters at the right edge and moves left with the
        /// tick count, starting again once it has passed the left edge.
        /// </summary>
        private void RenderTicker(VideoFrameDesc frame, string text, float tickerHeight, IRenderTarget renderTarget)
        {
            float top = frame.outputHeight - tickerHeight;
            renderTarget.FillRectangle(new RectangleF(0f, top, frame.outputWidth, tickerHeight), TickerBackground);
            if (text.Length == 0)
            {
                return;
            }

            float fontSize = (float)Math.Round(tickerHeight * 0.6f);
            IFontFace font = fontCache.Get(OverlayFont, fontSize, FontWeight.Normal);
            float textWidth = text.Length * fontSize * MeanCharWidth;
            double travel = frame.outputWidth + textWidth;
            double moved = (frame.tickCount / 1000.0 * TickerSpeed * frame.outputHeight) % travel;
            float x = (float)(frame.outputWidth - moved);
            // The box is kept well wider than the text so it never wraps.
            renderTarget.DrawText(font, text, Color.White, new RectangleF(x, top, textWidth * 2f + frame.outputWidth, tickerHeight), TextAlign.Left, VerticalTextAlign.Center);
        }
    }
}
