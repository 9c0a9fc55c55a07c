using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using ErrorReportService;
using SendErrorReport.ErrorReportingService;
using Xunit;

namespace Tests.SendErrorReport
{
    public class ReportServiceTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system choose an unused port. The probe is stopped so that the
            // server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void CreatesAReportAndUploadsAnAttachmentWhole()
        {
            int port = FreePort();
            string folder = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
            byte[] log = new byte[10000];
            new Random(5).NextBytes(log);

            using (ErrorReportServer server = new ErrorReportServer(port, folder))
            {
                server.Start();
                // The program's endpoint (tests/App.config), moved to this test's port.
                SubmitErrorReportSoapClient service = new SubmitErrorReportSoapClient("SubmitErrorReportSoap");
                service.Endpoint.Address = new EndpointAddress("http://127.0.0.1:" + port + "/");

                // The bucket ID of -99 is read back from report.xml below.
                int reportID = service.CreateErrorReport("ValsaLix", "2.1.0.0", -99, 17, "", "");
                service.BeginAttachment(reportID, "log", log.Length);
                // In chunks as ReportSender sends them: 4096, 4096, 1808.
                for (int offset = 0; offset < log.Length; offset += 4096)
                    service.UploadAttachmentData(log.Skip(offset).Take(4096).ToArray());
                service.Close();

                string reportFolder = Path.Combine(folder, reportID.ToString());
                // The three chunks must add up to the whole 10000-byte log, in order.
                Assert.Equal(log, File.ReadAllBytes(Path.Combine(reportFolder, "log")));
                XElement report = XElement.Load(Path.Combine(reportFolder, "report.xml"));
                Assert.Equal("ValsaLix", (string)report.Element("appName"));
                Assert.Equal(-99, (int)report.Element("bucketID"));
            }
            // Deleted only after the server has been disposed at the end of the using block.
            Directory.Delete(folder, true);
        }
    }
}
