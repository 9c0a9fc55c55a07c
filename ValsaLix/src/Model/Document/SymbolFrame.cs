using System.Windows.Media;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// One look of a symbol: its image with scale and angle, and its caption with colour, position
    /// and scale. Scales are relative to the symbol height of the map the symbol is drawn on.
    /// </summary>
    public class SymbolFrame
    {
        public SymbolFrame(SymbolImage image, string text, Color textColor, SymbolTextPosition textPosition,
            double imageScale, double textScale, double angle)
        {
            Image = image;
            Text = text ?? "";
            TextColor = textColor;
            TextPosition = textPosition;
            ImageScale = imageScale;
            TextScale = textScale;
            Angle = angle;
        }

        public SymbolImage Image { get; private set; }

        public string Text { get; private set; }

        public Color TextColor { get; private set; }

        public SymbolTextPosition TextPosition { get; private set; }

        public double ImageScale { get; private set; }

        public double TextScale { get; private set; }

        /// <summary>
        /// Rotation of the image in degrees, clockwise, about the image centre.
        /// </summary>
        public double Angle { get; private set; }

        /// <summary>
        /// A copy of this frame with another caption.
        /// </summary>
        public SymbolFrame WithText(string text)
        {
            return new SymbolFrame(Image, text, TextColor, TextPosition, ImageScale, TextScale, Angle);
        }
    }
}
