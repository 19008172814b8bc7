/*
 * Spawns enemies from the "Enemy" pool on a repeating timer until its own Enemy has died or
 * maxSpawns is reached. Spawn waits spawnRate and starts the shake animation if there is an
 * Animator. SpawnEnemy then waits out the shake, spawns one enemy at spawnOffset and starts Spawn
 * again, so the two coroutines alternate in a chain. With an Animator and the defaults, an enemy
 * appears every 3 + 1 = 4 s, and the shake ends 0.5 s after each spawn.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;

public class Producer : MonoBehaviour
{
    [SerializeField] public float spawnRate = 3f;
    [SerializeField] private int maxSpawns = 100;

    [SerializeField] private float timeToShakeBeforeSpawn = 1f;
    [SerializeField] private float timeUntilTurnOffShake = 0.5f;
    [SerializeField] private Vector2 spawnOffset = new Vector2(0, -1);
    [SerializeField] public Enemy enemyPrefab;
    [SerializeField] private AudioClip spawnClip;
    [SerializeField] private float spawnClipVolume = 0.5f;

    [HideInInspector] public bool shouldReduceSuper;

    private Animator animator;
    private int enemiesSpawned;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Reset on enable, so a reused producer gets its full maxSpawns allowance again.
        enemiesSpawned = 0;
        StartCoroutine(Spawn());
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
    }

    private IEnumerator Spawn()
    {
        yield return new WaitForSeconds(spawnRate);

        if (GetComponent<Enemy>().hasDied || enemiesSpawned >= maxSpawns)
        {
            yield break;
        }

        if (animator)
        {
            animator.SetBool("IsShaking", true);
            StartCoroutine(SpawnEnemy(timeToShakeBeforeSpawn));
        }
        else
        {
            StartCoroutine(SpawnEnemy(0f));
        }
    }

    private IEnumerator SpawnEnemy(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);

        // Checked again after the shake, so a death or reaching the cap during the wait cancels
        // this spawn.
        if (GetComponent<Enemy>().hasDied || enemiesSpawned >= maxSpawns)
        {
            yield break;
        }
        Transform enemyTransform = PoolManager.Pools["Enemy"].Spawn(enemyPrefab.transform, new Vector3(transform.position.x + spawnOffset.x,
            transform.position.y + spawnOffset.y, 0), Quaternion.identity);
        // Produced enemies never drop XP, and they reduce super only when this producer's flag is
        // set.
        enemyTransform.GetComponent<Enemy>().shouldDropXp = false;
        if (shouldReduceSuper)
        {
            enemyTransform.GetComponent<Enemy>().shouldReduceSuper = true;
        }

        if (spawnClip)
        {
            AudioHandler.Instance.PlayClipAtLocation(spawnClip, transform.position, spawnClipVolume, 1f, true);
        }

        enemiesSpawned++;

        if (animator)
        {
            StartCoroutine(TurnOffShake());
        }

        // Restarting Spawn continues the chain; stopping the coroutines in OnDespawned breaks it.
        StartCoroutine(Spawn());
    }

    private IEnumerator TurnOffShake()
    {
        yield return new WaitForSeconds(timeUntilTurnOffShake);
        animator.SetBool("IsShaking", false);
    }
}
