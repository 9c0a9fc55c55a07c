// Stand-in for the error report web service: starts ErrorReportServer (see there).
using System;
using System.Threading;

namespace ErrorReportService
{
    public static class Program
    {
        /// <summary>
        /// ErrorReportService.exe PORT FOLDER — serves on http://127.0.0.1:PORT/ until ended (Ctrl+C).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ErrorReportService.exe PORT FOLDER");
                return 2;
            }

            using (ErrorReportServer server = new ErrorReportServer(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("Error report service on http://127.0.0.1:{0}/, storing into {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
