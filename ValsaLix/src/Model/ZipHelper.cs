using System.IO;
using Ionic.Zip;

namespace ValsaLix.Model
{
    public static class ZipHelper
    {
        /// <summary>
        /// The contents of one entry of the package, copied into memory so the stream outlives the
        /// package and its file. A missing entry throws FileFormatException.
        /// </summary>
        public static Stream GetStream(ZipFile package, string entryName)
        {
            ZipEntry entry = package[entryName];
            if (entry == null)
            {
                throw new FileFormatException("The package has no entry " + entryName);
            }

            var stream = new MemoryStream();
            entry.Extract(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
