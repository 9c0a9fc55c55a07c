namespace ValsaLix.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ValsaLix.Model.Document;

    /// <summary>
    /// Interaction logic for EditMapView.xaml
    /// </summary>
    public partial class EditMapView : UserControl
    {
        /// <summary>
        /// Event raised for dragging interactions
        /// </summary>
        public event EventHandler<PaletteActionEventArgs> BeginDrag;

        /// <summary>
        /// Whether to disable map animation.
        /// </summary>
        public bool DisableAnimation { get; set; }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public EditMapView()
        {
            // InitializeComponent must run first; the XAML may set sizes that the NaN assignment
            // below then clears.
            InitializeComponent();
            // Animation stays on unless a caller sets this after construction.
            DisableAnimation = false;

            //Outside the designer, let the view size itself to its container
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // NaN means Auto in WPF, so the view stretches to fill its container.
                Width = double.NaN;
                Height = double.NaN;
            }
        }

        /// <summary>
        /// Respond to changes in parent.
        /// </summary>
        /// <param name="oldParent">Previous parent.</param>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // In the designer the size is cleared only once the view has a parent, so it keeps its
            // design size when shown on its own.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) && this.Parent != null)
            {
                Width = double.NaN;
                Height = double.NaN;
            }

            // The base call comes last so the size is already cleared when base handling runs.
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Handler for UserControl.MouseDown. Take keyboard focus.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Takes focus on any mouse press that reaches the control, so keyboard input goes to
            // the map view.
            this.Focus();
        }

        /// <summary>
        /// Handle MouseDown event on palette ListBox.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Handle PreviewMouseDown event on palette ListBox.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void symbolPalette_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
