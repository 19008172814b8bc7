// Stand-in for the PathologicalGames pooling library: the instances of one prefab in a spawn pool.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public sealed class PrefabPool
    {
        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
            prefabName = prefab ? prefab.name : "";
        }

        internal PrefabPool(string prefabName) => this.prefabName = prefabName;

        public Transform prefab { get; internal set; }
        public string prefabName { get; }

        /// <summary>Instances in use, in spawn order.</summary>
        public List<Transform> spawned { get; } = new List<Transform>();
        /// <summary>Inactive instances waiting for reuse.</summary>
        public List<Transform> despawned { get; } = new List<Transform>();
    }
}
