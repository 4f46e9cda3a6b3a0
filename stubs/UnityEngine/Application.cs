// Stand-in for UnityEngine.Application: the program's version and folders; Quit ends the run at the end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static bool s_QuitRequested;
        internal static bool s_QuitCancelled;

        public static string version { get { return "1.0"; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }

        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            s_QuitRequested = true;
        }

        // Called from OnApplicationQuit: the run goes on.
        public static void CancelQuit()
        {
            s_QuitCancelled = true;
        }
    }
}
