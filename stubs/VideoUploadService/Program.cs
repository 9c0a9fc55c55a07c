// Stand-in for the video hosting service: starts VideoUploadServer (see there).
using System;
using System.Threading;

namespace VideoUploadService
{
    public static class Program
    {
        /// <summary>
        /// VideoUploadService.exe PORT FOLDER — takes uploads at http://127.0.0.1:PORT/videos until ended (Ctrl+C).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: VideoUploadService.exe PORT FOLDER");
                return 2;
            }

            using (VideoUploadServer server = new VideoUploadServer(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("Video upload service on http://127.0.0.1:{0}/videos, storing into {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
