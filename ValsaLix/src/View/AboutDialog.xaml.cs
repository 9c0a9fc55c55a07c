using System.Windows;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml; HelpViewModel fills in the version and wires Close.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
