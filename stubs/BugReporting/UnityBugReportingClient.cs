// Stand-in for Unity Cloud Diagnostics' client (Unity.Cloud.BugReporting.Plugin). It has no project and no
// network: sending a report sends nothing and answers failure.
using System;
using System.Collections.Generic;

namespace Unity.Cloud.BugReporting.Plugin
{
    public class UnityBugReportingClient
    {
        Queue<Action> m_Pending = new Queue<Action>();

        // callbacks run on the main thread, through UnityBugReportingUpdater
        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<BugReportScreenshot> callback)
        {
            BugReportScreenshot s = new BugReportScreenshot();
            s.Width = maximumWidth;
            s.Height = maximumHeight;
            m_Pending.Enqueue(() => callback(s));
        }

        public void CreateBugReport(Action<BugReport> callback)
        {
            BugReport report = new BugReport();
            report.ProjectIdentifier = string.Empty;
            report.DeviceMetadata.Add(new BugReportNamedValue("Platform", Environment.OSVersion.Platform.ToString()));
            report.DeviceMetadata.Add(new BugReportNamedValue("Version", Environment.OSVersion.Version.ToString()));
            m_Pending.Enqueue(() => callback(report));
        }

        public void SendBugReport(BugReport report, Action<bool, BugReport> callback)
        {
            // Always answers false and sends nothing. The public client uploads the report.
            m_Pending.Enqueue(() => callback(false, report));
        }

        public void Update()
        {
            while (m_Pending.Count > 0)
            {
                m_Pending.Dequeue()();
            }
        }
    }
}
