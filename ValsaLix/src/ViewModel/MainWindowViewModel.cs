/*
 * Main window view model. It builds the file, help, palette and project-settings child view models
 * and follows the current Project through app.ProjectChanged. It offers slide editing (add,
 * delete, drag reorder, script text, symbol scale) and the news ticker, watermark and timestamp
 * overlay properties. Edits are applied as commands through app.CommandBuffer, and the undo and
 * redo bindings use that buffer. The selected slide lives in app.SelectedSlideIndex and is
 * corrected when maps are removed. Mediator messages raise PropertyChanged for the overlays; this
 * class sends the three change messages itself whenever the project changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using ValsaLix.MVVMLib;
using System.Windows.Input;
using System.Windows;
using ValsaLix.View;
using ValsaLix.Model.IO;
using ValsaLix.Model.Document;
using ValsaLix.Model.Commands;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Resources;
using System.Reflection;
using System.Security;
using System.Xml.Linq;
using GongSolutions.Wpf.DragDrop;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using ValsaLix.NewRecordingStudio.View;

namespace ValsaLix.ViewModel
{
    public class MainWindowViewModel : ViewModelBase, IDropTarget, IDragSource
    {
        private ResourceManager resourceManager;
        private App app;
        private Project project;
        private Mediator mediator;

        /// <summary>
        /// Holds the bindings made by FileViewModel and the undo and redo bindings added below; the
        /// view reads them through CommandBindings.
        /// </summary>
        private readonly CommandBindingCollection _CommandBindings;

        public MainWindowViewModel(App app, Mediator mediator)
        {
            this.app = app;
            this.mediator = mediator;
            // Must exist before FileViewModel is built, because that constructor adds its bindings
            // to it.
            _CommandBindings = new CommandBindingCollection();
            FileViewModel = new FileViewModel(CommandBindings);
            HelpViewModel = new HelpViewModel();
            PaletteViewModel = new PaletteViewModel(app);
            this.ProjectSettings = new ProjectSettingsViewModel(mediator, app);

            resourceManager = new ResourceManager("ValsaLix.View.StringTable", Assembly.GetExecutingAssembly());
            app.ProjectChanged += new EventHandler<ProjectChangeEventArgs>(app_ProjectChanged);
            // EditorVisibility depends only on the selection, so it is raised on every selection
            // change.
            app.SelectedSlideChanged += (s, e) => OnPropertyChanged("EditorVisibility");
            // Called once by hand with OldProject null, so a project already loaded gets its
            // events hooked and a selection set just as a later change would.
            app_ProjectChanged(this, new ProjectChangeEventArgs(null, app.Project));

            mediator.Register("TimestampChanged", delegate(object o)
            {
                OnPropertyChanged("TimestampVisibility");
                OnPropertyChanged("Timestamp");
            });

            mediator.Register("NewsTickerChanged", delegate(object o)
            {
                OnPropertyChanged("NewsTickerVisibility");
                OnPropertyChanged("NewsTickerText");
            });

            mediator.Register("WatermarkChanged", delegate(object o)
            {
                OnPropertyChanged("WatermarkImage");
                OnPropertyChanged("WatermarkVisibility");
                OnPropertyChanged("HorizontalWatermarkAlignment");
                OnPropertyChanged("VerticalWatermarkAlignment");
            });

            // These two messages toggle ticker animation through the setter, which raises
            // PropertyChanged.
            mediator.Register("DisableAnimation", delegate(object o)
            {
                AnimateNewsTicker = false;
            });

            mediator.Register("EnableAnimation", delegate(object o)
            {
                AnimateNewsTicker = true;
            });

            CommandBinding undoBinding = new CommandBinding(
                    ApplicationCommands.Undo, UndoExecuted, UndoCanExecute);

            CommandManager.RegisterClassCommandBinding(typeof(MainWindowViewModel), undoBinding);
            CommandBindings.Add(undoBinding);

            CommandBinding redoBinding = new CommandBinding(
                ApplicationCommands.Redo, RedoExecuted, RedoCanExecute);

            CommandManager.RegisterClassCommandBinding(typeof(MainWindowViewModel), redoBinding);
            CommandBindings.Add(redoBinding);
        }

        private void UndoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            app.CommandBuffer.Undo();
        }

        private void UndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF asks this repeatedly, so Undo is disabled whenever the buffer reports nothing to
            // undo.
            e.CanExecute = app.CommandBuffer.CanUndo;
        }

        private void RedoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            app.CommandBuffer.Redo();
        }

        private void RedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = app.CommandBuffer.CanRedo;
        }

        public CommandBindingCollection CommandBindings
        {
            get { return _CommandBindings; }
        }

        public ProjectSettingsViewModel ProjectSettings { get; private set; }

        #region Slide Reordering

        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            // Only a move is offered.
            dragInfo.Effects = DragDropEffects.Move;

            // A symbol drag carries the symbol's Parent and a slide item carries its MapViewModel;
            // other sources leave Data unset, and Drop reads Data as a MapViewModel.
            if(dragInfo.SourceItem is SymbolViewModel)
            {
                dragInfo.Data = (dragInfo.SourceItem as SymbolViewModel).Parent;
            }
            else if(dragInfo.SourceItem is UICollectionItem<int, MapViewModel>)
            {
                var item = (UICollectionItem<int, MapViewModel>)dragInfo.SourceItem;
                dragInfo.Data = item.Value;
            }
        }

        void IDropTarget.DragOver(DropInfo dropInfo)
        {
            // Every drag is accepted with an insert marker, and the data type is not checked here.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
            return;
        }

        void IDropTarget.Drop(DropInfo dropInfo)
        {
            var data = dropInfo.Data as MapViewModel;

            int oldIndex = project.Maps.IndexOf(data.Map);
            // InsertIndex counts positions before the item is taken out. For example, with 4 maps,
            // moving index 1 to insert index 3 gives newIndex 2, while moving index 3 to insert
            // index 0 gives 0.
            var newIndex = oldIndex < dropInfo.InsertIndex 
                ? dropInfo.InsertIndex - 1
                : dropInfo.InsertIndex;

            // One Move, not a Remove and an Insert: a removal would queue Maps_CollectionChanged's
            // deferred selection fix, which would later overwrite the selection set below.
            project.Maps.Move(oldIndex, newIndex);
            // The moved slide becomes the selection.
            app.SelectedSlideIndex = newIndex;
        }
        #endregion
        

        #region Remove Slide

        private RelayCommand deleteCommand;

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new RelayCommand(
                        param => this.Delete(),
                        x => true
                    );
                }

                return deleteCommand;
            }
        }

        private void Delete()
        {
            // Nothing is deleted without a selection; the removal goes through the command buffer,
            // and Maps_CollectionChanged then corrects the selection.
            if (app.SelectedSlideIndex.HasValue)
            {
                app.CommandBuffer.Apply(
                    new RemoveMapCommand(app.Project, app.GetSelectedMap()));
            }
        }

        #endregion

        #region Script/SymbolScale

        public string ScriptText
        {
            get
            {
                if (app.GetSelectedMap() != null)
                {
                    return app.GetSelectedMap().Script;
                }
                
                // With no selected map the script reads as empty, and the setter does nothing.
                return "";
            }
            set
            {
                if (app.GetSelectedMap() != null)
                {
                    CommandBuffer buffer = App.Current.CommandBuffer;

                    // Chooses how this edit joins the undo history: AppendBlock only when the top
                    // command is a script edit whose text was non-empty, did not end in whitespace
                    // and is not longer than the new value; otherwise BeginBlock. Trace: "hello"
                    // to "hello " appends, "hello " to "hello w" begins a block, and deleting back
                    // to "hello" begins a block.
                    if (buffer.Peek() is SetScriptTextCommand)
                    {
                        string currentText = ((SetScriptTextCommand)buffer.Peek()).NewText;
                        bool removing = currentText.Length > value.Length;
                        if (removing ||
                            currentText.Length == 0 || 
                            Char.IsWhiteSpace(currentText[currentText.Length - 1]))
                        {
                            buffer.BeginBlock();
                        }
                        else
                        {
                            buffer.AppendBlock();
                        }
                    }
                    else
                    {
                        buffer.BeginBlock();
                    }

                    App.Current.CommandBuffer.Apply(
                        new SetScriptTextCommand(app.GetSelectedMap(), value));

                    // EndBlock follows Apply whichever of BeginBlock or AppendBlock opened the
                    // block.
                    buffer.EndBlock();
                    
                    OnPropertyChanged("ScriptText");
                }
            }
        }

        public double SlideSymbolScale
        {
            get
            {
                if (app.GetSelectedMap() != null)
                {
                    return app.GetSelectedMap().SymbolScale;
                }

                // The default scale is 1.0 when no map is selected.
                return 1.0;
            }

            set
            {
                // Setting the current value does nothing, so no command is recorded and
                // PropertyChanged is not raised.
                if (app.GetSelectedMap() != null && app.GetSelectedMap().SymbolScale != value)
                {
                    CommandBuffer buffer = app.CommandBuffer;

                    // A run of scale changes joins the previous SetSymbolScaleCommand's block; any
                    // other command on top starts a new block.
                    if (buffer.Peek() is SetSymbolScaleCommand)
                    {
                        buffer.AppendBlock();
                    }
                    else
                    {
                        buffer.BeginBlock();
                    }

                    App.Current.CommandBuffer.Apply(
                        new SetSymbolScaleCommand(app.GetSelectedMap(), value));

                    buffer.EndBlock();
                    
                    OnPropertyChanged("SlideSymbolScale");
                }
            }
        }

        public PaletteViewModel PaletteViewModel { get; private set; }

        #endregion


        private void app_ProjectChanged(object sender, ProjectChangeEventArgs e)
        {
            // Unhooks the old project so its events no longer reach this instance.
            if (e.OldProject != null)
            {
                e.OldProject.TemperatureScaleChanged -= Project_TemperatureScaleChanged;
                e.OldProject.Maps.CollectionChanged -= Maps_CollectionChanged;
            }

            project = e.NewProject;

            // Cleared first, then set to 0 only if the new project has maps; for example, a
            // project with 3 maps opens on its first slide, and an empty one has no selection.
            app.SelectedSlideIndex = null;

            if (e.NewProject != null)
            {
                e.NewProject.Maps.CollectionChanged += Maps_CollectionChanged;
                e.NewProject.TemperatureScaleChanged += Project_TemperatureScaleChanged;
                
                // Applies the new project's state at once, with null event args.
                Project_TemperatureScaleChanged(this, null);

                if (e.NewProject.Maps.Count > 0)
                {
                    app.SelectedSlideIndex = 0;
                }
            }

            // Colleagues, including this class's own handlers, refresh their overlay properties
            // for the new project.
            mediator.NotifyColleagues("TimestampChanged", null);
            mediator.NotifyColleagues("NewsTickerChanged", null);
            mediator.NotifyColleagues("WatermarkChanged", null);
        }

        private void Maps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals change the selection here; Drop and AddSlide set it themselves.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (app.SelectedSlideIndex != null)
                {
                    int? newIndex = app.SelectedSlideIndex;

                    if (app.Project.Maps.Count == 0)
                    {
                        newIndex = null;
                    }
                    else
                    {
                        int removalRangeStart = e.OldStartingIndex;
                        // The end is exclusive, so the range is [start, start + count).
                        int removalRangeEnd = e.OldStartingIndex + e.OldItems.Count;

                        // A selection inside the removed range moves to its start, clamped to the
                        // last map; one after it shifts down by the removed count; one before it
                        // stays. Trace: with 5 maps and 4 selected, removing index 1 gives 3, and
                        // removing index 4 gives min(4, 3) = 3.
                        if (app.SelectedSlideIndex.Value >= removalRangeStart &&
                                app.SelectedSlideIndex.Value < removalRangeEnd)
                        {
                            newIndex = Math.Min(removalRangeStart, app.Project.Maps.Count - 1);
                        }
                        else if (app.SelectedSlideIndex.Value >= removalRangeEnd)
                        {
                            int removedCount = removalRangeEnd - removalRangeStart;
                            newIndex = newIndex - removedCount;
                        }
                    }

                    // Queues an update only when the index actually changes.
                    if (newIndex != app.SelectedSlideIndex)
                    {
                        // Set later on the dispatcher at DataBind priority, not inside this
                        // notification, so any selection written right after the removal is
                        // overwritten when this runs.
                        App.Current.Dispatcher.BeginInvoke(
                            (Action)(() => app.SelectedSlideIndex = newIndex),
                            System.Windows.Threading.DispatcherPriority.DataBind
                        );
                    }
                }
            }
        }

        private void Project_TemperatureScaleChanged(object sender, EventArgs e)
        {
        }

        private void selectedSlide_ScriptChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ScriptText");
        }

        public Visibility EditorVisibility
        {
            get
            {
                if (!app.SelectedSlideIndex.HasValue)
                {
                    // Hidden keeps the editor's layout space, unlike Collapsed.
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public FileViewModel FileViewModel { get; private set; }

        public HelpViewModel HelpViewModel { get; private set; }

        #region AddSlide

        private RelayCommand addSlideCommand;

        public ICommand AddSlideCommand
        {
            get
            {

                if (addSlideCommand == null)
                {
                    addSlideCommand = new RelayCommand(
                        param => this.AddSlide(),
                        x => true
                    );
                }

                return addSlideCommand;
            }
        }

        private void AddSlide()
        {
            // The new map uses the library's default backdrop and goes at the end; its index is
            // the map count before adding.
            Map map = new Map(app.MapLibrary.DefaultBackdrop);
            int slideIndex = App.Current.Project.Maps.Count;
            App.Current.CommandBuffer.Apply(new AddMapCommand(App.Current.Project, map, slideIndex));
            // The new slide is selected right after the add command is applied.
            app.SelectedSlideIndex = slideIndex;
        }
        #endregion

        #region Project Settings
        private RelayCommand projectSettingsCommand;

        public ICommand ProjectSettingsCommand
        {
            get
            {
                if (projectSettingsCommand == null)
                {
                    projectSettingsCommand = new RelayCommand(
                        param => this.ShowProjectSettings(),
                        x => true
                    );
                }

                return projectSettingsCommand;
            }
        }

        private void ShowProjectSettings()
        {
            // Opening the settings only sets IsOpen; the view reacts to that property.
            ProjectSettings.IsOpen = true;
        }
        #endregion

   


        public Visibility NewsTickerVisibility
        {
            get
            {
                if (project == null)
                {
                    // Hidden covers both no project and a disabled ticker.
                    return Visibility.Hidden;
                }
                else if (!project.ShowNewsTicker)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public string NewsTickerText
        {
            get
            {
                // Both no project and null text give an empty string; any other text goes through
                // NewsTickerHelper.ToDisplayFormat.
                if (project == null || project.NewsTickerText == null)
                {
                    return "";
                }

                return WeatherMap.NewsTickerHelper.ToDisplayFormat(project.NewsTickerText);
            }
        }

        /// <summary>
        /// Starts true; the DisableAnimation and EnableAnimation messages switch it.
        /// </summary>
        private bool animateNewsTicker = true;
        public bool AnimateNewsTicker
        {
            get
            {
                return animateNewsTicker;
            }
            set
            {
                animateNewsTicker = value;
                this.OnPropertyChanged("AnimateNewsTicker");
            }
        }




        public BitmapSource WatermarkImage
        {
            get
            {
                return project.WatermarkImage;
            }
        }

        public Visibility WatermarkVisibility
        {
            get
            {
                if (project == null)
                {
                    return Visibility.Hidden;
                }
                else if (!project.ShowWatermark)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public HorizontalAlignment HorizontalWatermarkAlignment
        {
            get
            {
                // TopLeft and BottomLeft align left and every other location aligns right; for
                // example, BottomRight gives Right and Bottom.
                if (project.WatermarkLocation == WatermarkLocation.TopLeft ||
                    project.WatermarkLocation == WatermarkLocation.BottomLeft)
                {
                    return HorizontalAlignment.Left;
                }
                else
                {
                    return HorizontalAlignment.Right;
                }
            }
        }

        public VerticalAlignment VerticalWatermarkAlignment
        {
            get
            {
                // TopLeft and TopRight align to the top and every other location aligns to the
                // bottom.
                if (project.WatermarkLocation == WatermarkLocation.TopLeft ||
                    project.WatermarkLocation == WatermarkLocation.TopRight)
                {
                    return VerticalAlignment.Top;
                }
                else
                {
                    return VerticalAlignment.Bottom;
                }
            }
        }

       
        public Visibility TimestampVisibility
        {
            get
            {
                // With no project the timestamp is Hidden, and with the timestamp turned off it is
                // Collapsed and takes no layout space.
                if (project == null)
                {
                    return Visibility.Hidden;
                }
                else if (!project.ShowTimestamp)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }


        public string Timestamp
        {
            get
            {
                // Empty when the timestamp is turned off; otherwise the project's own Timestamp
                // string.
                if (!project.ShowTimestamp)
                {
                    return "";
                }

                return project.Timestamp;
            }
        }
    }
}
