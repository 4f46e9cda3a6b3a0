// Stand-in for Unity Cloud Diagnostics' named value (Unity.Cloud.BugReporting).
namespace Unity.Cloud.BugReporting
{
    public struct BugReportNamedValue
    {
        public string Name;
        public string Value;

        public BugReportNamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
