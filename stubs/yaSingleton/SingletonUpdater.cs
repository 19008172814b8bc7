// Stand-in for the yaSingleton library: the hidden object that runs every singleton's coroutines.
using UnityEngine;

namespace yaSingleton
{
    internal sealed class SingletonUpdater : MonoBehaviour
    {
        static SingletonUpdater runner;

        static SingletonUpdater()
        {
            EngineLoop.Resetting += () => runner = null;
        }

        /// <summary>One DontDestroyOnLoad runner shared by all singletons, made on first use.</summary>
        internal static SingletonUpdater Runner
        {
            get
            {
                if (!runner)
                {
                    var go = new GameObject("Singleton Updater");
                    DontDestroyOnLoad(go);
                    runner = go.AddComponent<SingletonUpdater>();
                }
                return runner;
            }
        }
    }
}
