/*
 * Bare WPF user control; its content is declared in markup.
 */
namespace ValsaLix.NewRecordingStudio.View
{
    using System.Windows.Controls;

    public partial class RSSetup : UserControl
    {
        public RSSetup()
        {
            this.InitializeComponent();
        }
    }
}
