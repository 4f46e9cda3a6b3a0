// Stand-in for Unity Cloud Diagnostics' screenshot (Unity.Cloud.BugReporting): its size; headless nothing is drawn.
namespace Unity.Cloud.BugReporting
{
    public class BugReportScreenshot
    {
        public int Width;
        public int Height;
    }
}
