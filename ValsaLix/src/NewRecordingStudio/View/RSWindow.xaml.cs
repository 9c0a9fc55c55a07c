/*
 * Top-level WPF window; this code only loads its markup-defined content.
 */
namespace ValsaLix.NewRecordingStudio.View
{
    using System.Windows;

    public partial class RSWindow : Window
    {
        public RSWindow()
        {
            this.InitializeComponent();
        }
    }
}
