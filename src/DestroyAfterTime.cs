/*
 * Each spawn schedules a despawn into the "Extra" pool after time seconds.
 */
using UnityEngine;
using PathologicalGames;

public class DestroyAfterTime : MonoBehaviour
{
    [SerializeField]
    float time = 1;

    void OnSpawned() {
        PoolManager.Pools["Extra"].Despawn(transform, time);
    }
}
