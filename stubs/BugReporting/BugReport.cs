// Stand-in for Unity Cloud Diagnostics' bug report (Unity.Cloud.BugReporting): what a report holds.
using System.Collections.Generic;

namespace Unity.Cloud.BugReporting
{
    public class BugReport
    {
        public string ProjectIdentifier;
        public string Summary;
        public List<BugReportNamedValue> DeviceMetadata = new List<BugReportNamedValue>();
        public List<BugReportNamedValue> Dimensions = new List<BugReportNamedValue>();
        public List<BugReportNamedValue> Fields = new List<BugReportNamedValue>();
        public List<BugReportAttachment> Attachments = new List<BugReportAttachment>();
    }
}
