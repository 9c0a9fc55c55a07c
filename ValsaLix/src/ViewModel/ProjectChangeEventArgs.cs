using System;
using ValsaLix.Model.Document;

namespace ValsaLix.ViewModel
{
    /// <summary>
    /// The project the application switched from and to; either may be null.
    /// </summary>
    public class ProjectChangeEventArgs : EventArgs
    {
        public ProjectChangeEventArgs(Project oldProject, Project newProject)
        {
            OldProject = oldProject;
            NewProject = newProject;
        }

        public Project OldProject { get; private set; }

        public Project NewProject { get; private set; }
    }
}
