using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using ValsaLix.Model.Document;

namespace ValsaLix.Model.IO
{
    /// <summary>
    /// Project files (*.ksicp): a zip package holding project.xml and every image the project uses
    /// as a PNG entry under images/. The document lists the backdrops, the symbols placed on the
    /// slides (with their frames, so a file does not depend on the symbol library), the slides and
    /// the project settings:
    /// <code>
    /// &lt;Project version="1" aspectRatio="16,9" showNewsTicker="false" newsTickerText="" ...&gt;
    ///   &lt;Backdrops&gt;&lt;Backdrop key="b0" image="images/0.png" criticalRegion="x,y,w,h" displayName="" userBackdrop="true" listed="true"/&gt;&lt;/Backdrops&gt;
    ///   &lt;Symbols&gt;&lt;Symbol key="s0" id="sun" ...&gt;&lt;Frame image="images/1.png" .../&gt;&lt;/Symbol&gt;&lt;/Symbols&gt;
    ///   &lt;Maps&gt;&lt;Map backdrop="b0" symbolScale="1"&gt;&lt;Script&gt;...&lt;/Script&gt;&lt;PlacedSymbol symbol="s0" x="10" y="20" text="..."/&gt;&lt;/Map&gt;&lt;/Maps&gt;
    /// &lt;/Project&gt;
    /// </code>
    /// </summary>
    public static class ProjectFile
    {
        private const string DocumentEntry = "project.xml";
        private const string FormatVersion = "1";

        /// <summary>
        /// Errors reaching the file pass through as they are (FileNotFoundException,
        /// UnauthorizedAccessException, IOException ...); a file that is not a readable project
        /// throws FormatException.
        /// </summary>
        public static Project Load(string fileName)
        {
            // The file is read before the try, so errors reaching it pass through unwrapped.
            byte[] data = File.ReadAllBytes(fileName);

            // FileFormatException derives from FormatException, so Read's own format errors need
            // no wrapping.
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    // Parsing works on the bytes in memory, so the file is not held open while
                    // images decode.
                    return Read(stream);
                }
            }
            catch (ZipException e)
            {
                throw new FormatException("Not a project package: " + fileName, e);
            }
            catch (XmlException e)
            {
                throw new FormatException("The project document is not valid XML: " + fileName, e);
            }
            catch (NotSupportedException e)
            {
                throw new FormatException("An image of the project cannot be decoded: " + fileName, e);
            }
            catch (ArgumentException e)
            {
                // Among others, this catches a duplicate backdrop or symbol key, which makes
                // Dictionary.Add throw.
                throw new FormatException("The project holds an invalid value: " + fileName, e);
            }
            catch (OverflowException e)
            {
                throw new FormatException("The project holds an invalid number: " + fileName, e);
            }
        }

        /// <summary>
        /// The package is built in memory first, so a project that cannot be written leaves an
        /// existing file untouched.
        /// </summary>
        public static void Save(Project project, string fileName)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                Write(project, stream);
                data = stream.ToArray();
            }

            // The target file is only touched here, after the whole package has been built.
            File.WriteAllBytes(fileName, data);
        }

        private static Project Read(Stream stream)
        {
            ZipFile package = ZipFile.Read(stream);
            XElement root;
            using (Stream xmlStream = ZipHelper.GetStream(package, DocumentEntry))
            {
                root = XDocument.Load(xmlStream).Root;
            }

            // Only version "1" is accepted. A missing or different version is rejected.
            if (root.Name != "Project" || (string)root.Attribute("version") != FormatVersion)
            {
                throw new FileFormatException("Not a project document of version " + FormatVersion);
            }

            // Decoded images are cached by entry path, so every use of an entry gets the same
            // BitmapSource. Write deduplicates by instance, so a load followed by a save does not
            // duplicate PNGs.
            var images = new Dictionary<string, BitmapSource>();
            Func<string, BitmapSource> getImage = path =>
            {
                BitmapSource image;
                if (!images.TryGetValue(path, out image))
                {
                    image = SymbolLoader.DecodeImage(ZipHelper.GetStream(package, path));
                    images.Add(path, image);
                }

                return image;
            };

            var project = new Project();
            // "16,9" becomes Size(16, 9); anything other than exactly two numbers throws.
            double[] aspect = ParseDoubles(SymbolLoader.RequiredAttribute(root, "aspectRatio"), 2);
            project.AspectRatio = new Size(aspect[0], aspect[1]);
            project.ShowNewsTicker = ParseBool(SymbolLoader.RequiredAttribute(root, "showNewsTicker"));
            project.NewsTickerText = SymbolLoader.RequiredAttribute(root, "newsTickerText");
            project.ShowTimestamp = ParseBool(SymbolLoader.RequiredAttribute(root, "showTimestamp"));
            project.Timestamp = SymbolLoader.RequiredAttribute(root, "timestamp");
            project.ShowWatermark = ParseBool(SymbolLoader.RequiredAttribute(root, "showWatermark"));
            project.WatermarkLocation = SymbolLoader.ParseEnum<WatermarkLocation>(SymbolLoader.RequiredAttribute(root, "watermarkLocation"));
            project.TemperatureScale = SymbolLoader.ParseEnum<TemperatureScale>(SymbolLoader.RequiredAttribute(root, "temperatureScale"));
            // The watermark is optional; when absent, the image stays null.
            string watermark = (string)root.Attribute("watermarkImage");
            if (watermark != null)
            {
                project.WatermarkImage = getImage(watermark);
            }

            var backdrops = new Dictionary<string, MapBackdrop>();
            foreach (XElement element in Section(root, "Backdrops").Elements("Backdrop"))
            {
                double[] region = ParseDoubles(SymbolLoader.RequiredAttribute(element, "criticalRegion"), 4);
                var backdrop = new MapBackdrop(
                    getImage(SymbolLoader.RequiredAttribute(element, "image")),
                    new Rect(region[0], region[1], region[2], region[3]),
                    SymbolLoader.RequiredAttribute(element, "displayName"),
                    ParseBool(SymbolLoader.RequiredAttribute(element, "userBackdrop")));
                // Category is optional and stays null when absent.
                backdrop.Category = (string)element.Attribute("category");
                backdrops.Add(SymbolLoader.RequiredAttribute(element, "key"), backdrop);
                // Only backdrops marked listed join the user's list. The rest exist only because
                // slides show them.
                if ((string)element.Attribute("listed") == "true")
                {
                    project.UserBackdrops.Add(backdrop);
                }
            }

            var symbolImages = new Dictionary<string, SymbolImage>();
            // Symbol images share the decoded bitmap through getImage, so one entry used by a
            // frame and a backdrop decodes once.
            Func<string, SymbolImage> getSymbolImage = path =>
            {
                SymbolImage image;
                if (!symbolImages.TryGetValue(path, out image))
                {
                    image = new SymbolImage(getImage(path));
                    symbolImages.Add(path, image);
                }

                return image;
            };

            // Symbols are read before the maps, because placed symbols refer to them by key.
            var symbols = new Dictionary<string, Symbol>();
            foreach (XElement element in Section(root, "Symbols").Elements("Symbol"))
            {
                symbols.Add(SymbolLoader.RequiredAttribute(element, "key"), SymbolLoader.ReadSymbol(element, getSymbolImage));
            }

            foreach (XElement element in Section(root, "Maps").Elements("Map"))
            {
                // An absent backdrop attribute gives a slide without a backdrop. A key that names
                // no backdrop throws.
                string backdropKey = (string)element.Attribute("backdrop");
                var map = new Map(backdropKey == null ? null : Lookup(backdrops, backdropKey));
                map.SymbolScale = SymbolLoader.ParseDouble(SymbolLoader.RequiredAttribute(element, "symbolScale"));
                // An absent Script element reads as an empty script.
                map.Script = (string)element.Element("Script") ?? "";
                foreach (XElement placedElement in element.Elements("PlacedSymbol"))
                {
                    var placed = new PlacedSymbol(
                        Lookup(symbols, SymbolLoader.RequiredAttribute(placedElement, "symbol")),
                        new Point(
                            SymbolLoader.ParseDouble(SymbolLoader.RequiredAttribute(placedElement, "x")),
                            SymbolLoader.ParseDouble(SymbolLoader.RequiredAttribute(placedElement, "y"))));
                    // Text stays null when absent; Write omits null text, so it round-trips.
                    placed.Text = (string)placedElement.Attribute("text");
                    map.Symbols.Add(placed);
                }

                project.Maps.Add(map);
            }

            return project;
        }

        private static void Write(Project project, Stream stream)
        {
            using (var package = new ZipFile())
            {
                // Images are keyed by instance. Each distinct image becomes one entry, numbered by
                // first use: images/0.png, images/1.png, …
                var imageNames = new Dictionary<BitmapSource, string>();
                Func<BitmapSource, string> imageName = image =>
                {
                    string name;
                    if (!imageNames.TryGetValue(image, out name))
                    {
                        name = "images/" + imageNames.Count.ToString(CultureInfo.InvariantCulture) + ".png";
                        imageNames.Add(image, name);
                        package.AddEntry(name, EncodePng(image));
                    }

                    return name;
                };

                var root = new XElement("Project",
                    new XAttribute("version", FormatVersion),
                    new XAttribute("aspectRatio", FormatDoubles(project.AspectRatio.Width, project.AspectRatio.Height)),
                    new XAttribute("showNewsTicker", project.ShowNewsTicker),
                    new XAttribute("newsTickerText", project.NewsTickerText ?? ""),
                    new XAttribute("showTimestamp", project.ShowTimestamp),
                    new XAttribute("timestamp", project.Timestamp ?? ""),
                    new XAttribute("showWatermark", project.ShowWatermark),
                    new XAttribute("watermarkLocation", project.WatermarkLocation.ToString()),
                    new XAttribute("temperatureScale", project.TemperatureScale.ToString()));
                if (project.WatermarkImage != null)
                {
                    root.Add(new XAttribute("watermarkImage", imageName(project.WatermarkImage)));
                }

                // Every backdrop is written once, however many slides show it. The user's imported
                // backdrops come first, so they are kept even when no slide shows them.
                var backdropKeys = new Dictionary<MapBackdrop, string>();
                var backdropsElement = new XElement("Backdrops");
                IEnumerable<MapBackdrop> allBackdrops = project.UserBackdrops
                    .Concat(project.Maps.Select(m => m.Backdrop).Where(b => b != null));
                foreach (MapBackdrop backdrop in allBackdrops)
                {
                    if (backdropKeys.ContainsKey(backdrop))
                    {
                        continue;
                    }

                    // Keys follow first appearance: b0, b1, …
                    string key = "b" + backdropKeys.Count.ToString(CultureInfo.InvariantCulture);
                    backdropKeys.Add(backdrop, key);
                    Rect region = backdrop.CriticalRegion;
                    var element = new XElement("Backdrop",
                        new XAttribute("key", key),
                        new XAttribute("image", imageName(backdrop.Image)),
                        new XAttribute("criticalRegion", FormatDoubles(region.X, region.Y, region.Width, region.Height)),
                        new XAttribute("displayName", backdrop.DisplayName ?? ""),
                        new XAttribute("userBackdrop", backdrop.IsUserBackdrop));
                    // The listed attribute marks membership in the user's list. Backdrops that
                    // only slides show lack it.
                    if (project.UserBackdrops.Contains(backdrop))
                    {
                        element.Add(new XAttribute("listed", true));
                    }

                    if (backdrop.Category != null)
                    {
                        element.Add(new XAttribute("category", backdrop.Category));
                    }

                    backdropsElement.Add(element);
                }

                root.Add(backdropsElement);

                Func<SymbolImage, string> symbolImageName = image => imageName(image.BitmapSource);
                var symbolKeys = new Dictionary<Symbol, string>();
                var symbolsElement = new XElement("Symbols");
                // Only symbols placed on some slide are written, each once, keyed s0, s1, … in
                // order of first use.
                foreach (Symbol symbol in project.Maps.SelectMany(m => m.Symbols).Select(p => p.Symbol))
                {
                    if (symbolKeys.ContainsKey(symbol))
                    {
                        continue;
                    }

                    string key = "s" + symbolKeys.Count.ToString(CultureInfo.InvariantCulture);
                    symbolKeys.Add(symbol, key);
                    XElement element = SymbolLoader.WriteSymbol(symbol, symbolImageName);
                    element.Add(new XAttribute("key", key));
                    symbolsElement.Add(element);
                }

                root.Add(symbolsElement);

                var mapsElement = new XElement("Maps");
                foreach (Map map in project.Maps)
                {
                    var element = new XElement("Map",
                        new XAttribute("symbolScale", map.SymbolScale.ToString("R", CultureInfo.InvariantCulture)),
                        new XElement("Script", map.Script ?? ""));
                    if (map.Backdrop != null)
                    {
                        // Every slide backdrop has a key, because allBackdrops included the
                        // backdrops of all slides.
                        element.Add(new XAttribute("backdrop", backdropKeys[map.Backdrop]));
                    }

                    foreach (PlacedSymbol placed in map.Symbols)
                    {
                        var placedElement = new XElement("PlacedSymbol",
                            new XAttribute("symbol", symbolKeys[placed.Symbol]),
                            new XAttribute("x", placed.Position.X.ToString("R", CultureInfo.InvariantCulture)),
                            new XAttribute("y", placed.Position.Y.ToString("R", CultureInfo.InvariantCulture)));
                        if (placed.Text != null)
                        {
                            placedElement.Add(new XAttribute("text", placed.Text));
                        }

                        element.Add(placedElement);
                    }

                    mapsElement.Add(element);
                }

                root.Add(mapsElement);

                // The document goes in last, after every image it names has been added through
                // imageName.
                using (var xmlStream = new MemoryStream())
                {
                    new XDocument(root).Save(xmlStream);
                    package.AddEntry(DocumentEntry, xmlStream.ToArray());
                }

                package.Save(stream);
            }
        }

        private static byte[] EncodePng(BitmapSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A missing section throws rather than reading as empty.
        /// </summary>
        private static XElement Section(XElement root, string name)
        {
            XElement section = root.Element(name);
            if (section == null)
            {
                throw new FileFormatException("The project document has no " + name);
            }

            return section;
        }

        private static T Lookup<T>(Dictionary<string, T> items, string key)
        {
            T item;
            if (!items.TryGetValue(key, out item))
            {
                throw new FileFormatException("The project document refers to a missing " + key);
            }

            return item;
        }

        /// <summary>
        /// bool.TryParse accepts "true" and "false" in any case, and XAttribute writes booleans as
        /// lowercase "true"/"false".
        /// </summary>
        private static bool ParseBool(string text)
        {
            bool value;
            if (!bool.TryParse(text, out value))
            {
                throw new FormatException("Not a truth value: " + text);
            }

            return value;
        }

        /// <summary>
        /// Commas separate numbers, which works because the invariant culture uses a point for
        /// decimals: "0,0,1920,1080" gives four numbers.
        /// </summary>
        private static double[] ParseDoubles(string text, int count)
        {
            string[] tokens = text.Split(',');
            if (tokens.Length != count)
            {
                throw new FormatException("Expected " + count + " numbers: " + text);
            }

            return tokens.Select(SymbolLoader.ParseDouble).ToArray();
        }

        private static string FormatDoubles(params double[] values)
        {
            return string.Join(",", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
