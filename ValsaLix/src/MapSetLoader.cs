/*
 * Reads a zip package whose mapset.xml lists maps, decodes each map's image from the same package,
 * and adds it to the given library as a backdrop under its id. Every child of the MapSet root is
 * read as a map, and any other root element raises FileFormatException.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Media.Imaging;
using Ionic.Zip;
using ValsaLix.Model;
using ValsaLix.Model.Document;

namespace ValsaLix
{
	public static class MapSetLoader
	{
		public static void LoadMaps(Stream stream, MapLibrary mapLibrary) {
			ZipFile package = ZipFile.Read(stream);
			Stream mapSetStream = ZipHelper.GetStream(package, "mapset.xml");
			var doc = new System.Xml.XmlDocument();
			doc.Load(mapSetStream);
			var root = doc["MapSet"];
			if (root == null) {
				throw new FileFormatException("Root element must be MapSet");
			}

			foreach (XmlNode node in root.ChildNodes) {
				ReadMap(node, package, mapLibrary);
			}
		}

		static void ReadMap(XmlNode node, ZipFile package, MapLibrary mapLibrary) {
			// Every attribute is required, because a missing one makes the indexer return null and
			// the .Value access then throws.
			string id = node.Attributes["id"].Value;
			string displayName = node.Attributes["displayName"].Value;
			string image = node.Attributes["image"].Value;
			string category = node.Attributes["category"].Value;
			string criticalRegion = node.Attributes["criticalRegion"].Value;
			// criticalRegion holds x,y,width,height: "10,20,300,200" gives a Rect at (10,20) that
			// is 300 wide and 200 high. Fewer than four numbers throw when the array is indexed,
			// and numbers past the fourth are ignored.
			var tokens = criticalRegion.Split(',');
			var doubles = new double[tokens.Length];
			for (int i = 0; i < tokens.Length; i++) {
				doubles[i] = double.Parse(tokens[i], SymbolLoader.GetInvariantCulture());
			}
			Rect criticalRegionRect = new Rect(doubles[0], doubles[1], doubles[2], doubles[3]);

			BitmapSource bitmap = LoadImage(image, package);
			var backdrop = new MapBackdrop(bitmap, criticalRegionRect, displayName, false);
			backdrop.Category = category;
			mapLibrary.Backdrops.Add(id, backdrop);
		}

		static BitmapSource LoadImage(string relativePath, ZipFile package) {
			Stream imageStream = ZipHelper.GetStream(package, relativePath);
			// Only the first frame is kept, so a multi-frame image adds just its first image.
			var bitmapDecoder = BitmapDecoder.Create(imageStream, BitmapCreateOptions.None, BitmapCacheOption.Default);
			return bitmapDecoder.Frames[0];
		}

	}
}
