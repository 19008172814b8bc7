// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are builder callbacks registered by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static bool s_Loading;
        static string s_PendingLoad;

        public static int sceneCountInBuildSettings => s_Builders.Count;

        public static string loadedSceneName { get; private set; } = "";

        // Adds a scene to the build settings; registering a name again replaces its builder.
        public static void Register(string sceneName, Action build) => s_Builders[sceneName] = build;

        // Inside a frame (or a scene builder) the load happens at the end of that frame (or build);
        // outside one it happens at once.
        public static void LoadScene(string sceneName)
        {
            s_PendingLoad = sceneName;
            if (!EngineLoop.InFrame && !s_Loading)
                LoadPending();
        }

        // Loads the pending scene, then any scene its builder asked for, in turn; between loads
        // afterLoad runs (the frame loop flushes its Destroy queue there).
        internal static void LoadPending(Action afterLoad = null)
        {
            while (s_PendingLoad != null)
            {
                string next = s_PendingLoad;
                s_PendingLoad = null;
                Load(next);
                afterLoad?.Invoke();
            }
        }

        // Destroys every scene root that is neither DontDestroyOnLoad nor a prefab asset, then builds.
        static void Load(string sceneName)
        {
            s_Loading = true;
            try
            {
                // The engine runs the singleton library's start-up hook before the first scene loads.
                if (loadedSceneName.Length == 0)
                    yaSingleton.BaseSingleton.MakeAll();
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
            s_Builders.Clear();
            s_Loading = false;
            s_PendingLoad = null;
            loadedSceneName = "";
        }
    }
}
