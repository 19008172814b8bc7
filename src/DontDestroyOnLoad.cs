/*
 * Keeps its GameObject alive across scene loads; Awake runs once per object, not once per pool
 * spawn.
 */
using UnityEngine;
using PathologicalGames;

//Unlike the dontDestroyOnLoad flag in unity, this version can be easily spawned/despawned with pools.
public class DontDestroyOnLoad : MonoBehaviour
{
    private void Awake() {
        DontDestroyOnLoad(gameObject);
    }
}
