using System.Collections.Generic;
using ValsaLix.Model.Document;

namespace ValsaLix.Model
{
    /// <summary>
    /// A named group of palette symbols, in the order of their symbol set.
    /// </summary>
    public class SymbolCategory
    {
        public SymbolCategory(string name)
        {
            Name = name;
            Symbols = new List<Symbol>();
        }

        public string Name { get; private set; }

        public IList<Symbol> Symbols { get; private set; }
    }
}
