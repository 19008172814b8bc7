/*
 * Turret behaviour for a pooled object that, after timeUntilActivated, repeatedly finds a target
 * with line of sight and fires bursts of pooled projectiles at it. Targets are living Enemy
 * objects from the Enemy and Spawner pools or PlayerController objects. Control runs through
 * chained coroutines: Activate starts FindTargetAndFire. Without a live target, it hands off to
 * FindNewTarget, which retries every timeBeforeFindingNewTarget until one is found. With a target,
 * it starts FireShots, waits the perk-adjusted fire rate, clears the target and starts itself
 * again. OnDespawned stops every coroutine and so ends the chain, and OnSpawned restarts it.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

using yaSingleton;

public class ShootAtTarget : MonoBehaviour
{
    private enum TargetType
    {
        Enemy,
        Player
    }

    private enum TargetSelectionCriteria
    {
        Closest,
        Random
    }

    [SerializeField] private TargetType targetType;
    [SerializeField] private TargetSelectionCriteria selectionCriteria;
    [SerializeField] private Projectile projectile;
    [SerializeField] private Transform[] projectileSpawnPositions;
    [SerializeField] private float timeUntilActivated;
    [SerializeField] private float fireRate = 3f;
    [SerializeField] private int fireAmount = 3;
    /// <summary>
    /// Half-width of the random spread around fireAmount; each burst fires fireAmount plus or minus
    /// up to this many shots.
    /// </summary>
    [SerializeField] private int rangeShotsToFire;
    [SerializeField] private float timeBetweenIndividualShots = 0.2f;
    [SerializeField] private float timeBeforeFindingNewTarget = 0.25f;
    [SerializeField] private bool shouldScatterShots;
    /// <summary>
    /// Degrees either side of the aim line for each scattered projectile.
    /// </summary>
    [SerializeField] private float scatterAngle = 5f;
    [SerializeField] private AudioClip fireSound;
    [SerializeField] private float fireSoundVolume = 0.25f;
    /// <summary>
    /// Must include both target and blocking layers: only the first collider the line-of-sight cast
    /// meets decides visibility.
    /// </summary>
    [SerializeField] private LayerMask losHitLayer;

    private Transform target;
    /// <summary>
    /// Optional; when present it supplies the owner id stamped on spawned PlayerProjectile objects.
    /// </summary>
    private PlayerItem playerItem;

    private void Awake()
    {
        playerItem = GetComponent<PlayerItem>();
    }

    private void OnSpawned()
    {
        target = null;

        StartCoroutine(Activate());
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
    }

    private IEnumerator Activate()
    {
        yield return new WaitForSeconds(timeUntilActivated);

        StartCoroutine(FindTargetAndFire());
    }

    private IEnumerator FindTargetAndFire()
    {
        // An inactive target counts as gone, so pooled targets that were despawned are replaced
        // too.
        if (!target || !target.gameObject.activeInHierarchy)
        {
            StartCoroutine(FindNewTarget());
            yield break;
        }

        // FireShots runs alongside the wait below, which starts at once; a burst of 3 shots at 0.2
        // s lasts about 0.6 s, well inside the default 3 s cycle.
        StartCoroutine(FireShots());

        var modifiedFireRate = fireRate;
        
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.MineBuffs)
            {
                // Each MineBuffs perk subtracts its percentage of the base fireRate, and the
                // reductions add up rather than compound: fireRate 3 with two 10% perks waits 3 −
                // 0.3 − 0.3 = 2.4 s.
                modifiedFireRate = modifiedFireRate - ((fireRate * Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue) / 100.0f);
            }
        }
        
        yield return new WaitForSeconds(modifiedFireRate);

        // Clearing the target sends the next call through FindNewTarget, so each volley re-selects
        // a target and a full cycle takes modifiedFireRate plus timeBeforeFindingNewTarget, for
        // example 3 + 0.25 = 3.25 s.
        target = null;
        
        StartCoroutine(FindTargetAndFire());
    }

    private IEnumerator FindNewTarget()
    {
        yield return new WaitForSeconds(timeBeforeFindingNewTarget);

        if (targetType == TargetType.Enemy)
        {
            FindTargetEnemy();
        }
        else if (targetType == TargetType.Player)
        {
            FindTargetPlayer();
        }
        
        // If no visible target was found, the search repeats after another
        // timeBeforeFindingNewTarget delay.
        if (target && target.gameObject.activeInHierarchy)
        {
            StartCoroutine(FindTargetAndFire());
        }
        else
        {
            StartCoroutine(FindNewTarget());
        }
    }

    void FindTargetEnemy()
    {
        if (selectionCriteria == TargetSelectionCriteria.Closest)
        {
            FindClosestEnemy();
        }
        else if (selectionCriteria == TargetSelectionCriteria.Random)
        {
            FindRandomEnemy();
        }
    }

    void FindTargetPlayer()
    {
        PlayerController[] players = FindObjectsOfType<PlayerController>();

        if (players.Length == 0)
        {
            return;
        }

        // With a single player, selectionCriteria does not matter; only line of sight is checked.
        if (players.Length == 1)
        {
            if (HasLineOfSightToTarget(players[0].transform))
            {
                target = players[0].transform;
            }
        }
        else if (selectionCriteria == TargetSelectionCriteria.Closest)
        {
            float closestDist = Mathf.Infinity;

            foreach (var player in players)
            {
                float currentDist = Vector2.Distance(player.transform.position, transform.position);
                
                // Because of short-circuit evaluation, the line-of-sight cast runs only for
                // players nearer than the current best.
                if (currentDist < closestDist && HasLineOfSightToTarget(player.transform))
                {
                    closestDist = currentDist;
                    target = player.transform;
                }
            }
        }
        else if (selectionCriteria == TargetSelectionCriteria.Random)
        {
            // Only one player is drawn; if that player is blocked, no other is tried and the next
            // search retries.
            int randomPlayer = Random.Range(0, players.Length);
            target = players[randomPlayer].transform;
            
            if (!HasLineOfSightToTarget(target))
            {
                target = null;
            }
        }
    }

    private void FindClosestEnemy()
    {
        SpawnPool enemyPool = PoolManager.Pools["Enemy"];
        List<Transform> enemies = new List<Transform>(enemyPool);

        // One closestDist covers both pools, so spawners compete with enemies for the nearest
        // visible target.
        float closestDist = Mathf.Infinity;

        foreach (var enemy in enemies)
        {
            if (enemy.GetComponent<Enemy>().hasDied)
            {
                continue;
            }
            
            float currentDist = Vector2.Distance(enemy.position, transform.position);

            if (currentDist < closestDist && HasLineOfSightToTarget(enemy))
            {
                closestDist = currentDist;
                target = enemy;
            }
        }

        SpawnPool enemySpawnPool = PoolManager.Pools["Spawner"];
        List<Transform> enemySpawns = new List<Transform>(enemySpawnPool);

        foreach (var enemy in enemySpawns)
        {
            if (enemy.GetComponent<Enemy>().hasDied)
            {
                continue;
            }
            
            float currentDist = Vector2.Distance(enemy.position, transform.position);

            if (currentDist < closestDist && HasLineOfSightToTarget(enemy))
            {
                closestDist = currentDist;
                target = enemy;
            }
        }
    }

    private void FindRandomEnemy()
    {
        SpawnPool enemyPool = PoolManager.Pools["Enemy"];
        List<Transform> enemies = new List<Transform>(enemyPool);

        SpawnPool enemySpawnPool = PoolManager.Pools["Spawner"];
        List<Transform> enemySpawns = new List<Transform>(enemySpawnPool);

        List<Transform> targets = new List<Transform>();

        foreach (var enemy in enemies)
        {
            if (enemy.GetComponent<Enemy>().hasDied)
            {
                continue;
            }
            
            if (HasLineOfSightToTarget(enemy))
            {
                targets.Add(enemy);
            }
        }

        foreach (var enemy in enemySpawns)
        {
            if (enemy.GetComponent<Enemy>().hasDied)
            {
                continue;
            }
            
            if (HasLineOfSightToTarget(enemy))
            {
                targets.Add(enemy);
            }
        }

        // With no visible candidates, target is left unchanged.
        if (targets.Count > 0)
        {
            target = targets[Random.Range(0, targets.Count)];
        }
    }

    private bool HasLineOfSightToTarget(Transform potentialTarget)
    {
        // An empty array is replaced by this object's own transform, and the replacement persists
        // for later calls and for FireShots.
        if (projectileSpawnPositions.Length == 0)
        {
            projectileSpawnPositions = new[] { transform };
        }
        
        // Line of sight is always measured from the first spawn position, even when several exist.
        var spawnPointToUse = projectileSpawnPositions[0];
        
        // The aim point sits 0.25 units below the target's pivot.
        Vector3 adjustedTargetPosition = new Vector3(potentialTarget.position.x,
            potentialTarget.position.y - 0.25f, potentialTarget.position.z);

        Vector3 directionVector = (adjustedTargetPosition - spawnPointToUse.position).normalized;

        Ray2D ray = new Ray2D(spawnPointToUse.position, directionVector);

        // A circle of radius 0.25 is swept up to 50 units, so a gap narrower than 0.5 blocks sight
        // and targets farther than 50 units never count as visible.
        RaycastHit2D rayHit = Physics2D.CircleCast(ray.origin, .25f, ray.direction, 50f, losHitLayer);

        if (rayHit.collider != null)
        {
            // Any collider of the right kind counts, so a different enemy or player in front of
            // the candidate still makes it "visible".
            if (targetType == TargetType.Player && rayHit.collider.GetComponent<PlayerController>())
            {
                return true;
            }

            if ((targetType == TargetType.Enemy && rayHit.collider.GetComponent<Enemy>()))
            {
                return true;
            }

            return false;
        }

        return false;
    }

    private IEnumerator FireShots()
    {
        // The integer Random.Range excludes its upper bound, so fireAmount 3 with range 1 yields
        // 2, 3 or 4 shots; a total at or below zero fires nothing.
        int shotsToFireThisRound = fireAmount + Random.Range(-rangeShotsToFire, rangeShotsToFire + 1);

        for (int i = 0; i < shotsToFireThisRound; i++)
        {
            // The target is checked again before every shot because it can die mid-burst (a
            // despawned one is inactive, not null); skipped shots still wait out the spacing.
            if (projectile && target && target.gameObject.activeInHierarchy && !PlayerInputManager.Instance.cutsceneInProgress)
            {
                // Aim comes from this object's centre rather than each spawn point, so all spawn
                // points fire parallel shots.
                Vector3 targetDirection = (target.position - transform.position).normalized;

                float targetDirectionZEulerAngle =
                    Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg;

                // One sound plays per shot, however many spawn points fire.
                AudioHandler.Instance.PlayClipAtLocation(fireSound, transform.position,
                    volume: fireSoundVolume, pitchBasis: 1f, randomPitch: true);

                if (projectileSpawnPositions.Length == 0)
                {
                    projectileSpawnPositions = new[] { transform };
                }
                
                foreach (var spawnPos in projectileSpawnPositions)
                {
                    Quaternion projectileRotation = Quaternion.Euler(0f, 0f, targetDirectionZEulerAngle);

                    if (shouldScatterShots)
                    {
                        // Each spawn point gets its own independent random offset within
                        // ±scatterAngle.
                        projectileRotation *= Quaternion.Euler(
                            new Vector3(0, 0, Random.Range(-scatterAngle, scatterAngle)));
                    }

                    var spawnedProj = PoolManager.Pools["Projectile"].Spawn(projectile.transform, spawnPos.position,
                       projectileRotation);
                    
                    // PlayerProjectile objects get their owner's id, or -1 when no PlayerItem is
                    // present.
                    if (spawnedProj.GetComponent<PlayerProjectile>())
                    {
                        int playerId;

                        if (!playerItem)
                        {
                            Debug.LogWarning(
                                "No PlayerItem attached to ShootAtTarget GameObject. Score will not update properly.");
                            playerId = -1;
                        }
                        else
                        {
                            playerId = playerItem.playerId;
                        }
                        
                        spawnedProj.GetComponent<PlayerProjectile>().playerId = playerId;
                    }
                }
            }

            // The wait also follows the last shot, so the burst coroutine ends one interval after
            // its final shot.
            yield return new WaitForSeconds(timeBetweenIndividualShots);
        }
    }
}
