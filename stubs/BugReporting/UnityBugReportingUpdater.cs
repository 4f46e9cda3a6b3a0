// Stand-in for Unity Cloud Diagnostics' updater (Unity.Cloud.BugReporting.Plugin): a one-step coroutine that runs
// the client's waiting callbacks.
using System.Collections;

namespace Unity.Cloud.BugReporting.Plugin
{
    public class UnityBugReportingUpdater : IEnumerator
    {
        int m_Index;

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            if (m_Index++ > 0)
                return false;
            if (UnityBugReporting.CurrentClient != null)
                UnityBugReporting.CurrentClient.Update();
            return true;
        }

        public void Reset()
        {
            m_Index = 0;
        }
    }
}
