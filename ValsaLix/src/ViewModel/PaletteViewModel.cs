using System.Linq;
using ValsaLix.MVVMLib;

namespace ValsaLix.ViewModel
{
    /// <summary>
    /// The symbol palette's state: the category it shows, at first the first one of the library.
    /// </summary>
    public class PaletteViewModel : ViewModelBase
    {
        private string selectedCategory;

        public PaletteViewModel(App app)
        {
            selectedCategory = app.SymbolLibrary.Categories.Keys.FirstOrDefault();
        }

        public string SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                selectedCategory = value;
                OnPropertyChanged("SelectedCategory");
            }
        }
    }
}
