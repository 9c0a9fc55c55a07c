using System.Windows.Controls;

namespace ValsaLix.View
{
    /// <summary>
    /// Interaction logic for MapEditorTab.xaml: the document area holding the map editor.
    /// </summary>
    public partial class MapEditorTab : UserControl
    {
        public MapEditorTab()
        {
            InitializeComponent();
        }
    }
}
