/*
 * Drives an enemy that makes a set number of timed moves, then stops, shakes, blinks and bursts
 * into a ring of pooled projectiles. A PerformNextAction coroutine chain does the moving, and each
 * step starts the next one. Update restarts that chain whenever coroutinesRunning falls to zero,
 * shakes the enemy once it is exploding, and arms a stuck timer when the navigator's speed drops.
 * PrepareToExplode is the one way into the exploding state, reached from both the chain and the
 * stuck timer. Explode and CleanupAfterExplode are not called here; Explode sets enemy.hasDied,
 * which ends the blinking and lets Update stop everything, and the pool callbacks reset per-life
 * state so a reused instance starts over.
 */
using PathologicalGames;
using System.Collections;
using UnityEngine;

public class MoveAwayThenExplode : EnemyBehavior
{
    [Header("Move Away Then Explode")]
    [SerializeField]
    private Projectile projectile;
    [SerializeField]
    private AudioClip explosionSound;
    [Range(0, 1f)]
    [SerializeField]
    private float explosionSoundVolume = 0.3f;
    [SerializeField]
    private int numberOfTimesToMoveBeforeExploding = 3;
    [SerializeField]
    private float timeToMoveFor = 2f;
    [SerializeField]
    private int numberOfProjectiles = 8;
    [SerializeField]
    private float shakeSpeed = 2f;
    [SerializeField]
    private float shakeAmount = 0.1f;
    [SerializeField]
    private float blinkSpeed = 0.25f;
    [SerializeField]
    private Color blinkColor = Color.red;
    [SerializeField]
    private float stuckVelocityThreshold = 0.1f;
    [SerializeField]
    private float stuckTimer = 0.5f;

    /// <summary>
    /// When set and active, each move flees from it along one axis; otherwise moves head to
    /// targetPosition.
    /// </summary>
    private Transform target;
    /// <summary>
    /// Vector3.zero doubles as "no point chosen yet": CalculateTarget picks a new point when it is
    /// zero, and OnDespawned sets it back.
    /// </summary>
    private Vector3 targetPosition = Vector3.zero;
    /// <summary>
    /// The anchor the shake in Update oscillates around, captured once when the explosion starts so
    /// the offsets never accumulate.
    /// </summary>
    private Vector3 explodeStartingPosition;
    /// <summary>
    /// Handle of the pending StuckCountdown, kept so Update can cancel it when the enemy moves
    /// again and does not start a second one while it waits.
    /// </summary>
    private Coroutine stuckExplodeCountdown = null;
    /// <summary>
    /// Counts running PerformNextAction and FlashRed instances; Update starts a new chain only at
    /// zero, so a live chain or the blinking explosion keeps it from doing so. StuckCountdown is
    /// not counted.
    /// </summary>
    private int coroutinesRunning = 0;
    private int originalNumberOfTimesToMoveBeforeExploding;
    bool isExploding = false;
    bool shouldFlashFaster = false;

    protected override void Awake()
    {
        base.Awake();

        // The move counter is decremented during a life, so the configured value is kept here for
        // OnSpawned to copy back on each pooled spawn.
        originalNumberOfTimesToMoveBeforeExploding = numberOfTimesToMoveBeforeExploding;
    }

    protected override void Update()
    {
        base.Update();

        // Stop all coroutines if this enemy has died
        // Don't use in OnDied method as I want this enemy to have a chance to explode
        // after being hit.
        if (enemy.hasDied)
        {
            StopAllCoroutines();
            // Stopped coroutines never reach their own decrement, so the counter is zeroed to
            // match StopAllCoroutines.
            coroutinesRunning = 0;
        }
        else if (!enemy.hasDied && coroutinesRunning == 0)
        {
            StartCoroutine(PerformNextAction());
        }

        if (isExploding && !enemy.hasDied)
        {
            // Both axes use the same sine, so the enemy jitters along a diagonal through
            // explodeStartingPosition with amplitude shakeAmount; once shouldFlashFaster is set
            // the frequency rises by half (shakeSpeed 2 becomes 3). Z is pinned to 0.
            transform.position = new Vector3(explodeStartingPosition.x + Mathf.Sin(Time.time * (shakeSpeed + (shouldFlashFaster ? shakeSpeed / 2f : 0f))) * shakeAmount,
                                    explodeStartingPosition.y + Mathf.Sin(Time.time * (shakeSpeed + (shouldFlashFaster ? shakeSpeed / 2f : 0f))) * shakeAmount, 0f);
        }
        else if(!isExploding && !enemy.hasDied)
        {
            // A speed under stuckVelocityThreshold starts one StuckCountdown and any faster frame
            // cancels it, so only stuckTimer seconds of continuous near-stillness trigger the
            // explosion.
            if(pathNavigator.velocity.magnitude < stuckVelocityThreshold)
            {
                // start countdown when not moving
                if(stuckExplodeCountdown == null)
                {
                    stuckExplodeCountdown = StartCoroutine(StuckCountdown());
                }
            }
            else
            {
                if(stuckExplodeCountdown != null)
                {
                    StopCoroutine(stuckExplodeCountdown);
                    stuckExplodeCountdown = null;
                }
            }
        }
    }

    // This Behavior does not use Initialize or Deactivate because
    // it keeps state on disable and performs all of the logic
    // on spawn
    protected override void OnDespawned()
    {
        base.OnDespawned();
        // Ends the chain, the blinking and any stuck timer so none of them carries over to the
        // next spawn of this pooled instance.
        StopAllCoroutines();

        // reset SpriteRenderer
        if (enemy.spriteRenderer)
        {
            enemy.spriteRenderer.color = Color.white;
        }

        target = null;
        // Resetting to zero makes CalculateTarget choose a fresh point on the next life.
        targetPosition = Vector3.zero;
        coroutinesRunning = 0;
        isExploding = false;
    }

    protected override void OnSpawned()
    {
        base.OnSpawned();

        numberOfTimesToMoveBeforeExploding = originalNumberOfTimesToMoveBeforeExploding;
        // The old handle refers to a coroutine already stopped on despawn, so it is forgotten to
        // let Update arm a new timer.
        stuckExplodeCountdown = null;

        if (!enemy.hasDied && coroutinesRunning == 0)
        {
            StartCoroutine(PerformNextAction());
        }
    }

    private IEnumerator PerformNextAction()
    {
        // Counted first so Update sees a running chain during the waits below; continuing paths
        // start the next step before decrementing, so the count does not touch zero between steps.
        coroutinesRunning++;

        if (enemy.hasDied)
        {
            DecrementCoroutineCount();
            yield break;
        }

        if (OutsideOfPlayingArea())
        {
            // Outside the playing area the enemy heads back in and retries every 0.1 s without
            // using up a move.
            MoveTowardsPlayingArea();
            yield return new WaitForSeconds(0.1f);
            StartCoroutine(PerformNextAction());
            DecrementCoroutineCount();
            yield break;
        }

        pathNavigator.canSearch = true;

        if (numberOfTimesToMoveBeforeExploding > 0)
        {
            // target is already calculated
            if (target || targetPosition != Vector3.zero)
            {
                // Arriving at the destination ends the moves early and explodes, whether or not
                // moves remain.
                if (pathNavigator.reachedDestination)
                {
                    PrepareToExplode();
                    DecrementCoroutineCount();
                    yield break;
                }

                MoveTowardsTargetAlongRandomAxis();
            }
            // calculate target
            else
            {
                if (pathNavigator.reachedDestination)
                {
                    PrepareToExplode();

                    DecrementCoroutineCount();
                    yield break;
                }

                // With no point chosen yet, one is picked now and reused by the later moves of
                // this life.
                CalculateTarget();
                MoveTowardsTargetAlongRandomAxis();
            }

            yield return new WaitForSeconds(timeToMoveFor);

            // Counted down after the wait and before the next step starts, so with 3 the enemy
            // makes three moves and the fourth step explodes.
            numberOfTimesToMoveBeforeExploding--;

            StartCoroutine(PerformNextAction());

            DecrementCoroutineCount();
        }
        else
        {
            // All moves spent: this step explodes instead of moving.
            PrepareToExplode();

            DecrementCoroutineCount();
            yield break;
        }
    }

    private void DecrementCoroutineCount()
    {
        // Clamped so a decrement arriving after Update has already zeroed the counter leaves it at
        // zero rather than negative.
        coroutinesRunning = coroutinesRunning == 0 ? coroutinesRunning : coroutinesRunning - 1;
    }

    private void PrepareToExplode()
    {
        // Both the chain and StuckCountdown can call this; only the first call takes effect.
        if (isExploding) return;

        explodeStartingPosition = transform.position;
        isExploding = true;
        // The navigator is frozen so that the shake in Update alone sets the position.
        pathNavigator.canMove = false;
        pathNavigator.enabled = false;
        pathNavigator.maxSpeed = 0;

        enemy.knockbackPowerResistance = 100f;

        if (enemy.animator)
        {
            enemy.animator.SetTrigger("Explode");
        }
        // Restarts at the normal blink and shake rate; IncreaseFlashSpeed switches to the faster
        // rate.
        shouldFlashFaster = false;
        // FlashRed counts itself in coroutinesRunning, which keeps Update from starting a new
        // action chain while exploding.
        StartCoroutine(FlashRed());
    }

    private void IncreaseFlashSpeed()
    {
        shouldFlashFaster = true;
    }

    private void CleanupAfterExplode()
    {
        // animation end event
        enemy.GrapeExplode();

        DecrementCoroutineCount();
    }

    private void Explode()
    {
        // animation event
        for (int i = 0; i < numberOfProjectiles; i++)
        {
            // Projectiles are spread evenly around a full turn: with 8 they leave at 0, 45, 90 and
            // so on up to 315 degrees.
            Quaternion bulletRotation = Quaternion.Euler(0f, 0f, ((360f / numberOfProjectiles) * i));
            PoolManager.Pools["Projectile"].Spawn(projectile.transform, this.transform.position, bulletRotation);
        }

        if (explosionSound)
        {
            AudioHandler.Instance.PlayClipAtLocation(explosionSound, this.transform.position, explosionSoundVolume, 1f);
        }

        // Marking the enemy dead ends the FlashRed loop and makes Update stop all coroutines on
        // its next frame.
        enemy.hasDied = true;
        enemy.spriteRenderer.color = Color.white;
    }

    private void CalculateTarget()
    {
        if (!target || targetPosition == Vector3.zero)
        {
            // One candidate height lies in the upper band (3 to 7.5) and one in the lower band
            // (between -9.75 and -4); the side cases pick one of the two at random.
            float[] yPositions = { Random.Range(3f, 7.5f), Random.Range(-4f, -9.75f) };
            if (transform.position.y < -7f)
            {
                // Already near the bottom, the point stays on the bottom edge at a random side and
                // distance; the top case mirrors this.
                targetPosition = new Vector3(RandomSign() * Random.Range(4f, 12f), -9.75f);
            }
            else if (transform.position.y > 7f)
            {
                targetPosition = new Vector3(RandomSign() * Random.Range(4f, 12f), 7.5f);
            }
            else if (transform.position.x > 10f)
            {
                targetPosition = new Vector3(12f, yPositions[Random.Range(0, yPositions.Length)]);
            }
            else if (transform.position.x < -10f)
            {
                targetPosition = new Vector3(-12f, yPositions[Random.Range(0, yPositions.Length)]);
            }
            else
            {
                // From the middle, e.g. at (0, 0), the point lands at x between 4 and 12 on a
                // random side and at one of the two band heights.
                targetPosition = new Vector3(RandomSign() * Random.Range(4f, 12f), yPositions[Random.Range(0, yPositions.Length)]);
            }
        }
    }

    private int RandomSign()
    {
        // Integer Random.Range excludes its upper bound, so this is 0 or 1 with equal odds.
        if (Random.Range(0, 2) == 0)
        {
            return -1;
        }

        return 1;
    }

    private void MoveTowardsTargetAlongRandomAxis()
    {
        bool randomAxis = Random.Range(0, 2) == 0;
        Vector2 destination = Vector2.zero;

        // Choose to move towards target on horizontal or vertical axis
        if (target && target.gameObject.activeInHierarchy)
        {
            if (randomAxis) // horizontal
            {
                // Sends the enemy 100 units away from the target along the chosen axis: an enemy
                // left of the target (negative difference) heads to x = -100.
                destination = new Vector2((transform.position.x - target.position.x < 0f ? -100 : 100), transform.position.y);
            }
            else // vertical
            {
                destination = new Vector2(transform.position.x, (transform.position.y - target.position.y < 0f ? -100 : 100));
            }
        }
        // If target is null just move directly to the permanent targetPosition
        else
        {
            destination = targetPosition;
        }

        enemy.moveDirection = (new Vector3(destination.x, destination.y, 0) - transform.position).normalized;
        pathNavigator.destination = destination;
        pathNavigator.SearchPath();
    }

    private IEnumerator FlashRed()
    {
        coroutinesRunning++;
        while (!enemy.hasDied)
        {
            enemy.spriteRenderer.color = blinkColor;
            // Each half of a blink lasts blinkSpeed, halved once shouldFlashFaster is set (0.25 s
            // becomes 0.125 s).
            yield return new WaitForSeconds(blinkSpeed - (shouldFlashFaster ? blinkSpeed / 2f : 0f));
            enemy.spriteRenderer.color = Color.white;
            yield return new WaitForSeconds(blinkSpeed - (shouldFlashFaster ? blinkSpeed / 2f : 0f));
        }

        // Reached once the enemy has died, leaving the sprite in its normal colour.
        enemy.spriteRenderer.color = Color.white;
        DecrementCoroutineCount();
    }

    private IEnumerator StuckCountdown()
    {
        yield return new WaitForSeconds(stuckTimer);
        // The exploding check covers the chain having started the explosion during the wait.
        if(!enemy.hasDied && !isExploding)
        {
            PrepareToExplode();
        }
    }
}
