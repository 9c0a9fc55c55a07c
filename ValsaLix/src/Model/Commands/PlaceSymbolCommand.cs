using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Puts a symbol on a slide (added last, so it is drawn on top); undo takes it off again.
    /// </summary>
    public class PlaceSymbolCommand : Command
    {
        private readonly Map map;
        private readonly PlacedSymbol placed;

        public PlaceSymbolCommand(Map map, PlacedSymbol placed)
        {
            this.map = map;
            this.placed = placed;
        }

        public override void Do()
        {
            map.Symbols.Add(placed);
        }

        public override void Undo()
        {
            map.Symbols.Remove(placed);
        }
    }
}
