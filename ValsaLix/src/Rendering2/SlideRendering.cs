using System;
using Drawing2D;
using ValsaLix.Model.Document;

using Color = System.Drawing.Color;
using RectangleF = System.Drawing.RectangleF;

namespace ValsaLix.Rendering2
{
    /// <summary>
    /// Draws a slide: its backdrop and the symbols placed on it, with their captions.
    /// </summary>
    public class SlideRendering
    {
        private const string CaptionFont = "Arial";

        private GDIBitmapCache imageCache;
        private FontCache fontCache;

        public SlideRendering(IDrawingFactory factory, GDIBitmapCache imageCache, FontCache fontCache)
        {
            this.imageCache = imageCache;
            this.fontCache = fontCache;
        }

        /// <summary>
        /// The backdrop's critical region is zoomed to fill the whole output, centred, and
        /// everything is then moved offsetX pixels to the right. Symbols sit at their backdrop
        /// positions, sized by the map's symbol height.
        /// </summary>
        public void RenderMap(VideoFrameDesc frame, Map map, int offsetX, IRenderTarget renderTarget)
        {
            if (map == null || map.Backdrop == null || map.Backdrop.Image == null)
            {
                return;
            }

            IBitmap backdrop = imageCache.Get(map.Backdrop.Image);
            System.Windows.Rect region = map.Backdrop.CriticalRegion;
            if (region.IsEmpty || region.Width <= 0 || region.Height <= 0)
            {
                region = new System.Windows.Rect(0, 0, backdrop.Width, backdrop.Height);
            }

            // Backdrop pixels to output pixels: the larger of the two ratios, so the region covers
            // the output. Example: a 1000x500 region in a 1280x720 output gives 1.44.
            float scale = (float)Math.Max(frame.outputWidth / region.Width, frame.outputHeight / region.Height);
            float originX = frame.outputWidth / 2f + offsetX - (float)(region.X + region.Width / 2) * scale;
            float originY = frame.outputHeight / 2f - (float)(region.Y + region.Height / 2) * scale;
            renderTarget.DrawImage(backdrop, new RectangleF(originX, originY, backdrop.Width * scale, backdrop.Height * scale), 0f, 1f, null);

            float symbolHeight = (float)map.SymbolHeight * scale;
            foreach (PlacedSymbol placed in map.Symbols)
            {
                SymbolFrame symbolFrame = placed.GetFrame(frame.tickCount);
                float centreX = originX + (float)placed.Position.X * scale;
                float centreY = originY + (float)placed.Position.Y * scale;
                RenderSymbol(frame, symbolFrame, centreX, centreY, symbolHeight, renderTarget);
            }
        }

        /// <summary>
        /// Lays out a symbol as the editor's SymbolView does: the image symbolHeight x ImageScale
        /// high, rotated by the frame's angle; the caption on it or beside it.
        /// </summary>
        private void RenderSymbol(VideoFrameDesc frame, SymbolFrame symbolFrame, float centreX, float centreY, float symbolHeight, IRenderTarget renderTarget)
        {
            float imageWidth = 0f;
            if (symbolFrame.Image != null && symbolFrame.Image.BitmapSource != null)
            {
                IBitmap image = imageCache.Get(symbolFrame.Image.BitmapSource);
                float imageHeight = symbolHeight * (float)symbolFrame.ImageScale;
                imageWidth = imageHeight * image.Width / image.Height;
                var imageRect = new RectangleF(centreX - imageWidth / 2f, centreY - imageHeight / 2f, imageWidth, imageHeight);
                renderTarget.DrawImage(image, imageRect, (float)symbolFrame.Angle, 1f, null);
            }

            if (String.IsNullOrEmpty(symbolFrame.Text))
            {
                return;
            }

            float fontSize = Math.Max(1f, (float)Math.Round(symbolHeight * symbolFrame.TextScale));
            IFontFace font = fontCache.Get(CaptionFont, fontSize, FontWeight.Normal);
            System.Windows.Media.Color textColor = symbolFrame.TextColor;
            Color color = Color.FromArgb(textColor.A, textColor.R, textColor.G, textColor.B);
            // The layout box is one output wide, so a caption never wraps.
            float boxWidth = frame.outputWidth;
            float boxTop = centreY - fontSize;
            RectangleF box;
            TextAlign align;
            switch (symbolFrame.TextPosition)
            {
                case SymbolTextPosition.Left:
                    box = new RectangleF(centreX - imageWidth / 2f - boxWidth, boxTop, boxWidth, fontSize * 2f);
                    align = TextAlign.Right;
                    break;
                case SymbolTextPosition.Right:
                    box = new RectangleF(centreX + imageWidth / 2f, boxTop, boxWidth, fontSize * 2f);
                    align = TextAlign.Left;
                    break;
                default:
                    box = new RectangleF(centreX - boxWidth / 2f, boxTop, boxWidth, fontSize * 2f);
                    align = TextAlign.Center;
                    break;
            }
            renderTarget.DrawText(font, symbolFrame.Text, color, box, align, VerticalTextAlign.Center);
        }
    }
}
