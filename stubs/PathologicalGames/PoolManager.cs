// Stand-in for the PathologicalGames pooling library: the registry of named spawn pools.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();

        static PoolManager()
        {
            EngineLoop.Resetting += Pools.Clear;
        }
    }

    /// <summary>Pools by name; the indexer throws KeyNotFoundException for a pool that is not registered.</summary>
    public sealed class SpawnPoolsDict : Dictionary<string, SpawnPool>
    {
        internal void Add(SpawnPool pool)
        {
            if (ContainsKey(pool.poolName))
            {
                Debug.LogError("A pool named '" + pool.poolName + "' already exists");
                return;
            }
            this[pool.poolName] = pool;
        }

        internal void Remove(SpawnPool pool)
        {
            if (TryGetValue(pool.poolName, out SpawnPool registered) && ReferenceEquals(registered, pool))
                Remove(pool.poolName);
        }
    }
}
