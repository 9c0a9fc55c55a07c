using System.Windows.Controls;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for SidebarSymbols.xaml: symbol categories, the palette and the slide's
    /// symbol size; SidebarFunctions.SetupSidebarSymbols fills and wires it.
    /// </summary>
    public partial class SidebarSymbols : UserControl
    {
        public SidebarSymbols()
        {
            InitializeComponent();
        }
    }
}
