// Stand-in for the yaSingleton library: the non-generic base of singleton assets, with coroutines on a shared runner.
using System.Collections;
using UnityEngine;

namespace yaSingleton
{
    public abstract class BaseSingleton : ScriptableObject
    {
        /// <summary>Runs once, when Instance is first made.</summary>
        protected virtual void Initialize() { }

        internal void InitializeOnce() => Initialize();

        /// <summary>Makes this asset its type's Instance, if none is made yet.</summary>
        internal abstract void MakeInstance();

        /// <summary>Makes every singleton asset registered with Resources, as the library does before the first scene loads.</summary>
        internal static void MakeAll()
        {
            foreach (BaseSingleton asset in Resources.LoadAll<BaseSingleton>(""))
                asset.MakeInstance();
        }

        protected Coroutine StartCoroutine(IEnumerator routine) => SingletonUpdater.Runner.StartCoroutine(routine);

        protected void StopCoroutine(Coroutine routine) => SingletonUpdater.Runner.StopCoroutine(routine);

        /// <summary>Stops the coroutines of every singleton, since they share one runner.</summary>
        protected void StopAllCoroutines() => SingletonUpdater.Runner.StopAllCoroutines();
    }
}
