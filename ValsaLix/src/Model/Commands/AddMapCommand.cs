using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Inserts a slide at an index of the project; undo removes it again.
    /// </summary>
    public class AddMapCommand : Command
    {
        private readonly Project project;
        private readonly Map map;
        private readonly int index;

        public AddMapCommand(Project project, Map map, int index)
        {
            this.project = project;
            this.map = map;
            this.index = index;
        }

        public override void Do()
        {
            project.Maps.Insert(index, map);
        }

        public override void Undo()
        {
            project.Maps.Remove(map);
        }
    }
}
