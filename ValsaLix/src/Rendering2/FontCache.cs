using System.Collections.Generic;
using Drawing2D;

namespace ValsaLix.Rendering2
{
    /// <summary>
    /// Keeps the font faces made by the factory, one per family, size and weight.
    /// </summary>
    public class FontCache
    {
        private IDrawingFactory factory;
        private Dictionary<string, IFontFace> fonts = new Dictionary<string, IFontFace>();

        public FontCache(IDrawingFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// size is in pixels.
        /// </summary>
        public IFontFace Get(string familyName, float size, FontWeight weight)
        {
            string key = familyName + "|" + size.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + weight;
            IFontFace font;
            if (!fonts.TryGetValue(key, out font))
            {
                font = factory.CreateFontFace(familyName, size, weight);
                fonts.Add(key, font);
            }
            return font;
        }
    }
}
