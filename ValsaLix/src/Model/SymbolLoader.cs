using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Ionic.Zip;
using ValsaLix.Model.Document;

namespace ValsaLix.Model
{
    /// <summary>
    /// Reads a symbol set: a zip package whose symbolset.xml lists categories of symbols, each with
    /// one or more frames whose images are entries of the package:
    /// <code>
    /// &lt;SymbolSet&gt;
    ///   &lt;Category name="Sky"&gt;
    ///     &lt;Symbol id="sun" description="Sunny"&gt;&lt;Frame image="images/sun.png"/&gt;&lt;/Symbol&gt;
    ///   &lt;/Category&gt;
    /// &lt;/SymbolSet&gt;
    /// </code>
    /// Optional: Symbol frameDuration (ms, 0), Frame text (""), textColor ("#FF000000"),
    /// textPosition (Center), imageScale (1), textScale (0.5), angle (0). Numbers use the invariant
    /// culture.
    /// </summary>
    public static class SymbolLoader
    {
        public static IFormatProvider GetInvariantCulture()
        {
            return CultureInfo.InvariantCulture;
        }

        public static void LoadSymbols(Stream stream, SymbolLibrary library)
        {
            ZipFile package = ZipFile.Read(stream);
            XElement root;
            using (Stream xmlStream = ZipHelper.GetStream(package, "symbolset.xml"))
            {
                root = XDocument.Load(xmlStream).Root;
            }

            if (root.Name != "SymbolSet")
            {
                throw new FileFormatException("Root element must be SymbolSet");
            }

            // Images are cached by path, so frames sharing an entry share one SymbolImage.
            var images = new Dictionary<string, SymbolImage>();
            Func<string, SymbolImage> getImage = path =>
            {
                SymbolImage image;
                if (!images.TryGetValue(path, out image))
                {
                    image = new SymbolImage(DecodeImage(ZipHelper.GetStream(package, path)));
                    images.Add(path, image);
                }

                return image;
            };

            foreach (XElement categoryElement in root.Elements("Category"))
            {
                string name = RequiredAttribute(categoryElement, "name");
                SymbolCategory category;
                // A category name already in the library is reused, so its symbols are appended to
                // the existing category.
                if (!library.Categories.TryGetValue(name, out category))
                {
                    category = new SymbolCategory(name);
                    library.Categories.Add(name, category);
                }

                foreach (XElement symbolElement in categoryElement.Elements("Symbol"))
                {
                    category.Symbols.Add(ReadSymbol(symbolElement, getImage));
                }
            }
        }

        /// <summary>
        /// Reads one Symbol element; project files store their symbols in the same form.
        /// </summary>
        internal static Symbol ReadSymbol(XElement element, Func<string, SymbolImage> getImage)
        {
            var frames = new List<SymbolFrame>();
            foreach (XElement frame in element.Elements("Frame"))
            {
                frames.Add(new SymbolFrame(
                    getImage(RequiredAttribute(frame, "image")),
                    (string)frame.Attribute("text") ?? "",
                    ParseColor((string)frame.Attribute("textColor") ?? "#FF000000"),
                    ParseEnum<SymbolTextPosition>((string)frame.Attribute("textPosition") ?? "Center"),
                    ParseDouble((string)frame.Attribute("imageScale") ?? "1"),
                    ParseDouble((string)frame.Attribute("textScale") ?? "0.5"),
                    ParseDouble((string)frame.Attribute("angle") ?? "0")));
            }

            // A symbol needs at least one frame.
            if (frames.Count == 0)
            {
                throw new FileFormatException("Symbol without a Frame");
            }

            // Milliseconds are parsed as a number and truncated, e.g. "40.7" gives 40.
            int frameDuration = (int)ParseDouble((string)element.Attribute("frameDuration") ?? "0");
            return new Symbol(RequiredAttribute(element, "id"), (string)element.Attribute("description") ?? "", frames, frameDuration);
        }

        /// <summary>
        /// The inverse of ReadSymbol; imageName gives the package entry that holds an image.
        /// </summary>
        internal static XElement WriteSymbol(Symbol symbol, Func<SymbolImage, string> imageName)
        {
            var element = new XElement("Symbol",
                new XAttribute("id", symbol.Id ?? ""),
                new XAttribute("description", symbol.Description ?? ""),
                new XAttribute("frameDuration", symbol.FrameDuration.ToString(CultureInfo.InvariantCulture)));
            foreach (SymbolFrame frame in symbol.Frames)
            {
                element.Add(new XElement("Frame",
                    new XAttribute("image", imageName(frame.Image)),
                    new XAttribute("text", frame.Text),
                    new XAttribute("textColor", frame.TextColor.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("textPosition", frame.TextPosition.ToString()),
                    new XAttribute("imageScale", frame.ImageScale.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("textScale", frame.TextScale.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("angle", frame.Angle.ToString("R", CultureInfo.InvariantCulture))));
            }

            return element;
        }

        /// <summary>
        /// Decodes the first frame of an image completely and freezes it, so it no longer needs the
        /// stream and can be drawn from any thread.
        /// </summary>
        internal static BitmapSource DecodeImage(Stream stream)
        {
            // The stream is disposed here; callers hand it over.
            using (stream)
            {
                // OnLoad reads all pixels now, so the stream can be closed on return.
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                // Only the first frame is kept, even for images with several.
                BitmapSource image = decoder.Frames[0];
                image.Freeze();
                return image;
            }
        }

        internal static string RequiredAttribute(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                throw new FileFormatException(element.Name + " without attribute " + name);
            }

            return attribute.Value;
        }

        internal static double ParseDouble(string text)
        {
            // Float allows a sign, decimal point, exponent and surrounding whitespace, but no
            // thousands separators: "1e3" parses, "1,000" throws.
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static T ParseEnum<T>(string text) where T : struct
        {
            T value;
            // Enum.TryParse also accepts numbers such as "7". IsDefined rejects those that name no
            // member.
            if (!Enum.TryParse(text, out value) || !Enum.IsDefined(typeof(T), value))
            {
                throw new FormatException("Not a " + typeof(T).Name + ": " + text);
            }

            return value;
        }

        internal static Color ParseColor(string text)
        {
            object color;
            try
            {
                color = ColorConverter.ConvertFromString(text);
            }
            catch (NotSupportedException)
            {
                color = null;
            }

            // A null result and NotSupportedException both end as FormatException.
            if (color == null)
            {
                throw new FormatException("Not a colour: " + text);
            }

            return (Color)color;
        }
    }
}
