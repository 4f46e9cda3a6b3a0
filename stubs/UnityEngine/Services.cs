// Stand-in for the engine's network services: WWW (no network: every request fails at once, error set,
// no text), RemoteSettings (no remote values ever arrive), Analytics (nothing is sent), AssetBundle requests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        string m_Url;

        public WWW(string url) { m_Url = url; }

        public string url { get { return m_Url; } }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return "Cannot connect to destination host"; } }
        // No answer arrives: a failed request has no text, so it never equals a key, an empty one included.
        public string text { get { return null; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Texture2D texture { get { return new Texture2D(2, 2); } }
        public override bool keepWaiting { get { return false; } }

        public void Dispose() { }
    }

    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        // No network: no update ever arrives, so Updated is never raised.
        public static event UpdatedEventHandler Updated
        {
            add { }
            remove { }
        }

        public static void ForceUpdate() { }

        public static bool GetBool(string key) { return false; }
        public static bool GetBool(string key, bool defaultValue) { return defaultValue; }
        public static float GetFloat(string key) { return 0f; }
        public static float GetFloat(string key, float defaultValue) { return defaultValue; }
        public static int GetInt(string key) { return 0; }
        public static int GetInt(string key, int defaultValue) { return defaultValue; }
        public static string GetString(string key) { return ""; }
        public static string GetString(string key, string defaultValue) { return defaultValue; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
