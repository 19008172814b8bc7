// Stand-in for the PathologicalGames pooling library: a named pool that spawns, reuses and despawns instances.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>
    /// Registers itself in PoolManager.Pools on Awake under poolName (default: the GameObject name
    /// without a trailing "Pool"). Enumerating it yields the instances currently spawned.
    /// </summary>
    public class SpawnPool : MonoBehaviour, IEnumerable<Transform>
    {
        public string poolName = "";
        public bool dontDestroyOnLoad;

        [NonSerialized] readonly List<PrefabPool> prefabPools = new List<PrefabPool>();
        [NonSerialized] readonly List<Transform> spawnedAll = new List<Transform>();
        // Bumped on each spawn and despawn so a delayed despawn can tell the instance has moved on.
        [NonSerialized] readonly Dictionary<Transform, int> lives = new Dictionary<Transform, int>(ReferenceEqualityComparer.Instance);

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName))
                poolName = name.EndsWith("Pool") ? name.Substring(0, name.Length - 4) : name;
            if (dontDestroyOnLoad)
                DontDestroyOnLoad(gameObject);
            PoolManager.Pools.Add(this);
        }

        void OnDestroy() => PoolManager.Pools.Remove(this);

        #region Spawn
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) => Spawn(prefab, pos, rot, null);

        public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot) => Spawn(prefab.transform, pos, rot, null);

        public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot, Transform parent) => Spawn(prefab.transform, pos, rot, parent);

        /// <summary>Spawns under parent (default: the pool) keeping the prefab's local position, rotation and scale.</summary>
        public Transform Spawn(Transform prefab, Transform parent)
        {
            parent = parent ? parent : transform;
            Transform inst = Reuse(prefab) ?? Track(prefab, Instantiate(prefab, parent));
            inst.SetParent(parent, false);
            inst.localPosition = prefab.localPosition;
            inst.localRotation = prefab.localRotation;
            inst.localScale = prefab.localScale;
            return Activate(inst);
        }

        /// <summary>Reuses a despawned instance of prefab or makes a new one, places it under parent
        /// (default: the pool), activates it and broadcasts OnSpawned before returning it.</summary>
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            parent = parent ? parent : transform;
            Transform inst = Reuse(prefab) ?? Track(prefab, Instantiate(prefab, pos, rot, parent));
            inst.SetParent(parent, true);
            inst.position = pos;
            inst.rotation = rot;
            return Activate(inst);
        }

        Transform Reuse(Transform prefab)
        {
            PrefabPool pool = GetPrefabPool(prefab);
            pool.despawned.RemoveAll(t => !t);
            if (pool.despawned.Count == 0)
                return null;
            Transform inst = pool.despawned[0];
            pool.despawned.RemoveAt(0);
            return Track(prefab, inst);
        }

        Transform Track(Transform prefab, Transform inst)
        {
            GetPrefabPool(prefab).spawned.Add(inst);
            spawnedAll.Add(inst);
            NextLife(inst);
            return inst;
        }

        static Transform Activate(Transform inst)
        {
            inst.gameObject.SetActive(true);
            inst.gameObject.BroadcastMessage("OnSpawned", null, SendMessageOptions.DontRequireReceiver);
            return inst;
        }
        #endregion

        #region Despawn
        /// <summary>Broadcasts OnDespawned, deactivates the instance and puts it back under the pool.</summary>
        public void Despawn(Transform instance)
        {
            PrefabPool pool = prefabPools.Find(p => p.spawned.Contains(instance));
            if (pool == null)
            {
                if (prefabPools.Exists(p => p.despawned.Contains(instance)))
                    Debug.LogWarning(poolName + " pool: " + instance.name + " is already despawned");
                else
                    Debug.LogError(poolName + " pool: " + (instance ? instance.name : "null") + " is not an instance of this pool");
                return;
            }
            pool.spawned.Remove(instance);
            spawnedAll.Remove(instance);
            NextLife(instance);
            if (!instance)
            {
                lives.Remove(instance);
                return;
            }
            pool.despawned.Add(instance);
            instance.gameObject.BroadcastMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
            instance.gameObject.SetActive(false);
            if (instance.parent != transform)
                instance.SetParent(transform, true);
        }

        /// <summary>Despawns after seconds of game time, unless the instance is despawned before that.</summary>
        public void Despawn(Transform instance, float seconds)
        {
            if (IsSpawned(instance))
                StartCoroutine(DespawnAfter(instance, lives[instance], seconds));
        }

        IEnumerator DespawnAfter(Transform instance, int life, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (instance && lives.TryGetValue(instance, out int now) && now == life)
                Despawn(instance);
        }

        public void DespawnAll()
        {
            foreach (Transform t in spawnedAll.ToArray())
                Despawn(t);
        }
        #endregion

        public bool IsSpawned(Transform instance) => instance && spawnedAll.Contains(instance);

        /// <summary>The pool of one prefab, made empty on first request.</summary>
        public PrefabPool GetPrefabPool(Transform prefab)
        {
            PrefabPool pool = prefabPools.Find(p => p.prefab == prefab)
                ?? prefabPools.Find(p => !p.prefab && p.prefabName == prefab.name);
            if (pool == null)
                prefabPools.Add(pool = new PrefabPool(prefab));
            pool.prefab = prefab;
            return pool;
        }

        /// <summary>Adds an existing object (a scene-placed item) as an instance of the prefab named prefabName, without OnSpawned.</summary>
        public void Add(Transform instance, string prefabName, bool despawn, bool parent)
        {
            if (IsSpawned(instance) || prefabPools.Exists(p => p.despawned.Contains(instance)))
                return;
            PrefabPool pool = prefabPools.Find(p => p.prefabName == prefabName);
            if (pool == null)
                prefabPools.Add(pool = new PrefabPool(prefabName));
            if (parent)
                instance.SetParent(transform, true);
            pool.spawned.Add(instance);
            spawnedAll.Add(instance);
            NextLife(instance);
            if (despawn)
                Despawn(instance);
        }

        void NextLife(Transform instance) => lives[instance] = lives.TryGetValue(instance, out int n) ? n + 1 : 1;

        #region The spawned instances
        public Transform this[int index] => Live()[index];
        public int Count => Live().Count;
        public IEnumerator<Transform> GetEnumerator() => Live().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // A snapshot of the spawned instances that still exist, so callers may despawn while iterating.
        List<Transform> Live() => spawnedAll.FindAll(t => t);
        #endregion
    }
}
