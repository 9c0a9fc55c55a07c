/*
 * A full-screen countdown control. Start shows a number and plays the rotate storyboard, then a
 * one-second DispatcherTimer lowers the number each tick and replays the animation. When the count
 * reaches zero the timer stops and Complete is raised.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ValsaLix.NewRecordingStudio.View
{
    public partial class MovieCountdown : UserControl
    {
        private DispatcherTimer countdownTimer;
        public event EventHandler Complete;

        public MovieCountdown()
        {
            InitializeComponent();
            countdownTimer = new DispatcherTimer();
            countdownTimer.Interval = TimeSpan.FromMilliseconds(1000);
            countdownTimer.Tick += countdownTimer_Tick;

            // The pie radius is half the diagonal plus 5, so it covers the corners. For 400×300
            // that is sqrt(200² + 150²) + 5 = 255.
            this.SizeChanged += (s, e) =>
            {
                pie.CentreX = this.ActualWidth / 2;
                pie.CentreY = this.ActualHeight / 2;
                pie.Radius = Math.Sqrt(Square(ActualWidth / 2) + Square(ActualHeight / 2)) + 5;
            };
        }

        private static double Square(double x)
        {
            return x * x;
        }

        int ticksLeft = 5;

        /// <summary>
        /// The first number appears at once, and the timer's first tick comes one second later.
        /// </summary>
        public void Start(int totalTicks)
        {
            ticksLeft = totalTicks;
            BeginTick();
            
            countdownTimer.IsEnabled = true;
        }

        private void BeginTick()
        {
            Storyboard sb = (Storyboard)FindResource("rotate");
            sb.Begin(this);
            countdownText.Content = ticksLeft.ToString();
        }

        private void countdownTimer_Tick(object sender, EventArgs e)
        {
            // Start(3) shows 3, then 2 and 1, and the third tick reaches 0, so Complete fires
            // about three seconds after Start. Clamping at zero keeps Start(0) from going
            // negative.
            ticksLeft = Math.Max(0, ticksLeft - 1);
            if (ticksLeft > 0)
            {
                BeginTick();
            }
            else
            {
                countdownTimer.IsEnabled = false;
                // Complete is raised with null EventArgs, and only if a handler is attached.
                if (Complete != null)
                    Complete(this, null);
            }
        }
    }
}
