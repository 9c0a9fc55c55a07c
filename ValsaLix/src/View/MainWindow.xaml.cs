using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValsaLix.Model.Commands;
using ValsaLix.Model.Document;
using ValsaLix.NewRecordingStudio;
using ValsaLix.NewRecordingStudio.View;
using ValsaLix.ViewModel;
using SlideState = ValsaLix.NewRecordingStudio.Tuple<int, ValsaLix.ViewModel.MapViewModel, bool>;

namespace ValsaLix.View
{
    /// <summary>
    /// The main window: menu, slide list, map editor, sidebar panels and the overlays of the
    /// project, all bound to the MainWindowViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel viewModel;
        private Project project;
        private CommandBuffer commandBuffer;
        private bool refreshingSlides;
        private bool closeHandled;

        public MainWindow(MainWindowViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
            CommandBindings.AddRange(viewModel.CommandBindings);
            recentFileList.FileMru = App.Current.FileMru;

            App.Current.ProjectChanged += (s, e) => AttachProject(e.NewProject);
            App.Current.SelectedSlideChanged += (s, e) => SelectedSlideChanged();
            slideList.SelectionChanged += SlideList_SelectionChanged;
            // The slide list takes only slides: a palette symbol dropped there is refused before
            // it reaches the list's drop handler.
            DragEventHandler refuseSymbols = (s, e) =>
            {
                if (e.Data.GetDataPresent(typeof(Symbol)))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            };
            slideListHost.PreviewDragEnter += refuseSymbols;
            slideListHost.PreviewDragOver += refuseSymbols;
            slideListHost.PreviewDrop += refuseSymbols;
            projectSettingsPopup.Opened += (s, e) =>
                projectSettingsPopup.Child = new Border
                {
                    Background = SystemColors.ControlBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(6),
                    Child = SidebarFunctions.SetupSidebarProjectSettings()
                };
            Loaded += (s, e) => viewModel.HelpViewModel.LoadedCommand.Execute(null);
            Closing += MainWindow_Closing;

            AttachProject(App.Current.Project);
        }

        private void AttachProject(Project newProject)
        {
            if (project != null)
            {
                project.Maps.CollectionChanged -= Maps_CollectionChanged;
            }

            project = newProject;
            if (project != null)
            {
                project.Maps.CollectionChanged += Maps_CollectionChanged;
            }

            if (commandBuffer != null)
            {
                commandBuffer.Changed -= CommandBuffer_Changed;
            }

            commandBuffer = App.Current.CommandBuffer;
            commandBuffer.Changed += CommandBuffer_Changed;

            SlideChanged();
        }

        /// <summary>
        /// Typing and slider drags leave the panels showing what the slide holds; an undo or redo
        /// of them does not, so the panels are built again.
        /// </summary>
        private void CommandBuffer_Changed(object sender, EventArgs e)
        {
            Map map = App.Current.GetSelectedMap();
            var script = scriptTab.Content as SidebarScript;
            var symbols = symbolsTab.Content as SidebarSymbols;
            if (map != null && script != null && symbols != null &&
                (script.scriptBox.Text != map.Script || symbols.symbolScale.Value != map.SymbolScale))
            {
                RebuildSidebar();
            }
        }

        private void Maps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SlideChanged();
        }

        /// <summary>
        /// A selection made in the list itself needs no new list, only new panels.
        /// </summary>
        private void SelectedSlideChanged()
        {
            if (GetListSelection() != App.Current.SelectedSlideIndex)
            {
                RefreshSlideList();
            }

            RebuildSidebar();
        }

        private int? GetListSelection()
        {
            Maybe<int> key = ListSync.GetSelectedKey<int, MapViewModel>(slideList);
            return key.HasValue ? key.Value : (int?)null;
        }

        private void SlideChanged()
        {
            RefreshSlideList();
            RebuildSidebar();
        }

        /// <summary>
        /// One item per slide, keyed by its index, with the selected slide of the app selected.
        /// </summary>
        private void RefreshSlideList()
        {
            int? selected = App.Current.SelectedSlideIndex;
            var state = project == null
                ? new SlideState[0]
                : project.Maps.Select((map, i) => new SlideState(i, new MapViewModel(map), i == selected)).ToArray();

            refreshingSlides = true;
            ListSync.FullRefreshState(slideList, state);
            refreshingSlides = false;
        }

        private void SlideList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (refreshingSlides)
            {
                return;
            }

            App.Current.SelectedSlideIndex = GetListSelection();
        }

        /// <summary>
        /// The panels read the selected slide when they are built, so they are built again for
        /// each slide. The symbol category the user picked is kept in the PaletteViewModel.
        /// </summary>
        private void RebuildSidebar()
        {
            var palette = viewModel.PaletteViewModel;
            var symbols = SidebarFunctions.SetupSidebarSymbols(palette.SelectedCategory, tabContent);
            symbols.categoriesCombo.SelectionChanged += (s, e) =>
                palette.SelectedCategory = (string)symbols.categoriesCombo.SelectedItem;
            symbolsTab.Content = symbols;
            scriptTab.Content = SidebarFunctions.SetupSidebarScript();
            backgroundTab.Content = SidebarFunctions.SetupSidebarBackgroundPicker();
        }

        private void Record_Click(object sender, RoutedEventArgs e)
        {
            RecordingStudioMain.Run(this, App.Current.Project);
        }

        private void CloseMenu_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing asks through the ClosingCommand, which cancels the close or shuts the app down.
        /// The shutdown closes this window again; that close is not asked about a second time.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (closeHandled)
            {
                return;
            }

            closeHandled = true;
            viewModel.FileViewModel.ClosingCommand.Execute(e);
            closeHandled = !e.Cancel;
        }
    }
}
