// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are builder callbacks registered by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static bool s_Loading;
        internal static string PendingLoad;

        public static int sceneCountInBuildSettings => s_Names.Count;

        public static string loadedSceneName { get; private set; } = "";

        // Adds a scene to the build settings (in order); registering a name again replaces its builder.
        public static void Register(string sceneName, Action build)
        {
            if (!s_Builders.ContainsKey(sceneName))
                s_Names.Add(sceneName);
            s_Builders[sceneName] = build;
        }

        // Inside a frame the load happens at the end of that frame; outside one it happens at once.
        public static void LoadScene(string sceneName)
        {
            if (EngineLoop.InFrame || s_Loading)
            {
                PendingLoad = sceneName;
                return;
            }
            Load(sceneName);
            while (PendingLoad != null)
            {
                string next = PendingLoad;
                PendingLoad = null;
                Load(next);
            }
        }

        // Destroys every scene root that is neither DontDestroyOnLoad nor a prefab asset, then builds.
        internal static void Load(string sceneName)
        {
            s_Loading = true;
            try
            {
                foreach (GameObject go in EngineLoop.GameObjects.ToArray())
                    if (!go.IsDestroyed && go.transform.parent == null && !go.DontDestroy && !go.IsAssetRoot)
                        EngineLoop.DestroyNow(go);
                loadedSceneName = sceneName;
                if (s_Builders.TryGetValue(sceneName, out Action build))
                    build?.Invoke();
                else
                    Debug.LogWarning("Scene '" + sceneName + "' is not registered; loading an empty scene.");
            }
            finally
            {
                s_Loading = false;
            }
        }

        internal static void ResetState()
        {
            s_Names.Clear();
            s_Builders.Clear();
            s_Loading = false;
            PendingLoad = null;
            loadedSceneName = "";
        }
    }
}
