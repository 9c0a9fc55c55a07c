/*
 * Routes unhandled exceptions to a log callback and then to an external reporter process, which
 * gets an XML description of the process, application and log file on its standard input. Init
 * must run first, since it fills the static fields that SendReport reads and hooks the dispatcher
 * and AppDomain unhandled-exception events. DumpException logs the exception and asks for a
 * minidump with a bucket ID taken from the exception. SendLog sends only the log, with bucket 0.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using AmazedSaint.Elastic.Lib;
using System.Reflection;

namespace ValsaLix
{
    public static class ErrorReporting
    {
        private const string SendReportExeName = "SendErrorReport.exe";

        static string _appName;
        static string _appVersion;
        static string _sendReportExe;
        static Action<Exception> _logException;
        static Func<string> _getLogFile;
        static CultureInfo _uiLanguage;

        /// <summary>
        /// The handlers are added only when no debugger is attached, so under a debugger exceptions
        /// reach it instead of the reporter. A missing reporter executable is only traced here and
        /// does not stop initialization.
        /// </summary>
        public static void Init(string appName, string appVersion, Action<Exception> logException, Func<string> getLogFile) {

            _sendReportExe = Path.Combine(ExecutingDirectory(), SendReportExeName);
            if (!File.Exists(_sendReportExe)) {
                Trace.WriteLine("Error - could not find file " + _sendReportExe);
            }

            _appName = appName;
            _appVersion = appVersion;
            _logException = logException;
            _getLogFile = getLogFile;
            _uiLanguage = CultureInfo.CurrentUICulture;

            if (!Debugger.IsAttached) {
                App.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            }
        }

        /// <summary>
        /// A null culture falls back to the thread's current UI culture, and the report carries
        /// that culture's LCID.
        /// </summary>
        public static void SetUILanguage(CultureInfo uiLanguage)
        {
            _uiLanguage = uiLanguage != null ?
                          uiLanguage :
                          CultureInfo.CurrentUICulture;
        }

        static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            DumpException(e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            if (e.ExceptionObject is Exception) {
                DumpException((Exception)e.ExceptionObject);
            }
        }

        static string AssemblyPath(Assembly assembly) {
            return new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
        }

        /// <summary>
        /// Returns the directory containing the executing assembly.
        /// </summary>
        static string ExecutingDirectory() {
            return Path.GetDirectoryName(AssemblyPath(Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// XORs the hash of the exception type's short name with the hash of its stack trace, so
        /// the same exception type thrown along the same call path gives the same ID.
        /// </summary>
        static int GetBucketID(Exception e) {
            int ret = e.GetType().Name.GetHashCode();
            ret = ret ^ e.StackTrace.GetHashCode();

            return ret;
        }

        public static void SendLog() {
            SendReport(false, 0);
        }

        static void DumpException(Exception e) {
            _logException(e);
            SendReport(true, GetBucketID(e));
        }

        /// <summary>
        /// The calling thread blocks until the reporter process exits, so an unhandled-exception
        /// handler returns only after the reporter has finished.
        /// </summary>
        static void SendReport(bool createMinidump, int bucketID) {

            var file = _getLogFile();

            dynamic message = new ElasticObject();
            message.processID = Process.GetCurrentProcess().Id;
            message.threadID = AppDomain.GetCurrentThreadId();
            message.bucketID = bucketID;

            message.appName = _appName;
            message.appVersion = _appVersion;

            message.logFile = file;

            message.createMinidump = createMinidump;
            message.uiLanguageId = _uiLanguage.LCID;

            // The library's overloaded > operator turns the dynamic message into XML text, which
            // is then written to the reporter's standard input.
            string dumpStr = (message > FormatType.Xml).ToString();

            Process p = new Process();
            p.StartInfo.FileName = _sendReportExe;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.Start();
            p.StandardInput.WriteLine(dumpStr + '\x1a');
            p.WaitForExit();
            p.Dispose();
        }

    }
}
