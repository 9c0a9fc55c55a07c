using System.Collections.Generic;
using System.Linq;
using ValsaLix.Model.Document;

namespace ValsaLix.Model
{
    /// <summary>
    /// The backdrops shipped with the program, by id, in the order of their map set
    /// (MapSetLoader fills it).
    /// </summary>
    public class MapLibrary
    {
        public MapLibrary()
        {
            Backdrops = new Dictionary<string, MapBackdrop>();
        }

        public IDictionary<string, MapBackdrop> Backdrops { get; private set; }

        /// <summary>
        /// The backdrop of a new slide: the first one of the map set, or null while the library is
        /// empty.
        /// </summary>
        public MapBackdrop DefaultBackdrop
        {
            get { return Backdrops.Values.FirstOrDefault(); }
        }
    }
}
