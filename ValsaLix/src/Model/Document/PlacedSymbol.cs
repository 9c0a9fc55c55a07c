using System.ComponentModel;
using System.Windows;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// A symbol put on a map. The position is the centre of the symbol's image in the pixels of the
    /// map's backdrop image, the space of MapBackdrop.CriticalRegion.
    /// </summary>
    public class PlacedSymbol : INotifyPropertyChanged
    {
        private Point position;
        private string text;

        public PlacedSymbol(Symbol symbol, Point position)
        {
            Symbol = symbol;
            this.position = position;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Symbol Symbol { get; private set; }

        public Point Position
        {
            get { return position; }
            set
            {
                position = value;
                OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// The caption; null shows the text of the symbol's own frames.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// The frame to draw at the given time, with this symbol's caption.
        /// </summary>
        public SymbolFrame GetFrame(int tickCount)
        {
            SymbolFrame frame = Symbol.GetFrame(tickCount);
            return text == null ? frame : frame.WithText(text);
        }

        public PlacedSymbol Clone()
        {
            var copy = new PlacedSymbol(Symbol, position);
            copy.text = text;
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
