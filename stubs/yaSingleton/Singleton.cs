// Stand-in for the yaSingleton library: a ScriptableObject singleton made before the first scene load or on first use, initialized once.
using UnityEngine;

namespace yaSingleton
{
    public abstract class Singleton<T> : BaseSingleton where T : Singleton<T>
    {
        static T instance;

        static Singleton()
        {
            EngineLoop.Resetting += () => instance = null;
        }

        /// <summary>The first asset of type T registered with Resources, else a fresh instance; Initialize runs once.</summary>
        public static T Instance
        {
            get
            {
                if (ReferenceEquals(instance, null))
                {
                    T[] assets = Resources.LoadAll<T>("");
                    instance = assets.Length > 0 ? assets[0] : ScriptableObject.CreateInstance<T>();
                    instance.InitializeOnce();
                }
                return instance;
            }
        }

        internal override void MakeInstance() => _ = Instance;
    }
}
