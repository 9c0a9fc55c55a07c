using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SendErrorReport.ErrorReportingService
{
    /// <summary>
    /// The error report service's SOAP 1.1 contract. A report is created first; then each
    /// attachment is announced with BeginAttachment and its bytes follow in UploadAttachmentData
    /// calls, which carry no report id: they belong to the attachment begun last.
    /// </summary>
    [ServiceContract(Namespace = SubmitErrorReportSoapClient.Namespace)]
    public interface SubmitErrorReportSoap
    {
        /// <summary>
        /// Returns the new report's id. The last two strings are always sent empty.
        /// </summary>
        [OperationContract]
        int CreateErrorReport(string appName, string appVersion, int bucketID, int threadID, string unknownString5, string unknownString6);

        [OperationContract]
        void BeginAttachment(int reportID, string name, int length);

        [OperationContract]
        void UploadAttachmentData(byte[] data);
    }

    public partial class SubmitErrorReportSoapClient : ClientBase<SubmitErrorReportSoap>, SubmitErrorReportSoap
    {
        public const string Namespace = "urn:ErrorReportStore";

        /// <summary>
        /// Takes binding and address from the endpoint of this name in the program's .config.
        /// </summary>
        public SubmitErrorReportSoapClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public int CreateErrorReport(string appName, string appVersion, int bucketID, int threadID, string unknownString5, string unknownString6)
        {
            return base.Channel.CreateErrorReport(appName, appVersion, bucketID, threadID, unknownString5, unknownString6);
        }

        public void BeginAttachment(int reportID, string name, int length)
        {
            base.Channel.BeginAttachment(reportID, name, length);
        }

        public void UploadAttachmentData(byte[] data)
        {
            base.Channel.UploadAttachmentData(data);
        }
    }
}
