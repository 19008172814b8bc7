/*
 * Despawns this object into the "Extra" pool when DespawnSelf is invoked.
 */
using UnityEngine;
using PathologicalGames;

public class DespawnFXOnAnimationEnd : MonoBehaviour
{
    void DespawnSelf() {
        PoolManager.Pools["Extra"].Despawn(transform);
    }
}
