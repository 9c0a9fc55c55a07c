// Stand-in for the error report web service (SOAP 1.1, contract SubmitErrorReportSoap) that
// SendErrorReport uploads crash reports to. Listens on http://127.0.0.1:PORT/ only.
// Storage: FOLDER/<report id>/report.xml holds the report's fields, FOLDER/<report id>/<name> the
// bytes of each attachment.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ErrorReportService
{
    public sealed class ErrorReportServer : IDisposable
    {
        private const string ServiceNamespace = "urn:ErrorReportStore";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = ServiceNamespace;

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private Thread thread;
        private int lastReportID;
        // UploadAttachmentData names no report: its bytes go to the attachment begun last.
        private string currentAttachment;

        public ErrorReportServer(int port, string folder)
        {
            this.folder = folder;
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Directory.CreateDirectory(folder);
            // Ids go on from the reports already in the folder.
            this.lastReportID = Directory.GetDirectories(folder)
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
            XElement body;
            int status = 200;
            try
            {
                XElement request = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                body = new XElement(Ns + (request.Name.LocalName + "Response"), this.Dispatch(request));
            }
            catch (Exception ex)
            {
                status = 500;
                body = new XElement(Soap + "Fault",
                                    new XElement("faultcode", "soap:Server"),
                                    new XElement("faultstring", ex.Message));
            }

            XDocument response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)));
            byte[] bytes = new UTF8Encoding(false).GetBytes(response.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Carries out one operation; returns the content of its response element.
        /// </summary>
        private object Dispatch(XElement request)
        {
            switch (request.Name.LocalName)
            {
                case "CreateErrorReport":
                    int reportID = ++this.lastReportID;
                    string reportFolder = Path.Combine(this.folder, reportID.ToString(CultureInfo.InvariantCulture));
                    Directory.CreateDirectory(reportFolder);
                    new XElement("report", request.Elements().Select(e => new XElement(e.Name.LocalName, e.Value)))
                        .Save(Path.Combine(reportFolder, "report.xml"));
                    Console.WriteLine("Report {0} created: {1} {2}", reportID, Field(request, "appName"), Field(request, "appVersion"));
                    return new XElement(Ns + "CreateErrorReportResult", reportID);

                case "BeginAttachment":
                    string target = Path.Combine(this.folder, Field(request, "reportID"));
                    if (!Directory.Exists(target))
                        throw new ArgumentException("No report " + Field(request, "reportID"));
                    // Only the file name part, so an attachment stays inside its report's folder.
                    this.currentAttachment = Path.Combine(target, Path.GetFileName(Field(request, "name")));
                    File.WriteAllBytes(this.currentAttachment, new byte[0]);
                    Console.WriteLine("Attachment {0}: {1} bytes announced", this.currentAttachment, Field(request, "length"));
                    return null;

                case "UploadAttachmentData":
                    if (this.currentAttachment == null)
                        throw new InvalidOperationException("No attachment begun");
                    byte[] data = Convert.FromBase64String(Field(request, "data"));
                    using (FileStream stream = new FileStream(this.currentAttachment, FileMode.Append))
                        stream.Write(data, 0, data.Length);
                    Console.WriteLine("Attachment {0}: {1} bytes received", this.currentAttachment, data.Length);
                    return null;

                default:
                    throw new NotSupportedException("Unknown operation " + request.Name.LocalName);
            }
        }

        private static string Field(XElement request, string name)
        {
            XElement field = request.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            if (field == null)
                throw new ArgumentException("Missing " + name);
            return field.Value;
        }
    }
}
