/*
 * Uploads an error report and its attached files to a SOAP service on a background thread, and
 * raises progress, completion and error events on the thread that built the sender. The
 * constructor captures that thread's dispatcher and creates the worker thread, and Run starts it.
 * The worker sums the file sizes, creates a report on the service to get its ID, then streams each
 * attachment in chunks of up to 4096 bytes. A shared byte counter drives progress as a fraction of
 * the total. Any exception aborts the client and goes to Error instead of Complete.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using ErrorReportStore.Controller;
using SendErrorReport.ErrorReportingService;

namespace SendErrorReport
{
    /// <summary>
    /// Pairs the path of a file on disk, which is read, with the name it is uploaded under.
    /// </summary>
    public class Attachment
    {
        public string SourceFile { get; private set; }
        public string Name { get; private set; }

        public Attachment(string sourceFile, string name)
        {
            this.SourceFile = sourceFile;
            this.Name = name;
        }
    }

    public class ReportSender
    {
        private Dispatcher dispatcher;
        private Thread workerThread;
        /// <summary>
        /// Both counters are written only by the worker thread, and totalBytes is the denominator
        /// for every progress value.
        /// </summary>
        private long totalBytes;
        private long totalBytesSent;

        public event ReportProgressDelegate ProgressChanged;
        public event ReportCompleteDelegate Complete;
        public event ReportExceptionThrown Error;

        private readonly uint threadID;
        private readonly int bucketID;
        private readonly string appName;
        private readonly string appVersion;
        private readonly Attachment[] attachments;

        public ReportSender(string appName, string appVersion, int bucketID, uint threadID, params Attachment[] attachments)
        {
            this.appName = appName;
            this.appVersion = appVersion;
            this.bucketID = bucketID;
            this.threadID = threadID;
            this.attachments = attachments;
            // Events are marshalled to this dispatcher, so construct the sender on a thread whose
            // dispatcher is running, because Invoke blocks the worker until handlers finish.
            this.dispatcher = Dispatcher.CurrentDispatcher;

            // Created but not started here; a Thread cannot be started twice, so Run works once
            // per instance.
            this.workerThread = new Thread(this.InternalThread);
        }

        public void Run()
        {
            this.workerThread.Start();
        }

        private void OnProgressChanged(double progress)
        {
            // Copying the event to a local stops it turning null between the check and the call.
            this.dispatcher.Invoke((Action)(() =>
                                                 {
                                                     ReportProgressDelegate progressChanged = this.ProgressChanged;
                                                     if (progressChanged != null)
                                                         progressChanged(progress);
                                                 }));
        }

        private void OnComplete(int reportId)
        {
            this.dispatcher.Invoke((Action)(() =>
                                                 {
                                                     ReportCompleteDelegate complete = this.Complete;
                                                     if (complete != null)
                                                         complete(reportId);
                                                 }));
        }

        private void OnError(Exception ex)
        {
            this.dispatcher.Invoke((Action)(() =>
                                                 {
                                                     ReportExceptionThrown error = this.Error;
                                                     if (error != null)
                                                         error(ex);
                                                 }));
        }

        /// <summary>
        /// Opens the file only to read its length, so a missing file throws here before any upload
        /// begins.
        /// </summary>
        private static long GetFileSize(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            long size = fs.Length;
            fs.Close();
            return size;
        }

        private void InternalThread()
        {
            SubmitErrorReportSoapClient service = null;
            try
            {
                // Inside the try, so a missing or locked attachment is reported through Error.
                //Calculate total bytes to send
                this.totalBytes = this.attachments.Sum(x => GetFileSize(x.SourceFile));
                this.totalBytesSent = 0;

                service = new SubmitErrorReportSoapClient("SubmitErrorReportSoap");
                // The thread ID is cast to int, so under default unchecked arithmetic a value
                // above int.MaxValue arrives as a negative number.
                int reportID = service.CreateErrorReport(this.appName,
                                              this.appVersion,
                                              this.bucketID,
                                              (int)this.threadID,
                                              "",
                                              "");

                foreach(var attachment in this.attachments)
                {
                    this.SendAttachment(service, reportID, attachment.Name, attachment.SourceFile);
                }
                // Reached only after every attachment is sent, so Complete is raised after the
                // client is closed.
                service.Close();

                OnComplete(reportID);
            }
            catch(Exception ex)
            {
                // The service is still null if the failure happened while summing file sizes,
                // before the client was created.
                if (service != null)
                    service.Abort();
                OnError(ex);
            }
        }

        private void SendAttachment(SubmitErrorReportSoapClient service, int reportID, string name, string filename)
        {
            using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                //Begin attachment operation
                service.BeginAttachment(reportID, name, (int)stream.Length);

                //Send data
                byte[] buffer = new byte[4096];
                // An empty file never enters the loop, so a zero total cannot reach the progress
                // division.
                while (stream.Position < stream.Length)
                {
                    int bytesRead = stream.Read(buffer, 0, buffer.Length);
                    byte[] txbuffer;
                    // A short final chunk is copied to an exact-size array so only the bytes read
                    // are sent; a 10000-byte file goes as 4096, 4096 and then 1808 bytes.
                    if(bytesRead < buffer.Length)
                    {
                        txbuffer = new byte[bytesRead];
                        Array.Copy(buffer, txbuffer, bytesRead);
                    }
                    else
                    {
                        txbuffer = buffer;
                    }

                    service.UploadAttachmentData(txbuffer);
                    this.totalBytesSent += bytesRead;
                    // Progress spans all attachments; with a 10000-byte total the first chunk
                    // reports 4096 / 10000 = 0.4096.
                    this.OnProgressChanged((double)this.totalBytesSent / (double)this.totalBytes);
                }
            }
        }
    }
}
