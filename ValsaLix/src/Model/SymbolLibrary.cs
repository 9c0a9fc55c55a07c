using System.Collections.Generic;

namespace ValsaLix.Model
{
    /// <summary>
    /// The palette's symbols, by category name (SymbolLoader fills it).
    /// </summary>
    public class SymbolLibrary
    {
        public SymbolLibrary()
        {
            Categories = new Dictionary<string, SymbolCategory>();
        }

        public IDictionary<string, SymbolCategory> Categories { get; private set; }
    }
}
