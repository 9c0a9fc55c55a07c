/*
 * WPF user control whose layout is declared in markup.
 */
namespace ValsaLix.NewRecordingStudio.View
{
    using System.Windows.Controls;

    public partial class RSRecording : UserControl
    {
        public RSRecording()
        {
            // Builds the markup's elements.
            this.InitializeComponent();
        }
    }
}
