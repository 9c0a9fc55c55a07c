using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Replaces a slide's whole script; undo restores the text it had before.
    /// </summary>
    public class SetScriptTextCommand : Command
    {
        private readonly Map map;
        private string oldText;

        public SetScriptTextCommand(Map map, string newText)
        {
            this.map = map;
            NewText = newText ?? "";
        }

        public string NewText { get; private set; }

        public override void Do()
        {
            oldText = map.Script;
            map.Script = NewText;
        }

        public override void Undo()
        {
            map.Script = oldText;
        }
    }
}
