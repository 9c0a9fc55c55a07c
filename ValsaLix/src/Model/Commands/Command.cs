namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// An undoable change. Do makes the change and Undo takes it back; the command buffer calls them
    /// in turn, so Undo always follows a Do and a Do (redo) follows an Undo.
    /// </summary>
    public abstract class Command
    {
        public abstract void Do();

        public abstract void Undo();
    }
}
