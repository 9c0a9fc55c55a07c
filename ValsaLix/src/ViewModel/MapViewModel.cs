using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using ValsaLix.Model.Document;
using ValsaLix.MVVMLib;

namespace ValsaLix.ViewModel
{
    /// <summary>
    /// A slide in the slide list. Its thumbnail shows the critical region of the backdrop, and the
    /// symbols placed on it; both follow changes of the map, undo and redo included.
    /// </summary>
    public class MapViewModel : ViewModelBase
    {
        private BitmapSource thumbnail;

        public MapViewModel(Map map)
        {
            Map = map;
            Symbols = new ObservableCollection<SymbolViewModel>();
            foreach (PlacedSymbol placed in map.Symbols)
            {
                Symbols.Add(new SymbolViewModel(this, placed));
            }

            // Weak handlers: the slide list builds new view models as it likes, and the old ones must
            // not be kept alive by the map.
            PropertyChangedEventManager.AddHandler(map, Map_PropertyChanged, "Backdrop");
            CollectionChangedEventManager.AddHandler(map.Symbols, MapSymbols_CollectionChanged);
        }

        public Map Map { get; private set; }

        public ObservableCollection<SymbolViewModel> Symbols { get; private set; }

        /// <summary>
        /// The critical region of the backdrop, in the backdrop's pixels; symbol positions are in
        /// the same space. Empty when the slide has no backdrop.
        /// </summary>
        public Rect Region
        {
            get { return Map.Backdrop == null ? Rect.Empty : ClipToImage(Map.Backdrop); }
        }

        /// <summary>
        /// The backdrop cut to its critical region; null when the slide has no backdrop.
        /// </summary>
        public BitmapSource Thumbnail
        {
            get
            {
                if (thumbnail == null && Map.Backdrop != null)
                {
                    Rect region = ClipToImage(Map.Backdrop);
                    BitmapSource image = Map.Backdrop.Image;
                    if (region.IsEmpty || region.Width < 1 || region.Height < 1)
                    {
                        thumbnail = image;
                    }
                    else
                    {
                        var cropped = new CroppedBitmap(image, new Int32Rect(
                            (int)region.X, (int)region.Y, (int)region.Width, (int)region.Height));
                        cropped.Freeze();
                        thumbnail = cropped;
                    }
                }

                return thumbnail;
            }
        }

        private static Rect ClipToImage(MapBackdrop backdrop)
        {
            Rect region = backdrop.CriticalRegion;
            region.Intersect(new Rect(0, 0, backdrop.Image.PixelWidth, backdrop.Image.PixelHeight));
            if (!region.IsEmpty)
            {
                region = new Rect(Math.Floor(region.X), Math.Floor(region.Y), Math.Floor(region.Width), Math.Floor(region.Height));
            }

            return region;
        }

        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            thumbnail = null;
            OnPropertyChanged("Thumbnail");
            OnPropertyChanged("Region");
        }

        private void MapSymbols_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Symbols.Clear();
            foreach (PlacedSymbol placed in Map.Symbols)
            {
                Symbols.Add(new SymbolViewModel(this, placed));
            }
        }
    }
}
