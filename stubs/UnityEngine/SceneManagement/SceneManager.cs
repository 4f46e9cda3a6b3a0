// Stand-in for UnityEngine.SceneManagement: scenes are built by code the launcher registers (SceneManager.Register);
// LoadScene destroys the objects of the scene before (but those kept by DontDestroyOnLoad) and builds the new one.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string m_Name;
        internal int m_Handle;

        public string name { get { return m_Name; } }
        public bool IsValid() { return m_Handle != 0; }
    }

    public static class SceneManager
    {
        static Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static List<string> s_Order = new List<string>();
        internal static Scene s_ActiveScene;
        static string s_Pending;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // The launcher registers how each scene is built (the objects and components the scene holds).
        public static void Register(string sceneName, Action build)
        {
            if (!s_Order.Contains(sceneName)) s_Order.Add(sceneName);
            s_Builders[sceneName] = build;
        }

        public static Scene GetActiveScene() { return s_ActiveScene; }


        // In a frame the load happens at its end, as in the engine; outside a frame at once.
        public static void LoadScene(string sceneName)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_Pending = sceneName;
            if (!Engine.InFrame) LoadPending();
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(s_Order[sceneBuildIndex]); }

        internal static void LoadPending()
        {
            if (s_Pending == null) return;
            string sceneName = s_Pending;
            s_Pending = null;
            foreach (GameObject go in Engine.RootObjects())
                if (!go.m_DontDestroyOnLoad) Engine.DestroyNow(go);
            Scene scene = new Scene();
            scene.m_Name = sceneName;
            scene.m_Handle = ++s_NextHandle;
            s_ActiveScene = scene;
            s_Builders[sceneName]();
            if (sceneLoaded != null) sceneLoaded(scene, LoadSceneMode.Single);
        }
    }
}
