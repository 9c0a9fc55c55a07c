using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// A slide: a backdrop with symbols placed on it, the presenter's script, and the scale of the
    /// symbols.
    /// </summary>
    public class Map : INotifyPropertyChanged
    {
        private MapBackdrop backdrop;
        private string script = "";
        private double symbolScale = 1.0;

        public Map(MapBackdrop backdrop)
        {
            this.backdrop = backdrop;
            Symbols = new ObservableCollection<PlacedSymbol>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MapBackdrop Backdrop
        {
            get { return backdrop; }
            set
            {
                backdrop = value;
                OnPropertyChanged("Backdrop");
            }
        }

        public string Script
        {
            get { return script; }
            set
            {
                script = value ?? "";
                OnPropertyChanged("Script");
            }
        }

        public double SymbolScale
        {
            get { return symbolScale; }
            set
            {
                symbolScale = value;
                OnPropertyChanged("SymbolScale");
            }
        }

        public ObservableCollection<PlacedSymbol> Symbols { get; private set; }

        /// <summary>
        /// The height, in backdrop pixels, of a symbol image at ImageScale 1: a tenth of the
        /// critical region's height times SymbolScale.
        /// </summary>
        public double SymbolHeight
        {
            get
            {
                double regionHeight = backdrop == null ? 0 : backdrop.CriticalRegion.Height;
                return symbolScale * regionHeight / 10.0;
            }
        }

        /// <summary>
        /// A copy that can be changed without touching this map. The backdrop and the symbols'
        /// definitions are shared, since nothing changes them; the placed symbols are copied.
        /// </summary>
        public Map Clone()
        {
            var copy = new Map(backdrop);
            copy.script = script;
            copy.symbolScale = symbolScale;
            foreach (var placed in Symbols)
            {
                copy.Symbols.Add(placed.Clone());
            }

            return copy;
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
