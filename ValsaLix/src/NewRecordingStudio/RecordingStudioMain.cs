using ValsaLix.Model.Document;
using ValsaLix.NewRecordingStudio.Controllers;
using ValsaLix.NewRecordingStudio.MediaCapture;
using ValsaLix.NewRecordingStudio.View;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Resources;
using System.Reflection;

namespace ValsaLix.NewRecordingStudio
{
    public static class RecordingStudioMain
    {
        public const int CaptureBufferSize = 8; // the number of frames to buffer in the VideoQueue
        public const int CountdownDuration = 5; // the number of seconds to countdown when we start recording

        public static void Run(Window parent, Project project)
        {
            var state = new RecordingState();

            // push the default setup autocue text
            state.setupAutocueText.Value = GetSetupAutocueText();

            // push a clone of the project
            state.projectAndMaps.SetValue(new Tuple<Project, IList<Map>>(project, CloneMaps(project)));

            var rootCancellation = new CancellationTokenSource();

            var window = new RSWindow();
            window.Owner = parent;

            var capture = new Capture2();
            // The capture is disposed through the token once the dialog has closed and the root is
            // cancelled.
            rootCancellation.Token.Register(capture.Dispose);

            var controller = new RSWindowController(window, rootCancellation.Token, state, capture);

            // Blocks until the window closes. The cancel below then disposes the capture and ends
            // anything tied to the token.
            window.ShowDialog();

            rootCancellation.Cancel();
        }

        /// <summary>
        /// A null project yields an empty list. Otherwise each map is cloned, so the studio works
        /// on copies and not on the project's own maps.
        /// </summary>
        private static IList<Map> CloneMaps(Project project)
        {
            List<Map> result = new List<Map>();

            if (project != null)
            {
                foreach (var map in project.Maps)
                {
                    result.Add(map.Clone());
                }
            }

            return result;
        }

        private static IEnumerable<Tuple<string, string>> GetSetupAutocueText()
        {
            var resourceManager = new ResourceManager("ValsaLix.View.StringTable", Assembly.GetExecutingAssembly());
            var title = resourceManager.GetString("autocueExampleTitle");
            var text = resourceManager.GetString("autocueExampleText");
            // Fills the {0} placeholder in the resource text with a line break.
            text = String.Format(text, "\n");

            List<Tuple<String, String>> result = new List<Tuple<string, string>>();

            // Three identical title and text pairs make up the sample autocue.
            for (int i = 0; i < 3; i++)
            {
                result.Add(new Tuple<String, String>(title, text));
            }

            return result;
        }
    }
}
