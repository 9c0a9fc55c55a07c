using ValsaLix.Model.Document;
using ValsaLix.MVVMLib;

namespace ValsaLix.ViewModel
{
    /// <summary>
    /// The project settings panel. While it is open the news ticker stands still, so the text being
    /// edited can be read on the slide.
    /// </summary>
    public class ProjectSettingsViewModel : ViewModelBase
    {
        private readonly Mediator mediator;
        private readonly App app;
        private bool isOpen;

        public ProjectSettingsViewModel(Mediator mediator, App app)
        {
            this.mediator = mediator;
            this.app = app;
        }

        public Project Project
        {
            get { return app.Project; }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                {
                    return;
                }

                isOpen = value;
                OnPropertyChanged("Project");
                OnPropertyChanged("IsOpen");
                mediator.NotifyColleagues(isOpen ? "DisableAnimation" : "EnableAnimation", null);
            }
        }
    }
}
