// Stand-in for the video hosting service that ValsaLix's ICPWinYoutubeUpload uploads recordings
// to. Listens on http://127.0.0.1:PORT/ only.
//   POST /videos        form fields title, description, keywords, fileName (urlencoded, UTF-8):
//                       creates a video and answers its id (text).
//   PUT  /videos/<id>   the file's bytes: stores them and answers the id.
// Storage: FOLDER/<id>/video.xml holds the metadata (and, once received, the size),
// FOLDER/<id>/<fileName> the video file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace VideoUploadService
{
    public sealed class VideoUploadServer : IDisposable
    {
        private static readonly string[] Fields = { "title", "description", "keywords", "fileName" };

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private Thread thread;
        private int lastVideoID;

        public VideoUploadServer(int port, string folder)
        {
            this.folder = folder;
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Directory.CreateDirectory(folder);
            // Ids go on from the videos already in the folder.
            this.lastVideoID = Directory.GetDirectories(folder)
                                        .Select(d => { int id; return int.TryParse(Path.GetFileName(d), out id) ? id : 0; })
                                        .DefaultIfEmpty(0).Max();
        }

        public void Start()
        {
            this.listener.Start();
            this.thread = new Thread(this.Serve) { IsBackground = true };
            this.thread.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;     // the listener was closed
                }
                this.Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            string answer;
            try
            {
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                if (path[0] != "videos" || path.Length > 2)
                    throw new HttpError(404, "No such resource");
                if (path.Length == 1 && context.Request.HttpMethod == "POST")
                {
                    answer = this.Create(context.Request);
                    status = 201;
                }
                else if (path.Length == 2 && context.Request.HttpMethod == "PUT")
                {
                    answer = this.Store(path[1], context.Request);
                    status = 200;
                }
                else
                {
                    throw new HttpError(405, "Method not allowed");
                }
            }
            catch (HttpError ex)
            {
                status = ex.Status;
                answer = ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                answer = ex.Message;
            }

            try
            {
                byte[] bytes = new UTF8Encoding(false).GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away (an aborted upload).
            }
        }

        /// <summary>
        /// Makes a video's folder and metadata; returns its id.
        /// </summary>
        private string Create(HttpListenerRequest request)
        {
            string form;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = reader.ReadToEnd();
            Dictionary<string, string> values = ParseForm(form);
            foreach (string field in Fields)
            {
                if (!values.ContainsKey(field))
                    throw new HttpError(400, "Missing " + field);
            }
            if (values["title"].Length == 0)
                throw new HttpError(400, "Empty title");
            if (Path.GetFileName(values["fileName"]).Length == 0)
                throw new HttpError(400, "Empty file name");

            int videoID = Interlocked.Increment(ref this.lastVideoID);
            string videoFolder = Path.Combine(this.folder, videoID.ToString(CultureInfo.InvariantCulture));
            Directory.CreateDirectory(videoFolder);
            new XElement("video", Fields.Select(f => new XElement(f, values[f])))
                .Save(Path.Combine(videoFolder, "video.xml"));
            Console.WriteLine("Video {0} created: {1}", videoID, values["title"]);
            return videoID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores the request body as the video's file; returns the id.
        /// </summary>
        private string Store(string id, HttpListenerRequest request)
        {
            string videoFolder = Path.Combine(this.folder, id);
            int number;
            if (!int.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out number) || !Directory.Exists(videoFolder))
                throw new HttpError(404, "No video " + id);
            string metadataFile = Path.Combine(videoFolder, "video.xml");
            XElement metadata = XElement.Load(metadataFile);
            // Only the file name part, so the file stays inside its video's folder.
            string target = Path.Combine(videoFolder, Path.GetFileName((string)metadata.Element("fileName")));
            string partial = target + ".part";
            long received;
            try
            {
                using (FileStream file = new FileStream(partial, FileMode.Create))
                {
                    request.InputStream.CopyTo(file);
                    received = file.Length;
                }
                if (request.ContentLength64 >= 0 && received != request.ContentLength64)
                    throw new HttpError(400, "Incomplete upload");
            }
            catch (Exception)
            {
                // An aborted or short upload leaves nothing behind.
                File.Delete(partial);
                throw;
            }
            if (File.Exists(target))
                File.Delete(target);
            File.Move(partial, target);
            metadata.SetElementValue("size", received);
            metadata.Save(metadataFile);
            Console.WriteLine("Video {0} stored: {1} bytes", id, received);
            return id;
        }

        private static Dictionary<string, string> ParseForm(string form)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                values[Decode(name)] = Decode(value);
            }
            return values;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private sealed class HttpError : Exception
        {
            public HttpError(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; private set; }
        }
    }
}
