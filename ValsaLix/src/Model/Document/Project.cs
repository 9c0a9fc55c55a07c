using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// A presentation: its slides, the backdrops the user imported, and the overlay settings (news
    /// ticker, timestamp, watermark) and temperature scale.
    /// </summary>
    public class Project : INotifyPropertyChanged
    {
        private bool showNewsTicker;
        /// <summary>
        /// Text settings start empty rather than null.
        /// </summary>
        private string newsTickerText = "";
        private bool showTimestamp;
        private string timestamp = "";
        private bool showWatermark;
        private BitmapSource watermarkImage;
        private WatermarkLocation watermarkLocation = WatermarkLocation.BottomRight;
        private TemperatureScale temperatureScale = TemperatureScale.Celsius;
        /// <summary>
        /// Slides default to 16:9.
        /// </summary>
        private Size aspectRatio = new Size(16, 9);

        public Project()
        {
            Maps = new ObservableCollection<Map>();
            UserBackdrops = new ObservableCollection<MapBackdrop>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler TemperatureScaleChanged;

        /// <summary>
        /// The setter is private and only the constructor assigns, so the collections are never
        /// replaced and bindings to them stay valid.
        /// </summary>
        public ObservableCollection<Map> Maps { get; private set; }

        public ObservableCollection<MapBackdrop> UserBackdrops { get; private set; }

        public bool ShowNewsTicker
        {
            get { return showNewsTicker; }
            // Like the other plain setters, this raises PropertyChanged even when the value is
            // unchanged.
            set { showNewsTicker = value; OnPropertyChanged("ShowNewsTicker"); }
        }

        public string NewsTickerText
        {
            get { return newsTickerText; }
            set { newsTickerText = value; OnPropertyChanged("NewsTickerText"); }
        }

        public bool ShowTimestamp
        {
            get { return showTimestamp; }
            set { showTimestamp = value; OnPropertyChanged("ShowTimestamp"); }
        }

        public string Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; OnPropertyChanged("Timestamp"); }
        }

        public bool ShowWatermark
        {
            get { return showWatermark; }
            set { showWatermark = value; OnPropertyChanged("ShowWatermark"); }
        }

        public BitmapSource WatermarkImage
        {
            get { return watermarkImage; }
            set { watermarkImage = value; OnPropertyChanged("WatermarkImage"); }
        }

        public WatermarkLocation WatermarkLocation
        {
            get { return watermarkLocation; }
            set { watermarkLocation = value; OnPropertyChanged("WatermarkLocation"); }
        }

        /// <summary>
        /// Raises TemperatureScaleChanged only when the scale really changes.
        /// </summary>
        public TemperatureScale TemperatureScale
        {
            get { return temperatureScale; }
            set
            {
                // Assigning the current scale raises neither event.
                if (temperatureScale == value)
                {
                    return;
                }

                temperatureScale = value;
                // PropertyChanged is raised before TemperatureScaleChanged.
                OnPropertyChanged("TemperatureScale");
                // Copying the handler first means an unsubscribe between the null check and the
                // call cannot leave a null delegate.
                var handler = TemperatureScaleChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Width to height of the slides, e.g. 16:9; imported backdrops pick their critical region
        /// at this aspect.
        /// </summary>
        public Size AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; OnPropertyChanged("AspectRatio"); }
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
