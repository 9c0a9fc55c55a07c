using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ValsaLix.View;
using ValsaLix.Model;
using ValsaLix.Model.Commands;
using ValsaLix.Model.Document;
using ValsaLix.Model.IO;
using ValsaLix.MVVMLib;
using ValsaLix.Registration;
using ValsaLix.ViewModel;

namespace ValsaLix
{
    /// <summary>
    /// The program's start and its shared state: the open project and its file, the selected
    /// slide, the undo buffer, the map and symbol libraries and the registration state.
    /// </summary>
    public partial class App : Application
    {
        private static readonly Guid appGuid = new Guid("5b0f3c1e-8d2a-4e67-9a41-2c7d9e5f1b36");

        private int? selectedSlideIndex;

        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        public MainWindowViewModel viewModel;
        public Mediator mediator;

        public static Guid AppGuid
        {
            get { return appGuid; }
        }

        public static Uri BuyURI
        {
            get { return new Uri(ConfigurationManager.AppSettings["BuyURL"]); }
        }

        public Project Project { get; private set; }

        /// <summary>
        /// Raised with the old and the new project whenever a project is started or loaded.
        /// </summary>
        public event EventHandler<ProjectChangeEventArgs> ProjectChanged;

        /// <summary>
        /// Raised whenever SelectedSlideIndex is set.
        /// </summary>
        public event EventHandler SelectedSlideChanged;

        /// <summary>
        /// Null for a project that was never saved or loaded.
        /// </summary>
        public string FileName { get; private set; }

        public bool Unsaved { get; private set; }

        public MruList<string> FileMru { get; private set; }

        public int? SelectedSlideIndex
        {
            get { return selectedSlideIndex; }
            set
            {
                selectedSlideIndex = value;
                if (SelectedSlideChanged != null)
                {
                    SelectedSlideChanged(this, EventArgs.Empty);
                }
            }
        }

        public CommandBuffer CommandBuffer { get; private set; }

        public MapLibrary MapLibrary { get; private set; }

        public SymbolLibrary SymbolLibrary { get; private set; }

        public RegistrationState RegistrationState { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ErrorReporting.Init("ValsaLix", GetVersion(), LogException, GetLogFile);

            mediator = new Mediator();
            string dataDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Data");
            MapLibrary = new MapLibrary();
            using (var stream = File.OpenRead(Path.Combine(dataDir, "Maps", "Weather.mapset")))
            {
                MapSetLoader.LoadMaps(stream, MapLibrary);
            }

            SymbolLibrary = new SymbolLibrary();
            using (var stream = File.OpenRead(Path.Combine(dataDir, "Symbols", "Weather.symbolset")))
            {
                SymbolLoader.LoadSymbols(stream, SymbolLibrary);
            }

            RegistrationState = new RegistrationState(AppGuid, RegistrationState.DefaultRegistryPath);
            FileMru = LoadFileMru();

            New();

            viewModel = new MainWindowViewModel(this, mediator);
            MainWindow = new MainWindow(viewModel);
            MainWindow.Show();
        }

        /// <summary>
        /// Starts a project with one slide on the library's default backdrop.
        /// </summary>
        public void New()
        {
            var project = new Project();
            project.Maps.Add(new Map(MapLibrary.DefaultBackdrop));
            SetProject(project, null);
        }

        public void Load(string filename)
        {
            SetProject(ProjectFile.Load(filename), filename);
            FileMru.Add(filename);
        }

        public void Save(string filename)
        {
            ProjectFile.Save(Project, filename);
            FileName = filename;
            FileMru.Add(filename);
            Unsaved = false;
        }

        /// <summary>
        /// Each project gets its own undo buffer. Any command applied, undone or redone, any
        /// setting changed and any slide moved makes the project unsaved.
        /// </summary>
        private void SetProject(Project project, string filename)
        {
            var oldProject = Project;
            if (oldProject != null)
            {
                oldProject.PropertyChanged -= Project_Changed;
                oldProject.Maps.CollectionChanged -= Project_Changed;
            }

            Project = project;
            FileName = filename;
            CommandBuffer = new CommandBuffer();
            CommandBuffer.Changed += Project_Changed;
            project.PropertyChanged += Project_Changed;
            project.Maps.CollectionChanged += Project_Changed;
            Unsaved = false;

            if (ProjectChanged != null)
            {
                ProjectChanged(this, new ProjectChangeEventArgs(oldProject, project));
            }
        }

        private void Project_Changed(object sender, EventArgs e)
        {
            Unsaved = true;
        }

        /// <summary>
        /// The selected slide, or null when no slide is selected.
        /// </summary>
        public Map GetSelectedMap()
        {
            if (Project == null || !SelectedSlideIndex.HasValue ||
                SelectedSlideIndex.Value < 0 || SelectedSlideIndex.Value >= Project.Maps.Count)
            {
                return null;
            }

            return Project.Maps[SelectedSlideIndex.Value];
        }

        public Size GetProjectAspectRatio()
        {
            return Project.AspectRatio;
        }

        /// <summary>
        /// Opens the update page, which is told the running version.
        /// </summary>
        public void Update()
        {
            Process.Start(string.Format(ConfigurationManager.AppSettings["UpdateURL"], Uri.EscapeDataString(GetVersion())));
        }

        private static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private static string GetUserDataFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ValsaLix");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string GetLogFile()
        {
            return Path.Combine(GetUserDataFolder(), "ValsaLix.log");
        }

        private static void LogException(Exception e)
        {
            File.AppendAllText(GetLogFile(), DateTime.Now.ToString("u") + " " + e + Environment.NewLine);
        }

        /// <summary>
        /// The recent files are kept between runs in a text file, one name a line, most recent
        /// first, rewritten whenever the list changes.
        /// </summary>
        private static MruList<string> LoadFileMru()
        {
            string file = Path.Combine(GetUserDataFolder(), "RecentFiles.txt");
            var mru = new MruList<string>(10, StringComparer.OrdinalIgnoreCase);
            if (File.Exists(file))
            {
                foreach (string name in File.ReadAllLines(file).Reverse())
                {
                    mru.Add(name);
                }
            }

            mru.ListChanged += (s, e) => File.WriteAllLines(file, mru);
            return mru;
        }

        /// <summary>
        /// Shows the studio's photo print button; the setting EnablePhotoBooth ("true"), off
        /// unless set.
        /// </summary>
        public bool enablePhotoBooth = ReadFlagSetting("EnablePhotoBooth");

        private Rendering2.VideoFrameRenderer frameRenderer;

        private static bool ReadFlagSetting(string key)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }

        /// <summary>
        /// Composites the camera frame (BGRA) with the slide and the project's overlays into
        /// destination (RGB24, top-down, of destination's size), then calls onDone.
        /// </summary>
        public void RenderFrame(NewRecordingStudio.MediaCapture.VideoFrame destination, NewRecordingStudio.MediaCapture.VideoFrame source, bool flipSource,
            Map map, int tickCount, Project project, Rendering2.CompositingParameters compositingParams, Action onDone)
        {
            if (frameRenderer == null)
            {
                frameRenderer = new Rendering2.VideoFrameRenderer(new Drawing2D.GdiDrawingFactory());
            }

            var frame = new Rendering2.VideoFrameDesc
            {
                sourceFrame = source.Data,
                inputWidth = source.Width,
                inputHeight = source.Height,
                flipInput = flipSource,
                result = destination.Data,
                outputWidth = destination.Width,
                outputHeight = destination.Height,
                map = map,
                project = project,
                compositingParams = compositingParams,
                tickCount = tickCount
            };
            frameRenderer.Render(frame);
            onDone();
        }
    }
}
