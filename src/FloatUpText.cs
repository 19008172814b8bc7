/*
 * Pooled text that rises at moveUpSpeed for moveUpTime and then despawns itself back into the
 * "Extra" pool. It does not move until that pool is registered. For example, at 5 units per second
 * for 0.75 s it rises 3.75 units.
 */
using UnityEngine;
using PathologicalGames;

public class FloatUpText : MonoBehaviour
{
    public bool shouldUseUnscaledTime;

    [SerializeField]
    private float moveUpSpeed = 5.0f;
    [SerializeField]
    private float moveUpTime = 0.75f;

    private bool shouldMove;
    private float moveTime;

    private SpawnPool spawnPool;

    public void SetText(string text)
    {
        GetComponent<UnityEngine.UI.Text>().text = text;
    }

    private void OnSpawned()
    {
        shouldMove = true;
        moveTime = 0f;
    }

    private void OnDespawned()
    {
        shouldMove = false;
        // Returns the text to the pool's transform on despawn, because it may have been placed
        // under another parent while in use.
        transform.SetParent(spawnPool.transform, false);
    }

    // Update is called once per frame
    void Update()
    {
        if (spawnPool)
        {
            if (shouldMove) {
                float deltaTime = Time.deltaTime;
                // Unscaled time lets the text keep rising while the game is paused.
                if (shouldUseUnscaledTime) {
                    deltaTime = Time.unscaledDeltaTime;
                }

                moveTime += deltaTime;
                if (moveTime >= moveUpTime) {
                    PoolManager.Pools["Extra"].Despawn(transform);
                }
                else {
                    transform.position = new Vector3(transform.position.x, transform.position.y + moveUpSpeed * deltaTime, transform.position.z);
                }
            }
        }
        else {
            // The pool is looked up each frame until it exists, then cached in spawnPool. Movement
            // only starts after that.
            if (PoolManager.Pools.ContainsKey("Extra")) {
                spawnPool = PoolManager.Pools["Extra"];
            }
        }
    }
}
