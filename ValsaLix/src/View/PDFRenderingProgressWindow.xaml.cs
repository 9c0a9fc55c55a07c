using System.Windows;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for PDFRenderingProgressWindow.xaml; PDFRendering drives the label, the
    /// progress bar and the cancel button.
    /// </summary>
    public partial class PDFRenderingProgressWindow : Window
    {
        public PDFRenderingProgressWindow()
        {
            InitializeComponent();
        }
    }
}
