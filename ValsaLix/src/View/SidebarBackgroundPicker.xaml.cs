using System.Windows.Controls;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for SidebarBackgroundPicker.xaml: the ways to set a slide's background;
    /// SidebarFunctions.SetupSidebarBackgroundPicker wires the buttons.
    /// </summary>
    public partial class SidebarBackgroundPicker : UserControl
    {
        public SidebarBackgroundPicker()
        {
            InitializeComponent();
        }
    }
}
