using System.ComponentModel;
using System.Windows;
using ValsaLix.Model.Document;
using ValsaLix.MVVMLib;

namespace ValsaLix.ViewModel
{
    /// <summary>
    /// A symbol drawn on a slide's thumbnail. Dragging it drags its slide (Parent).
    /// </summary>
    public class SymbolViewModel : ViewModelBase
    {
        public SymbolViewModel(MapViewModel parent, PlacedSymbol placedSymbol)
        {
            Parent = parent;
            PlacedSymbol = placedSymbol;
            PropertyChangedEventManager.AddHandler(placedSymbol, PlacedSymbol_PropertyChanged, "");
        }

        public MapViewModel Parent { get; private set; }

        public PlacedSymbol PlacedSymbol { get; private set; }

        public SymbolFrame Frame
        {
            get { return PlacedSymbol.GetFrame(0); }
        }

        /// <summary>
        /// The centre of the symbol in backdrop pixels.
        /// </summary>
        public Point Position
        {
            get { return PlacedSymbol.Position; }
        }

        private void PlacedSymbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                OnPropertyChanged("Position");
            }
            else if (e.PropertyName == "Text")
            {
                OnPropertyChanged("Frame");
            }
        }
    }
}
