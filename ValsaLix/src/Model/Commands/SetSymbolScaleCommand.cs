using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Sets the symbol scale of a slide; undo restores the scale it had before.
    /// </summary>
    public class SetSymbolScaleCommand : Command
    {
        private readonly Map map;
        private readonly double scale;
        private double oldScale;

        public SetSymbolScaleCommand(Map map, double scale)
        {
            this.map = map;
            this.scale = scale;
        }

        public override void Do()
        {
            oldScale = map.SymbolScale;
            map.SymbolScale = scale;
        }

        public override void Undo()
        {
            map.SymbolScale = oldScale;
        }
    }
}
