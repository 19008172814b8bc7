/*
 * Plays a door's open animation, and after a delay spawns a pooled enemy from the "Enemy" pool one
 * unit inside the room from the door's wall. The door closes timeForDoorToClose seconds after the
 * last pending spawn. Each OpenDoorAndSpawnEnemy call runs its own spawn coroutine, and all of them
 * share one close coroutine that each spawn cancels and the last pending one restarts.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class Door : MonoBehaviour
{
    public enum WallLocation
    {
        Top,
        Left,
        Right,
    }
    
    
    public WallLocation location;
    private Animator animator;
    private Coroutine closeDoorRoutine;

    private int enemySpawningCount;
    [field: SerializeField] private float timeForDoorToClose = 2f;

    public void OpenDoorAndSpawnEnemy(Transform enemyToSpawn, float timeUntilSpawn)
    {
        animator.SetTrigger("OpenDoor");
        enemySpawningCount++;

        StartCoroutine(SpawnEnemy(enemyToSpawn, timeUntilSpawn));
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private IEnumerator SpawnEnemy(Transform enemy, float timeUntilSpawn)
    {
        // A pending close is cancelled, so the door stays open while this spawn waits.
        if (closeDoorRoutine != null)
        {
            StopCoroutine(closeDoorRoutine);
        }
        
        yield return new WaitForSeconds(timeUntilSpawn);

        // The offset points away from the wall: a Top door spawns one unit lower, a Left door one
        // unit right, and a Right door one unit left.
        var spawnPosition = transform.position;
        if (location == WallLocation.Top)
        {
            spawnPosition = new Vector3(spawnPosition.x, spawnPosition.y - 1, spawnPosition.z);
        }
        else if (location == WallLocation.Left)
        {
            spawnPosition = new Vector3(spawnPosition.x + 1, spawnPosition.y, spawnPosition.z);
        }
        else if (location == WallLocation.Right)
        {
            spawnPosition = new Vector3(spawnPosition.x - 1, spawnPosition.y, spawnPosition.z);
        }
        
        PoolManager.Pools["Enemy"].Spawn(enemy.transform, spawnPosition, Quaternion.identity);
        enemySpawningCount--;

        if (closeDoorRoutine != null)
        {
            StopCoroutine(closeDoorRoutine);
        }
        if (enemySpawningCount == 0)
        {
            closeDoorRoutine = StartCoroutine(CloseDoor());
        }
    }

    private IEnumerator CloseDoor()
    {
        yield return new WaitForSeconds(timeForDoorToClose);
        animator.SetTrigger("CloseDoor");
    }
}
