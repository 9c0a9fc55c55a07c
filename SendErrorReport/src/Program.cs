using System;
using System.Threading;
using System.Windows.Threading;

namespace SendErrorReport
{
    public static class Program
    {
        /// <summary>
        /// Reads the request from standard input (see ReporterState), uploads the log file and the
        /// minidump, if one was made, and prints the progress and then the report id or the error.
        /// Exits with 0 when the report was sent.
        /// </summary>
        [STAThread]
        public static int Main()
        {
            ReporterState state = new ReporterState();
            Thread.CurrentThread.CurrentUICulture = state.DesiredLanguage;

            Attachment log = new Attachment(state.LogFile, "log");
            ReportSender sender = state.MinidumpCreated ?
                                  new ReportSender(state.AppName, state.AppVersion, state.BucketID, state.ThreadID, log, new Attachment(state.DumpFile, "minidump")) :
                                  new ReportSender(state.AppName, state.AppVersion, state.BucketID, state.ThreadID, log);

            int exitCode = 1;
            // The events arrive on this thread, which runs its dispatcher until one of the last two ends it.
            sender.ProgressChanged += progress => Console.WriteLine("Sending error report: {0:0}%", progress * 100);
            sender.Complete += reportId =>
                                   {
                                       Console.WriteLine("Error report {0} sent.", reportId);
                                       exitCode = 0;
                                       Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                                   };
            sender.Error += ex =>
                                {
                                    Console.Error.WriteLine("Sending the error report failed: " + ex.Message);
                                    Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                                };
            sender.Run();
            Dispatcher.Run();
            return exitCode;
        }
    }
}
