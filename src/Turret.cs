/*
 * Runs a repeating fire cycle for a turret enemy: wait the cooldown, trigger Chargeup, wait,
 * trigger Shoot, then fire. The fire is either one ring of projectiles or a timed spiral, and both
 * start the cycle again when done. After each volley, ResetAfterTime sets the Reset trigger 0.165
 * seconds later. Enabling starts the cycle, and disabling or despawning stops every coroutine.
 * Fire volume is shared out among all turrets in the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class Turret : MonoBehaviour
{
    [Header("General")]
    [SerializeField] private EnemyProjectile projectilePrefab;
    [SerializeField] private AudioClip fireClip;
    [SerializeField] private FireType fireType;
    [SerializeField] private float startAngle;

    private Enemy enemy;

    /// <summary>
    /// Seconds between the end of one volley and the next chargeup.
    /// </summary>
    [SerializeField] private float cooldown = 3f;
    [SerializeField] private float timeToChargeupBeforeFiring = 1f;
    [SerializeField] private float volume = 0.5f;

    [Header("All Directions")]
    [SerializeField] private int numberOfProjectiles = 6;

    [Header("Spiral")]
    [SerializeField] private float duration = 5f;
    [SerializeField] private float angleBetweenProjectiles = 5f;
    [SerializeField] private float timeBetweenShots = 0.1f;
    [SerializeField] private bool moveClockwise = true;
    [SerializeField] private float minTimeBetweenFireSound = 0.1f;

    /// <summary>
    /// Cleared by ResetFiring after duration seconds, which ends the spiral loop.
    /// </summary>
    private bool isFiring = true;
    /// <summary>
    /// Limits the spiral's fire sound to once per minTimeBetweenFireSound.
    /// </summary>
    private bool canPlaySound = true;

    private enum FireType
    {
        AllDirections,
        Spiral
    }

    private void Awake()
    {
        enemy = GetComponent<Enemy>();
    }

    private void OnEnable()
    {
        StartCoroutine(Fire());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// The cycle is checked twice, once after the cooldown and once after the chargeup, so a dead
    /// enemy never fires.
    /// </summary>
    private IEnumerator Fire()
    {
        yield return new WaitForSeconds(cooldown);

        if(enemy && enemy.hasDied)
        {
            yield break;
        }

        enemy.animator.SetTrigger("Chargeup");
        yield return new WaitForSeconds(timeToChargeupBeforeFiring);

        if(enemy && enemy.hasDied)
        {
            yield break;
        }

        enemy.animator.SetTrigger("Shoot");

        if(fireType == FireType.AllDirections)
        {
            FireInAllDirections();
        }
        else
        {
            StartCoroutine(FireInSpiral());
        }
    }

    private void FireInAllDirections()
    {
        for(int i = 0; i < numberOfProjectiles; i++)
        {
            // Spacing is even over 360 degrees; with 6 projectiles the angles are 0, 60, 120, 180,
            // 240 and 300.
            Quaternion rotationToFireAt = Quaternion.Euler(0, 0, (360f/numberOfProjectiles) * i);

            PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, transform.position, rotationToFireAt);
        }

        Turret[] turrets = FindObjectsOfType<Turret>();
        // The volume is split by the turret count with a floor of 0.2. A volume of 0.5 over 4
        // turrets is 0.125, which is raised to 0.2.
        AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, Mathf.Max(volume/turrets.Length, 0.2f), 1f, true);

        StartCoroutine(Fire());
        StartCoroutine(ResetAfterTime());
    }

    private IEnumerator FireInSpiral()
    {
        float angle = startAngle;

        Turret[] turrets = FindObjectsOfType<Turret>();

        // The duration timer starts before the first shot. The loop checks isFiring only after
        // each wait, so one last shot can follow the timeout.
        isFiring = true;
        StartCoroutine(ResetFiring());

        canPlaySound = true;
        
        while(isFiring)
        {
            Quaternion rotationToFireAt = Quaternion.Euler(0f, 0f, angle);

            PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, transform.position, rotationToFireAt);

            if(canPlaySound)
            {
                AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, Mathf.Max((volume)/turrets.Length, 0.2f), 1f, true);
                canPlaySound = false;
                StartCoroutine(ResetSound());
            }

            yield return new WaitForSeconds(timeBetweenShots);

            if(enemy && enemy.hasDied)
            {
                isFiring = false;
                yield break;
            }

            // Unity measures z rotation counter-clockwise, so clockwise subtracts. With 0.1
            // seconds between shots and 5 degrees per shot, 5 seconds covers about 50 shots and
            // 250 degrees, depending on frame timing.
            if(moveClockwise)
            {
                angle -= angleBetweenProjectiles;
            }
            else
            {
                angle += angleBetweenProjectiles;
            }
        }

        // Restart firing after done
        StartCoroutine(Fire());
        StartCoroutine(ResetAfterTime());
    }

    /// <summary>
    /// Applied after both volley types, unless the enemy has died.
    /// </summary>
    private IEnumerator ResetAfterTime()
    {
        yield return new WaitForSeconds(0.165f);

        if(enemy && enemy.hasDied)
        {
            yield break;
        }

        enemy.animator.SetTrigger("Reset");
    }

    private IEnumerator ResetFiring()
    {
        yield return new WaitForSeconds(duration);
        isFiring = false;
    }

    private IEnumerator ResetSound()
    {
        yield return new WaitForSeconds(minTimeBetweenFireSound);
        canPlaySound = true;
    }
}
