// Stand-in for Unity Cloud Diagnostics' attachment (Unity.Cloud.BugReporting): a file added to a report.
namespace Unity.Cloud.BugReporting
{
    public struct BugReportAttachment
    {
        public string Name;
        public string FileName;
        public string ContentType;
        public byte[] Data;

        public BugReportAttachment(string name, string fileName, string contentType, byte[] data)
        {
            Name = name;
            FileName = fileName;
            ContentType = contentType;
            Data = data;
        }
    }
}
