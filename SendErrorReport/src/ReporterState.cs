/*
 * Builds the reporter's settings from XML read on standard input up to a 0x1a marker, and, when a
 * minidump is requested, dumps the reported process to a temporary file and then kills it.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;
using System.Dynamic;
using AmazedSaint.Elastic;

namespace SendErrorReport
{
    public class ReporterState
    {
        public uint ThreadID { get; private set; }
        public int BucketID { get; private set; }
        public string AppName { get; private set; }
        public string AppVersion { get; private set; }
        public string LogFile { get; private set; }
        public bool MinidumpCreated { get; private set; }
        public string DumpFile { get; private set; }
        public CultureInfo DesiredLanguage { get; private set; }

        public ReporterState()
        {
            StringBuilder sb = new StringBuilder();
            bool read = true;
            // Lines are joined without separators, and reading stops after the line containing the
            // marker, with every 0x1a removed from that line.
            while(read)
            {
                string data = Console.ReadLine();
                if (data.Contains('\u001a'))    // 0x1a
                {
                    data = data.Replace("\u001a", "");
                    read = false;
                }

                sb.Append(data);
            }

            // Each value is looked up by name through a dynamic view, so a missing or malformed
            // value throws during parsing.
            dynamic arg = XElement.Parse(sb.ToString()).ToElastic();
            int processID = int.Parse(arg.processID);
            this.ThreadID = uint.Parse(arg.threadID);
            this.BucketID = int.Parse(arg.bucketID);
            this.AppName = arg.appName;
            this.AppVersion = arg.appVersion;
            this.MinidumpCreated = bool.Parse(arg.createMinidump);
            this.LogFile = arg.logFile;
            this.DumpFile = null;
            // The language arrives as a numeric culture identifier, not a culture name.
            this.DesiredLanguage = new CultureInfo(int.Parse(arg.uiLanguageId));

            if (MinidumpCreated)
            {
                DumpFile = CreateMinidump(processID, ThreadID);
            }
        }

        private static string CreateMinidump(int processID, uint threadID)
        {
            // Returns the temporary file's path once MinidumpWriter has been given that path, the
            // process handle and the ID, and the process has been killed.
            Process process = Process.GetProcessById(processID);
            string filename = Path.GetTempFileName();
            MinidumpWriter.Write(filename, MinidumpWriter.Typ.MiniDumpNormal, process.Handle, (uint)processID);
            process.Kill();
            return filename;
        }
    }
}
