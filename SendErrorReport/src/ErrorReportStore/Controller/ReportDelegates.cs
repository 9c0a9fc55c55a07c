using System;

namespace ErrorReportStore.Controller
{
    /// <summary>
    /// progress runs from 0 to 1 over all attachments of a report.
    /// </summary>
    public delegate void ReportProgressDelegate(double progress);

    public delegate void ReportCompleteDelegate(int reportId);

    public delegate void ReportExceptionThrown(Exception ex);
}
