/*
 * A WPF teleprompter control that scrolls a stack of title and content text boxes upward through a
 * read window by animating the Y of a translate transform on that stack. AddSlide appends text
 * boxes, and UpdateSlideMeasurements turns their laid-out lines into vertical offsets, heights and
 * character counts. MakeFullAnimation and MakeSeekAnimation chain one DoubleAnimation per line,
 * timed from the words-per-minute rate. Play or SeekToSlide installs the result as the single
 * active storyboard, which Pause, Resume, Stop and WordsPerMinute then act on. ReachedEnd is
 * raised when that storyboard completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ValsaLix.NewRecordingStudio.View
{
    /// <summary>
    /// Interaction logic for Autocue.xaml
    /// </summary>
    public partial class Autocue : UserControl
    {
        const double DefaultFontSize = 18;
        const double DefaultApproxCharsPerLine = 15;
        const double FixedTextWidth = 200;
        const double DefaultSpeed = 100;
        const int CharsPerWord = 5;
        /// <summary>
        /// A title counts as this many characters of reading time, whatever its real length.
        /// </summary>
        const int CharsPerSlideTitle = 10;
        /// <summary>
        /// Height of the read window row, measured in lines of text at the current font size.
        /// </summary>
        const double LinesInReadWindow = 2.5;

        const double IntroTime = 3;
        const double OutroTime = 5;

        /// <summary>
        /// The rate the active storyboard's durations were computed at; the WordsPerMinute setter
        /// divides by it. For example, a storyboard built at 100 wpm and a new rate of 150 give a
        /// speed ratio of 1.5.
        /// </summary>
        double activeSBWpm;
        /// <summary>
        /// Null when nothing has been started or after Stop, so Pause, Resume and speed changes
        /// become no-ops.
        /// </summary>
        Storyboard activeStoryboard;

        /// <summary>
        /// Indexes child 0 of the TransformGroup built in the constructor, so the translate must
        /// stay first in that group.
        /// </summary>
        readonly string animationPath;

        public event EventHandler ReachedEnd;

        double wpm;
        List<Slide> slides = new List<Slide>();

        /// <summary>
        /// Applied to boxes added later and used to size the intro distance and the read window
        /// row.
        /// </summary>
        double fontSize = DefaultFontSize;

        public Autocue()
        {
            InitializeComponent();

            // The translate comes first and the scale second; animationPath and
            // UserControl_SizeChanged reach them by index 0 and 1.
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(new TranslateTransform(0, 0));
            transformGroup.Children.Add(new ScaleTransform(1, 1));
            scriptStack.RenderTransform = transformGroup;

            animationPath = "RenderTransform.(TransformGroup.Children)[0].(TranslateTransform.Y)";

            // No storyboard exists yet, so this only stores the rate.
            WordsPerMinute = DefaultSpeed;
            double initialFontSize = 13.333333333333334;
            SetFontSize(initialFontSize);
        }

        public double WordsPerMinute
        {
            get
            {
                return wpm;
            }
            // Adjusts a running storyboard's speed instead of rebuilding it, because its durations
            // were fixed at activeSBWpm.
            set
            {
                wpm = value;

                if (activeStoryboard != null)
                {
                    var speedRatio = wpm / activeSBWpm;
                    activeStoryboard.SetSpeedRatio(this, speedRatio);
                }
            }
        }

        /// <summary>
        /// Starting at -1 means the first remeasure happens only once the stack height exceeds 0: a
        /// height of 0 gives a difference of exactly 1, which is not greater than 1.
        /// </summary>
        double lastHeight = -1;

        /// <summary>
        /// Resizes every existing slide and stores the size for boxes created by later AddSlide
        /// calls.
        /// </summary>
        void SetFontSize(double size)
        {
            foreach (var slide in slides)
            {
                slide.TitleBlock.FontSize = size;
                slide.ContentBlock.FontSize = size;
            }

            fontSize = size;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var size = base.ArrangeOverride(arrangeBounds);

            // After the first arrange, the ActualWidth properties become filled (which we rely on), so update.

            if (Math.Abs(scriptStack.ActualHeight - lastHeight) > 1)
            {
                // Remeasuring only when the height moves by more than one unit avoids rebuilding
                // line data on every arrange pass.
                UpdateSlideMeasurements();
                lastHeight = scriptStack.ActualHeight;
            }

            return size;

        }

        /// <summary>
        /// Each call adds a title box followed by a content box, so scriptStack children stay in
        /// pairs matching the slides list. Line data comes later, from the next arrange or from
        /// MakeFullAnimation.
        /// </summary>
        public void AddSlide(string title, string text)
        {
            var title_TB = (TextBox)FindResource("titleTextBlock");
            title_TB.Text = title;
            title_TB.FontSize = this.fontSize;

            var content_TB = (TextBox)FindResource("contentTextBlock");
            content_TB.Text = text;
            content_TB.FontSize = this.fontSize;

            scriptStack.Children.Add(title_TB);
            scriptStack.Children.Add(content_TB);

            slides.Add(new Slide(title_TB, content_TB));
        }

        public void ClearSlides()
        {
            // Clears the visual children and the slide list together so the two stay paired.
            scriptStack.Children.Clear();
            slides.Clear();
        }

        public void Stop()
        {
            if (activeStoryboard != null)
            {
                activeStoryboard.Stop(this);
                activeStoryboard = null;
            }
        }

        public void Pause()
        {
            if (activeStoryboard != null)
            {
                activeStoryboard.Pause(this);
            }
        }

        public void Resume()
        {
            if (activeStoryboard != null)
            {
                activeStoryboard.Resume(this);
            }
        }

        /// <summary>
        /// Holds a slide's two boxes and its measured lines; after measurement, entry 0 is the
        /// title line.
        /// </summary>
        class Slide
        {
            public TextBox TitleBlock { get; private set; }
            public TextBox ContentBlock { get; private set; }

            public IList<LineDefinition> LineDefinitions { get { return lineDefinitions; } }
            List<LineDefinition> lineDefinitions = new List<LineDefinition>();

            public Slide(TextBox titleBlock, TextBox contentBlock)
            {
                TitleBlock = titleBlock;
                ContentBlock = contentBlock;
            }
        }

        /// <summary>
        /// OffsetY is relative to the top of scriptStack; Length is the character count used for
        /// timing.
        /// </summary>
        class LineDefinition
        {
            public double OffsetY { get; set; }
            public double Height { get; set; }
            public int Length { get; set; }

            public LineDefinition(double offsetY, double height, int length)
            {
                this.OffsetY = offsetY;
                this.Height = height;
                this.Length = length;
            }
        }

        void UpdateSlideMeasurements()
        {
            foreach (var slide in slides)
            {
                slide.LineDefinitions.Clear();

                // The whole title is treated as one line, at its own offset, with its full height.
                var titleLine = new LineDefinition
                    (
                        VisualTreeHelper.GetOffset(slide.TitleBlock).Y, slide.TitleBlock.ActualHeight, CharsPerSlideTitle
                    );

                slide.LineDefinitions.Add(titleLine);

                var offsetContentBlock = VisualTreeHelper.GetOffset(slide.ContentBlock);

                // Create line definitions

                int charIndex = 0;

                // Walks the lines by accumulating a character index, because GetLineLength gives
                // counts but not positions.
                for (int i = 0; i < slide.ContentBlock.LineCount; i++)
                {
                    var lineCharCount = slide.ContentBlock.GetLineLength(i);

                    // Rectangle of the first character on line i, in content-box coordinates.
                    var rect = slide.ContentBlock.GetRectFromCharacterIndex(charIndex);

                    double height;

                    if (i == slide.ContentBlock.LineCount - 1)
                    {
                        // The last line has no following line to measure against, so it uses its
                        // own character height.
                        height = rect.Height;
                    }
                    else
                    {
                        var nextRect = slide.ContentBlock.GetRectFromCharacterIndex(charIndex + lineCharCount);
                        // The height includes line spacing: first characters at tops 0 and 24 give
                        // a height of 24.
                        height = nextRect.Top - rect.Top;
                    }

                    // Adding the content box offset converts the line position into scriptStack
                    // coordinates, matching the title line.
                    double offsetY = offsetContentBlock.Y + rect.Top;

                    slide.LineDefinitions.Add(new LineDefinition(offsetY, height, lineCharCount));

                    charIndex += lineCharCount;
                }

                //fix heights by offsetting by 1 the delta
                for (int i = 0; i < slide.LineDefinitions.Count - 1; i++)
                {
                    var lineA = slide.LineDefinitions[i];
                    var lineB = slide.LineDefinitions[i + 1];

                    // Every line except the last is stretched to reach the next line's offset, so
                    // the title absorbs the gap before the content. Each line's animation then
                    // ends exactly where the next one starts.
                    lineA.Height = lineB.OffsetY - lineA.OffsetY;
                }
            }
        }

        private double ComputeSecondsPerChar()
        {
            // At 100 wpm this gives 100 / 60 × 5 ≈ 8.33 characters per second, or 0.12 s per
            // character. The rate must be positive: zero would make the per-character time
            // infinite.
            double charsPerSecond = WordsPerMinute / 60 * CharsPerWord;
            return 1 / charsPerSecond;
        }

        /// <summary>
        /// Measures first so the offsets match the current layout, then lays every line's animation
        /// end to end on one timeline.
        /// </summary>
        Storyboard MakeFullAnimation(bool skipIntro, bool firstSlideOnly)
        {
            UpdateSlideMeasurements();

            double secondsPerChar = ComputeSecondsPerChar();

            Storyboard storyboard = new Storyboard();

            TimeSpan timespan = TimeSpan.Zero;

            // Intro

            if (!skipIntro)
            {
                // The intro begins after a 5-second delay and runs for IntroTime, so with the
                // intro the first line starts at 8 s.
                timespan = TimeSpan.FromSeconds(5);
                TimeSpan introDuration = TimeSpan.FromSeconds(IntroTime);

                // Slides the stack up from three font sizes below its resting position to 0.
                var introAnimation = new DoubleAnimation(fontSize * 3, 0, new Duration(introDuration));
                introAnimation.BeginTime = timespan;
                Storyboard.SetTargetName(introAnimation, scriptStack.Name);
                Storyboard.SetTargetProperty(introAnimation, new PropertyPath(animationPath));
                storyboard.Children.Add(introAnimation);

                timespan = timespan.Add(introDuration);
            }

            foreach (var slide in slides)
            {
                // Per Line

                foreach (var lineDef in slide.LineDefinitions)
                {
                    // For example, 20 characters at 0.12 s per character last 2.4 s.
                    var lineDuration = TimeSpan.FromSeconds(lineDef.Length * secondsPerChar);

                    // Moves Y from -OffsetY to -(OffsetY + Height), scrolling exactly one line
                    // past the reading point.
                    var lineAnimation = new DoubleAnimation(-lineDef.OffsetY, -lineDef.OffsetY - lineDef.Height, new Duration(lineDuration));
                    lineAnimation.BeginTime = timespan;

                    Storyboard.SetTargetName(lineAnimation, scriptStack.Name);
                    Storyboard.SetTargetProperty(lineAnimation, new PropertyPath(animationPath));

                    storyboard.Children.Add(lineAnimation);

                    timespan = timespan.Add(lineDuration);
                }

                // The break comes after the first slide's lines are added, so only that slide is
                // animated.
                if (firstSlideOnly)
                {
                    break;
                }
            }

            return storyboard;
        }

        /// <summary>
        /// Scrolls from the current Y to the slide's first line, then plays only that slide's
        /// lines. The scroll time is the distance divided by 200, capped at 0.5 s: 60 units take
        /// 0.3 s, while 300 units would take 1.5 s and are capped. Unlike MakeFullAnimation, this
        /// uses the last stored measurements.
        /// </summary>
        Storyboard MakeSeekAnimation(double startValue, Autocue.Slide slide)
        {
            double secondsPerChar = ComputeSecondsPerChar();

            Storyboard storyboard = new Storyboard();

            TimeSpan timespan = TimeSpan.Zero;

            if (slide.LineDefinitions.Count == 0)
            {
                // No animations planned for empty slides
                return storyboard;
            }

            double scrollToOffset = -slide.LineDefinitions[0].OffsetY;

            double estimatedSlideWidth = FixedTextWidth;

            double maxTime = 0.50;

            double scrollTime = Math.Abs(scrollToOffset - startValue) / estimatedSlideWidth;
            scrollTime = Math.Min(maxTime, scrollTime);

            TimeSpan scrollDuration = TimeSpan.FromSeconds(scrollTime);

            var scrollAnimation = new DoubleAnimation(startValue, scrollToOffset, new Duration(scrollDuration));
            scrollAnimation.BeginTime = timespan;
            Storyboard.SetTargetName(scrollAnimation, scriptStack.Name);
            Storyboard.SetTargetProperty(scrollAnimation, new PropertyPath(animationPath));
            storyboard.Children.Add(scrollAnimation);

            timespan = timespan.Add(scrollDuration);

            // Per Line

            foreach (var lineDef in slide.LineDefinitions)
            {
                var lineDuration = TimeSpan.FromSeconds(lineDef.Length * secondsPerChar);

                var lineAnimation = new DoubleAnimation(-lineDef.OffsetY, -lineDef.OffsetY - lineDef.Height, new Duration(lineDuration));
                lineAnimation.BeginTime = timespan;

                Storyboard.SetTargetName(lineAnimation, scriptStack.Name);
                Storyboard.SetTargetProperty(lineAnimation, new PropertyPath(animationPath));

                storyboard.Children.Add(lineAnimation);

                timespan = timespan.Add(lineDuration);
            }

            return storyboard;
        }

        public void SeekToSlide(int slide)
        {
            // Out-of-range indexes are ignored and leave any current playback running.
            if (slide < 0 || slide >= slides.Count)
            {
                return;
            }

            // Read before Stop, because stopping the storyboard removes its animated value and Y
            // falls back to its base value.
            var startValue = ((scriptStack.RenderTransform as TransformGroup).Children[0] as TranslateTransform).Y;

            var storyboard = MakeSeekAnimation(startValue, slides[slide]);

            Stop();

            activeSBWpm = WordsPerMinute;
            activeStoryboard = storyboard;

            storyboard.Completed += sb_Completed;

            // Passing true makes the storyboard controllable, which Pause, Resume, Stop and
            // SetSpeedRatio require.
            storyboard.Begin(this, true);
        }

        public void Play(bool skipIntro, bool firstSlideOnly)
        {
            // Stopping first ensures only one storyboard drives the transform.
            Stop();

            var storyboard = MakeFullAnimation(skipIntro, firstSlideOnly);

            activeSBWpm = WordsPerMinute;
            activeStoryboard = storyboard;

            storyboard.Completed += sb_Completed;

            storyboard.Begin(this, true);
        }

        /// <summary>
        /// Handles completion of both full and seek storyboards, raising ReachedEnd with null
        /// arguments.
        /// </summary>
        void sb_Completed(object sender, EventArgs e)
        {
            if (ReachedEnd != null)
            {
                ReachedEnd(this, null);
            }
        }

        private void readWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var readOffset = VisualTreeHelper.GetOffset(readWindow);

            double readWindowCenter = readOffset.Y + readWindow.ActualHeight / 2;

            var margin = scriptStack.Margin;
            // Puts the top of the stack at the read window's vertical center, so a translate of
            // -OffsetY brings that line to the reading point.
            margin.Top = readWindowCenter;
            scriptStack.Margin = margin;
        }

        /// <summary>
        /// The stack is always laid out 200 units wide, so wrapping and measured offsets stay the
        /// same at any control width; the scale stretches it to fill the space. For example, a
        /// width of 620 with margins of 10 and 10 gives 600 / 200 = 3.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var baseWidth = FixedTextWidth;
            var comboWidth = (overlayGrid.ActualWidth - (scriptStack.Margin.Left + scriptStack.Margin.Right));
            var ratio = comboWidth / baseWidth;

            scriptStack.Width = FixedTextWidth;

            ((ScaleTransform)(((TransformGroup)scriptStack.RenderTransform).Children[1])).ScaleX = ratio;
            ((ScaleTransform)(((TransformGroup)scriptStack.RenderTransform).Children[1])).ScaleY = ratio;

            // With a font size of 13.33, a ratio of 3 and a stroke of 1, the row is 2.5 × 13.33 ×
            // 3 + 2 ≈ 102.
            overlayGrid.RowDefinitions[1].Height = new GridLength(LinesInReadWindow * fontSize * ratio + 2 * readWindow.StrokeThickness);
        }
    }
}
