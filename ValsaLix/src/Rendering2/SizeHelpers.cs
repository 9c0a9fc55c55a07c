using Drawing2D;

namespace ValsaLix.Rendering2
{
    public static class SizeHelpers
    {
        /// <summary>
        /// Hands back current when it already has the size; otherwise disposes it and creates a
        /// new target.
        /// </summary>
        public static IRenderTarget EnsureRenderTargetSize(IDrawingFactory factory, IRenderTarget current, int width, int height)
        {
            if (current != null && current.Width == width && current.Height == height)
            {
                return current;
            }
            if (current != null)
            {
                current.Dispose();
            }
            return factory.CreateRenderTarget(width, height);
        }

        /// <summary>
        /// Hands back current when it already has the size and format; otherwise disposes it and
        /// creates a new bitmap.
        /// </summary>
        public static IBitmap EnsureBitmapSize(IDrawingFactory factory, IBitmap current, int width, int height, ImageFormat format)
        {
            if (current != null && current.Width == width && current.Height == height && current.Format == format)
            {
                return current;
            }
            if (current != null)
            {
                current.Dispose();
            }
            return factory.CreateBitmap(width, height, format);
        }
    }
}
