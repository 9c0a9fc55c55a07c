using System;
using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Removes a slide from the project; undo puts it back where it was.
    /// </summary>
    public class RemoveMapCommand : Command
    {
        private readonly Project project;
        private readonly Map map;
        /// <summary>
        /// Stays -1 until Do runs. Undo reuses the index found by the last Do.
        /// </summary>
        private int index = -1;

        public RemoveMapCommand(Project project, Map map)
        {
            this.project = project;
            this.map = map;
        }

        public override void Do()
        {
            index = project.Maps.IndexOf(map);
            if (index < 0)
            {
                throw new InvalidOperationException("The map is not part of the project");
            }

            project.Maps.RemoveAt(index);
        }

        public override void Undo()
        {
            // Reinserting at the saved index restores the slide order, provided the list is as Do
            // left it.
            project.Maps.Insert(index, map);
        }
    }
}
