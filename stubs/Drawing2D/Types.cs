// Stand-in for the Drawing2D renderer library: its interfaces, the data buffer and the enums,
// as ValsaLix's video frame renderer uses them. The drawing itself is in GdiDrawingFactory.cs.
using System;
using System.Drawing;

namespace Drawing2D
{
    public enum ImageFormat
    {
        Bgra32
    }

    public enum FontWeight
    {
        Normal,
        Bold
    }

    public enum TextAlign
    {
        Left,
        Center,
        Right
    }

    public enum VerticalTextAlign
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// A block of unmanaged memory owned by the caller: length bytes at data.
    /// </summary>
    public class DataBuffer
    {
        public DataBuffer(IntPtr data, int length)
        {
            if (data == IntPtr.Zero)
                throw new ArgumentNullException("data");
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");
            Data = data;
            Length = length;
        }

        public IntPtr Data { get; private set; }

        public int Length { get; private set; }
    }

    public interface IDrawingFactory
    {
        IRenderTarget CreateRenderTarget(int width, int height);

        IBitmap CreateBitmap(int width, int height, ImageFormat format);

        /// <summary>
        /// size is the em height in pixels.
        /// </summary>
        IFontFace CreateFontFace(string familyName, float size, FontWeight weight);

        /// <summary>
        /// Known effects: "chromaKey" (parameters "foregroundLimit", "backingLimit", "keyColorRgb").
        /// </summary>
        IEffect GetEffect(string name);
    }

    public interface IRenderTarget : IDisposable
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Starts a frame: the target is cleared to transparent black, without a clip. Every other
        /// drawing call, the clip calls included, comes between BeginDraw and EndDraw.
        /// </summary>
        void BeginDraw();

        void EndDraw();

        void FillRectangle(RectangleF rect, Color color);

        /// <summary>
        /// Draws the whole bitmap into destRect, turned by rotation degrees about the rect's
        /// centre, with opacity from 0 to 1, through effect when it is not null.
        /// </summary>
        void DrawImage(IBitmap bitmap, RectangleF destRect, float rotation, float opacity, IEffect effect);

        /// <summary>
        /// The text wraps and aligns within layoutRect. A zero width sets no limit across (no
        /// wrapping) and a zero height none down: that way the text starts at the rect's edge,
        /// is centred on it or ends at it, as the alignment says.
        /// </summary>
        void DrawText(IFontFace font, string text, Color color, RectangleF layoutRect, TextAlign align, VerticalTextAlign verticalAlign);

        void SetClippingRect(Rectangle rect);

        void ClearClippingRect();

        /// <summary>
        /// Writes the target as packed top-down rows of 3 bytes a pixel in B, G, R order (the
        /// layout of GDI's 24 bpp RGB), composited over black.
        /// </summary>
        void CopyToRgb24(DataBuffer destination);
    }

    public interface IBitmap : IDisposable
    {
        int Width { get; }

        int Height { get; }

        ImageFormat Format { get; }

        /// <summary>
        /// Replaces the pixels with BGRA rows of stride bytes; flip means the rows run bottom-up.
        /// </summary>
        void SetData(DataBuffer data, int stride, bool flip);
    }

    public interface IFontFace
    {
    }

    public interface IEffect
    {
        void SetValue(string name, float value);

        void SetValue(string name, float[] value);
    }
}
