// Stand-in for the PathologicalGames pooling library: marks a scene-placed object as an instance of a pool.
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>On Start the object joins pool poolName as a spawned instance of prefabName, without OnSpawned.</summary>
    public sealed class PreRuntimePoolItem : MonoBehaviour
    {
        public string poolName = "";
        public string prefabName = "";
        public bool despawnOnStart;
        public bool doNotReparent;

        void Start()
        {
            if (!PoolManager.Pools.TryGetValue(poolName, out SpawnPool pool))
            {
                Debug.LogError("PreRuntimePoolItem on " + name + ": no pool named '" + poolName + "'");
                return;
            }
            pool.Add(transform, prefabName, despawnOnStart, !doNotReparent);
        }
    }
}
