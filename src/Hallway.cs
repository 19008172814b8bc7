/*
 * Spawns a requested number of pooled enemies from the "Enemy" pool at a hallway, in batches of at
 * most three after an initial delay. Each spawned enemy is reported to the RoomSpawnCoordinator on
 * the hallway or one of its parents. Batches after the first start 0.1 seconds apart, each as a
 * new coroutine carrying the count still owed.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class Hallway : MonoBehaviour
{
    public enum HallwayLocation
    {
        Left,
        Right,
        Top,
        Bottom,
    }
    
    [SerializeField] private HallwayLocation location;
    
    
    public void SpawnEnemyInHallway(Enemy enemyToSpawn, int numEnemiesToSpawn, float timeUntilSpawn)
    {
        // A request for zero enemies starts no coroutine.
        if (numEnemiesToSpawn == 0)
        {
            return;
        }
        StartCoroutine(SpawnEnemy(enemyToSpawn, numEnemiesToSpawn, timeUntilSpawn));
    }

    private IEnumerator SpawnEnemy(Enemy enemy, int numEnemiesToSpawn, float timeUntilSpawn)
    {
        yield return new WaitForSeconds(timeUntilSpawn);

        var numEnemiesRemaining = numEnemiesToSpawn;
        // The three slots are the hallway's centre and one unit to either side across its width:
        // along x for Top and Bottom hallways, and along y for Left and Right ones.
        for (int i = 0; i < 3; i++)
        {
            Vector3 spawnPosition = Vector3.zero;
            if (i % 3 == 0)
            {
                spawnPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            } 
            else if (i % 3 == 1)
            {
                if (location is HallwayLocation.Top or HallwayLocation.Bottom)
                {
                    spawnPosition = new Vector3(transform.position.x + 1, transform.position.y, transform.position.z);
                }
                else
                {
                    spawnPosition = new Vector3(transform.position.x, transform.position.y + 1, transform.position.z);
                }
            }
            else
            {
                if (location is HallwayLocation.Top or HallwayLocation.Bottom)
                {
                    spawnPosition = new Vector3(transform.position.x - 1, transform.position.y, transform.position.z);
                }
                else
                {
                    spawnPosition = new Vector3(transform.position.x, transform.position.y - 1, transform.position.z);
                }
            }

            numEnemiesRemaining--;
            PoolManager.Pools["Enemy"].Spawn(enemy.transform, spawnPosition, Quaternion.identity);
            GetComponentInParent<RoomSpawnCoordinator>().reportEnemySpawned(enemy);
            
            if (numEnemiesRemaining == 0)
            {
                break;
            }
        }

        // Any remainder is spawned by a fresh coroutine, so 7 enemies come out as batches of 3, 3
        // and 1.
        if (numEnemiesRemaining > 0)
        {
            StartCoroutine(SpawnEnemy(enemy, numEnemiesRemaining, 0.1f));
        }
    }
}
