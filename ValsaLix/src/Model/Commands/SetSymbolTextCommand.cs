using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Sets the caption of a placed symbol; undo restores the caption it had before.
    /// </summary>
    public class SetSymbolTextCommand : Command
    {
        private readonly PlacedSymbol placed;
        private readonly string text;
        private string oldText;

        public SetSymbolTextCommand(PlacedSymbol placed, string text)
        {
            this.placed = placed;
            this.text = text;
        }

        public override void Do()
        {
            oldText = placed.Text;
            placed.Text = text;
        }

        public override void Undo()
        {
            placed.Text = oldText;
        }
    }
}
