using System;
using ValsaLix.Model.Document;

namespace ValsaLix.View
{
    /// <summary>
    /// Event args for MapPalette interactions.
    /// </summary>
    public class PaletteActionEventArgs : EventArgs
    {
        /// <summary>
        /// The selected Symbol.
        /// </summary>
        public Symbol Symbol { get; private set; }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="symbol">The selected symbol.</param>
        public PaletteActionEventArgs(Symbol symbol)
        {
            // Set only here; handlers read this symbol but cannot replace it.
            this.Symbol = symbol;
        }
    }
}
