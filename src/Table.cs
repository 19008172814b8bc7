/*
 * Spawns an enemy at a table's position after a delay. Each request runs its own coroutine, so
 * several can be pending at once. A destroyed table refuses new requests with a warning and drops
 * pending ones when their delay ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class Table : MonoBehaviour
{
    public bool isDestroyed = false;

    
    private enum SpawnDirection
    {
        Top,
        Bottom,
        Left,
        Right
    };

    public void SpawnEnemyFromTable(Transform enemyToSpawn, float timeUntilSpawn)
    {
        if (isDestroyed)
        {
            Debug.LogWarning("Tried to spawn from dead Table fruit bowl");
            return;
        }
        StartCoroutine(SpawnEnemy(enemyToSpawn, timeUntilSpawn));
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    private IEnumerator SpawnEnemy(Transform enemy, float timeUntilSpawn)
    {
        yield return new WaitForSeconds(timeUntilSpawn);
        // A table destroyed during the delay lets nothing out either.
        if (isDestroyed)
        {
            yield break;
        }
        Vector3 spawnPosition = transform.position;
        Vector2 directionModifier = new Vector2(0, 0);
        // The enemy appears 1.5 units below the table's position, at the same z, through the Enemy
        // pool.
        directionModifier.y = -1.5f;
        PoolManager.Pools["Enemy"].Spawn(enemy,
            new Vector3(
                spawnPosition.x + directionModifier.x,
                spawnPosition.y + directionModifier.y,
                spawnPosition.z),
            Quaternion.identity);
    }
}
