using System.Windows.Controls;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for SidebarProjectSettings.xaml: news ticker, timestamp, watermark and
    /// temperature scale of the project; SidebarFunctions.SetupSidebarProjectSettings wires it.
    /// </summary>
    public partial class SidebarProjectSettings : UserControl
    {
        public SidebarProjectSettings()
        {
            InitializeComponent();
        }
    }
}
