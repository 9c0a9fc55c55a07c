using System.Windows.Controls;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for PaletteSymbolControl.xaml: one palette entry; SidebarFunctions puts
    /// the symbol's preview into the viewbox and the symbol into its Tag.
    /// </summary>
    public partial class PaletteSymbolControl : UserControl
    {
        public PaletteSymbolControl()
        {
            InitializeComponent();
        }
    }
}
