// Stand-in for Unity Cloud Diagnostics' UnityBugReporting (Unity.Cloud.BugReporting.Plugin): the client that
// makes reports.
namespace Unity.Cloud.BugReporting.Plugin
{
    public static class UnityBugReporting
    {
        public static UnityBugReportingClient CurrentClient { get; private set; }

        public static void Configure()
        {
            CurrentClient = new UnityBugReportingClient();
        }
    }
}
