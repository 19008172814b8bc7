/*
 * Runs a shooter enemy through a repeating move, stop and fire cycle, driven by a
 * PerformNextAction coroutine that restarts itself, with currentAction naming the next step.
 * Moving sends the pathfinder toward a room edge along one random axis past the target. Stopping
 * checks line of sight with a circle cast and either waits to fire or moves again. Firing hands
 * control to FireShots, which spawns pooled projectiles from each weapon or a facing-based spawn
 * point and then restarts the cycle at Move. Update refreshes target and animations every frame,
 * re-routes the enemy when it arrives, can cut a move short once the target is in sight, and stops
 * everything after death.
 */
using PathologicalGames;
using System.Collections;
using UnityEngine;

public class MoveStopShoot : EnemyBehavior
{
    /// <summary>
    /// Names the step PerformNextAction will take next, not the one currently running.
    /// </summary>
    private enum Action { Move, Stop, Fire }
    [Header("Move Stop Shoot")]
    [SerializeField]
    private Transform upBulletSpawn;
    [SerializeField]
    private Transform downBulletSpawn;
    [SerializeField]
    private Transform leftBulletSpawn;
    [SerializeField]
    private Transform rightBulletSpawn;
    [SerializeField]
    private Projectile projectile;
    [SerializeField]
    private AudioClip fireSound;
    [Range(0, 1f)]
    [SerializeField]
    private float fireSoundVolume = 0.3f;
    [SerializeField]
    private int shotsToFire = 1;
    /// <summary>
    /// The volley size varies by up to this many shots either side of shotsToFire.
    /// </summary>
    [SerializeField]
    private int offsetShotsToFire = 0;
    [SerializeField]
    private float timeBetweenShots = 0.25f;
    [SerializeField]
    private bool scatterShots = false;
    [SerializeField]
    private float scatterAngle = 5f;
    [SerializeField]
    private float timeToMoveFor = 2f;
    /// <summary>
    /// Each offset widens its base time into a random range; timeToMoveFor 2 with offset 0.5 gives
    /// 1.5 to 2.5 seconds.
    /// </summary>
    [SerializeField]
    private float offsetTimeToMoveFor = 0.5f;
    [SerializeField]
    private float timeToWaitUntilFiring = 2f;
    [SerializeField]
    private float offsetTimeToWaitUntilFiring = 0.5f;
    [SerializeField]
    private float timeToWaitAfterFiring = 2f;
    [SerializeField]
    private float offsetTimeToWaitAfterFiring = 0.5f;
    [SerializeField]
    private float losDistanceCheck = 50f;
    [SerializeField]
    private Transform muzzleFlash;
    [SerializeField]
    private LayerMask hitLayer;
    /// <summary>
    /// When true, Move steps do not hand over to Stop on their own; Update ends the move as soon as
    /// the target is in line of sight.
    /// </summary>
    [SerializeField]
    private bool losCheckEveryMovementFrame = false;

    [HideInInspector]
    public Transform target;

    private Action currentAction;
    /// <summary>
    /// Spawn points FireShots uses, built on the first volley and reused after that.
    /// </summary>
    private Transform[] bulletSpawnPositions;
    /// <summary>
    /// Set by GetDirectionString to the spawn point matching the facing, and used as the shot and
    /// sight origin when there are no weapons.
    /// </summary>
    private Transform directionBulletSpawn;
    /// <summary>
    /// Last facing a trigger was fired for; GetDirectionString uses it to avoid flicking between
    /// two facings.
    /// </summary>
    private string lastDirectionFaced;
    private LookAtTarget[] weapons;
    /// <summary>
    /// True only between MoveToTargetAlongRandomAxis and the next PerformNextAction, which clears
    /// it; Update does its move-time checks only while it is set.
    /// </summary>
    private bool isMoving = false;
    /// <summary>
    /// Latched by CalculateTarget when no player exists, so the scene search is not repeated every
    /// frame; OnSpawned clears it.
    /// </summary>
    private bool stopSearchingForTargets = false;

    protected override void Awake()
    {
        base.Awake();
        // Gathered once; FireShots indexes these in the same order as bulletSpawnPositions.
        weapons = GetComponentsInChildren<LookAtTarget>();
    }

    protected override void Start()
    {
        base.Start();
        
        // If at application startup
        if (GetComponent<PreRuntimePoolItem>())
        {
            // wait until enemies have spawned then fire their weapons
            currentAction = Action.Stop;

            foreach (LookAtTarget weapon in weapons)
            {
                weapon.gameObject.SetActive(true);
            }

            StartCoroutine(PerformNextActionAfterDelay(0.1f));
        }
    }

    protected override void Update()
    {
        if (!enemy.hasDied)
        {
            // Facing and target are refreshed every living frame, before any movement checks.
            SetAnimationTrigger();

            CalculateTarget();

            if (isMoving)
            {
                // Cancels the pending wait of the running step and jumps straight to Stop, which
                // will see the line of sight and schedule firing.
                if (losCheckEveryMovementFrame && HasLineOfSightToTarget())
                {
                    StopAllCoroutines();
                    currentAction = Action.Stop;
                    StartCoroutine(PerformNextAction());
                }
                else if (pathNavigator.enabled && pathNavigator.reachedDestination)
                {
                    // Arrived before the move time ran out: a fresh axis is chosen toward the
                    // target so the enemy keeps moving instead of idling.
                    if (target && target.gameObject.activeInHierarchy)
                    {
                        MoveToTargetAlongRandomAxis();
                    }
                    else
                    {
                        CalculateTarget();

                        if (target && target.gameObject.activeInHierarchy)
                        {
                            MoveToTargetAlongRandomAxis();
                        }
                    }
                }
                else if (pathNavigator.enabled && !pathNavigator.hasPath)
                {
                    // Enabled but without a path, so the request is repeated to keep the move
                    // going.
                    pathNavigator.SearchPath();
                }
            }
        }
        else
        {
            // Repeats every frame after death, keeping the cycle stopped and the weapons hidden.
            StopAllCoroutines();
            foreach (LookAtTarget weapon in weapons)
            {
                weapon.gameObject.SetActive(false);
            }
        }

        base.Update();
    }

    protected override void OnSpawned()
    {
        // Each spawn starts at Move with a fresh target search, and weapons hidden at death are
        // shown again.
        currentAction = Action.Move;
        stopSearchingForTargets = false;

        foreach (LookAtTarget weapon in weapons)
        {
            weapon.gameObject.SetActive(true);
        }
        StartCoroutine(PerformNextAction());
        base.OnSpawned();
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();

        StopAllCoroutines();
    }

    private IEnumerator PerformNextActionAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(PerformNextAction());
    }

    private IEnumerator PerformNextAction()
    {
        // Parks the navigator on the current position so every step begins standing still.
        isMoving = false;

        pathNavigator.destination = transform.position;
        pathNavigator.SearchPath();

        float timeUntilNextAction = 2f;

        // Don't move outside of room (walls and such)
        if (OutsideOfPlayingArea())
        {
            // Outside the room the enemy heads back in and re-checks after one second, without
            // advancing currentAction.
            MoveTowardsPlayingArea();
            timeUntilNextAction = 1f;
            yield return new WaitForSeconds(timeUntilNextAction);
            StartCoroutine(PerformNextAction());
            yield break;
        }

        CalculateTarget();

        switch (currentAction)
        {
            case Action.Move:
                if (target && target.gameObject.activeInHierarchy)
                {
                    MoveToTargetAlongRandomAxis();
                }
                else
                {
                    CalculateTarget();
                    if (target && target.gameObject.activeInHierarchy)
                    {
                        MoveToTargetAlongRandomAxis();
                    }
                }

                // Move time is random around timeToMoveFor; with the defaults it lies between 1.5
                // and 2.5 seconds.
                timeUntilNextAction = timeToMoveFor + Random.Range(-offsetTimeToMoveFor, offsetTimeToMoveFor);

                if (!losCheckEveryMovementFrame)
                {
                    // Otherwise currentAction stays Move, and only the sight check in Update moves
                    // the cycle on.
                    currentAction = Action.Stop;
                }
                break;
            case Action.Stop:
                if (HasLineOfSightToTarget())
                {
                    timeUntilNextAction = timeToWaitUntilFiring + Random.Range(-offsetTimeToWaitUntilFiring, offsetTimeToWaitUntilFiring);
                    currentAction = Action.Fire;
                }
                else
                {
                    // No sight line: the enemy moves again without a delay, repositioning until it
                    // can see the target.
                    timeUntilNextAction = 0f;
                    currentAction = Action.Move;
                }
                break;
            case Action.Fire:

                if (target && target.gameObject.activeInHierarchy)
                {
                    StartCoroutine(FireShots());
                    // Firing sets our action to Move again
                    // don't wait for another action in this coroutine
                    // also don't run PerformNextAction again
                    // Leave current state here
                    yield break;
                }
                else
                {
                    CalculateTarget();

                    if (target && target.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(FireShots());
                        // Firing sets our action to Move again
                        // don't wait for another action in this coroutine
                        // also don't run PerformNextAction again
                        // Leave current state here
                        yield break;
                    }
                    else
                    {
                        // Target lost between Stop and Fire: the cycle waits the after-firing
                        // time, then checks sight again.
                        currentAction = Action.Stop;
                        timeUntilNextAction = timeToWaitAfterFiring + Random.Range(-offsetTimeToWaitAfterFiring, offsetTimeToWaitAfterFiring);
                    }
                }
                break;
            default:
                break;
        }

        yield return new WaitForSeconds(timeUntilNextAction);

        // Each step starts the next, so the cycle runs until StopAllCoroutines ends it.
        StartCoroutine(PerformNextAction());
    }

    /// <summary>
    /// Move to target along either the vertical or horizontal axis.
    /// </summary>
    private void MoveToTargetAlongRandomAxis()
    {
        bool randomAxis = Random.Range(0, 2) == 0;
        Vector2 destination = Vector2.zero;

        if (randomAxis) // horizontal
        {
            // Horizontal moves go to the side edge beyond the target (x = 13.5 when the enemy is
            // left of it, -13.5 otherwise); vertical moves go to y = 7.75 or -8 the same way.
            // Callers check target first, since it is dereferenced here.
            destination = new Vector2((transform.position.x - target.position.x < 0f ? 13.5f : -13.5f), transform.position.y);
        }
        else // vertical
        {
            destination = new Vector2(transform.position.x, (transform.position.y - target.position.y < 0f ? 7.75f : -8f));
        }

        // The navigator is enabled just for the path request and then put back as it was, so even
        // a disabled navigator gets its new destination and path.
        bool wasEnabled = pathNavigator.enabled;
        pathNavigator.enabled = true;
        pathNavigator.destination = destination;
        pathNavigator.SearchPath();
        pathNavigator.enabled = wasEnabled;
        isMoving = true;
    }

    private bool HasLineOfSightToTarget()
    {
        if (!target || !target.gameObject.activeInHierarchy)
        {
            CalculateTarget();
        }

        if (!target || !target.gameObject.activeInHierarchy)
        {
            return false;
        }

        // Simple LOS Calc, not technically a full LOS, calculate based on x or y to player
        // if within distance to target
        Transform spawnPosition;
        // The ray starts where a bullet would: the first weapon's spawn point, else the facing
        // spawn point, else the enemy itself.
        if (weapons.Length > 0)
        {
            spawnPosition = weapons[0].bulletSpawnPosition;
        }
        else
        {
            if (directionBulletSpawn)
            {
                spawnPosition = directionBulletSpawn;
            }
            else
            {
                spawnPosition = transform;
            }
        }

        // Aims 0.25 units below the target's position.
        Vector2 direction = (new Vector3(target.position.x, target.position.y - 0.25f, target.position.z) - spawnPosition.position).normalized;

        Ray2D ray = new Ray2D(spawnPosition.position, direction);
        // A 0.5-radius circle cast on hitLayer; the first collider hit decides, so anything on
        // that layer between enemy and player blocks the sight line, and only a PlayerController
        // counts as seen.
        RaycastHit2D hit = Physics2D.CircleCast(ray.origin, 0.5f, ray.direction, losDistanceCheck, hitLayer);

        if (hit.collider != null)
        {
            if (hit.collider.GetComponent<PlayerController>())
            {
                return true;
            }
            return false;
        }
        return false;
    }

    private IEnumerator FireShots()
    {
        // Integer Random.Range excludes its max, hence the +1: shotsToFire 3 with offset 1 gives
        // 2, 3 or 4 shots, and offset 0 gives exactly shotsToFire. A count of zero or less skips
        // the loop but still waits and returns to Move.
        int shotsToFireThisRound = shotsToFire + Random.Range(-offsetShotsToFire, offsetShotsToFire + 1);

        // play audio clip only once if there is no timer between shots
        if (timeBetweenShots < Mathf.Epsilon)
        {
            AudioHandler.Instance.PlayClipAtLocation(fireSound, transform.position, fireSoundVolume);
        }

        for (int i = 0; i < shotsToFireThisRound; i++)
        {
            // Refreshes the target before every shot in case it became inactive.
            CalculateTarget();

            if (projectile && target)
            {

                // Built only while still null, so the source chosen on the first volley stays for
                // the life of the component.
                if (bulletSpawnPositions == null && weapons.Length > 0)
                {
                    bulletSpawnPositions = new Transform[weapons.Length];
                    for (int j = 0; j < weapons.Length; j++)
                    {
                        bulletSpawnPositions[j] = weapons[j].bulletSpawnPosition;
                    }
                }
                if (bulletSpawnPositions == null && directionBulletSpawn != null)
                {
                    bulletSpawnPositions = new Transform[] { directionBulletSpawn };
                }
                else if (bulletSpawnPositions == null)
                {
                    bulletSpawnPositions = new Transform[] { transform };
                }

                for (int j = 0; j < bulletSpawnPositions.Length; j++)
                {
                    // Without weapons each bullet aims straight at the target; with weapons it
                    // follows that weapon's local right axis instead.
                    Vector2 direction = (target.position - bulletSpawnPositions[j].position).normalized;
                    if (weapons.Length > 0)
                    {
                        direction = weapons[j].transform.right;
                    }

                    // Turns the direction into a z rotation: (0, 1) gives 90 degrees and (-1, 0)
                    // gives 180.
                    float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                    Quaternion bulletRotation = Quaternion.Euler(0f, 0f, angle);
                    if (scatterShots)
                    {
                        // Scatter adds a random turn within plus or minus scatterAngle.
                        bulletRotation *= Quaternion.Euler(new Vector3(0f, 0f, Random.Range(-scatterAngle, scatterAngle)));
                    }

                    if (muzzleFlash && weapons.Length > 0)
                    {
                        // The flip flags are cleared on each spawned flash so only bulletRotation
                        // sets its orientation.
                        Transform flash = PoolManager.Pools["Extra"].Spawn(muzzleFlash, weapons[j].muzzleFlashSpawnPosition.position, bulletRotation);
                        flash.GetComponent<SpriteRenderer>().flipX = false;
                        if (flash.GetComponent<LightingSpriteRenderer2D>())
                        {
                            flash.GetComponent<LightingSpriteRenderer2D>().flipX = false;
                        }
                    }

                    PoolManager.Pools["Projectile"].Spawn(projectile.transform, bulletSpawnPositions[j].position, bulletRotation);
                }

                // play audio clip for each time fired with a delay in between
                if (timeBetweenShots > Mathf.Epsilon)
                {
                    AudioHandler.Instance.PlayClipAtLocation(fireSound, transform.position, fireSoundVolume);
                }
            }

            if (i != shotsToFireThisRound - 1) // don't wait after out last shot
            {
                yield return new WaitForSeconds(timeBetweenShots);
            }
        }

        // This coroutine takes over from the PerformNextAction that started it, so it waits and
        // then restarts the cycle at Move.
        yield return new WaitForSeconds(timeToWaitAfterFiring + Random.Range(-offsetTimeToWaitAfterFiring, offsetTimeToWaitAfterFiring));

        currentAction = Action.Move;
        StartCoroutine(PerformNextAction());
    }

    private void CalculateTarget()
    {
        if (stopSearchingForTargets) return;

        // Searches only when the current target is missing or inactive, so a valid target is kept
        // even if another player comes closer.
        if (!target || !target.gameObject.activeInHierarchy)
        {
            PlayerController[] players = FindObjectsOfType<PlayerController>();

            if (players.Length == 0)
            {
                target = null;
                stopSearchingForTargets = true;
            }
            else if (players.Length == 1)
            {
                target = players[0].transform;
            }
            else
            {
                // More than one player, find closest
                float closestDistance = 100;
                for (int i = 0; i < players.Length; i++)
                {
                    float distance = (players[i].transform.position - transform.position).magnitude;
                    if (distance < closestDistance)
                    {
                        target = players[i].transform;
                        closestDistance = distance;
                    }
                }
            }
        }
    }

    private void SetAnimationTrigger()
    {
        // use desired velocity instead of velocity to control animations
        enemy.animator.SetBool("Moving", pathNavigator.desiredVelocity.x != 0f || pathNavigator.desiredVelocity.y != 0f);

        if (!target || !target.gameObject.activeInHierarchy)
        {
            return;
        }

        Vector2 direction = (target.position - transform.position).normalized;

        // Guest enemies use four-way facing states; the trigger fires only when layer 0 is not
        // already in that direction's idle or walk state, so lastDirectionFaced changes only on
        // real turns.
        if (GetComponent<Guest>())
        {
            string directionString = GetDirectionString(direction);

            int currentAnimatorState = enemy.animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            if (currentAnimatorState != Animator.StringToHash("Base Layer.GuestMale" + directionString + "Idle") &&
                currentAnimatorState != Animator.StringToHash("Base Layer.GuestMale" + directionString + "Walk"))
            {
                enemy.animator.SetTrigger(directionString);
                lastDirectionFaced = directionString;
            }
        }
        else if (weapons.Length > 0)
        {
            // don't set animation trigger too much
            if (enemy.animator.GetBool("FacingRight") == direction.x > 0f)
            {
                return;
            }

            enemy.animator.SetBool("FacingRight", direction.x > 0f);

            if (direction.x > 0f)
            {
                enemy.animator.SetTrigger("Right");
            }
            else
            {
                enemy.animator.SetTrigger("Left");
            }
        }
    }

    /// <summary>
    /// Picks the dominant axis within the direction's quadrant, with a 0.05 band of hysteresis: if
    /// the previous facing was the other axis and the components differ by less than 0.05, the
    /// previous facing wins. For (0.72, 0.69) after "Up", x leads by only 0.03, so it stays "Up".
    /// Each result also sets directionBulletSpawn, and zero components count as positive.
    /// </summary>
    private string GetDirectionString(Vector2 direction)
    {
        // pos, pos
        if (direction.x >= 0f && direction.y >= 0f)
        {
            if (direction.x > direction.y)
            {
                // Prefer up if currently facing up
                if (lastDirectionFaced == "Up")
                {
                    if (direction.x - direction.y < 0.05f)
                    {
                        directionBulletSpawn = upBulletSpawn;
                        return "Up";
                    }
                    else
                    {
                        directionBulletSpawn = rightBulletSpawn;
                        return "Right";
                    }
                }
                else
                {
                    directionBulletSpawn = rightBulletSpawn;
                    return "Right";
                }
            }
            else
            {
                if (lastDirectionFaced == "Right")
                {
                    if (direction.y - direction.x < 0.05f)
                    {
                        directionBulletSpawn = rightBulletSpawn;
                        return "Right";
                    }
                    else
                    {
                        directionBulletSpawn = upBulletSpawn;
                        return "Up";
                    }
                }
                else
                {
                    directionBulletSpawn = upBulletSpawn;
                    return "Up";
                }
            }
        }
        // neg, pos
        else if (direction.x < 0f && direction.y >= 0f)
        {
            // In the left half, -x is the horizontal magnitude compared against y.
            if ((-1f * direction.x) > direction.y)
            {
                if (lastDirectionFaced == "Up")
                {
                    if ((-1f * direction.x) - direction.y < 0.05f)
                    {
                        directionBulletSpawn = upBulletSpawn;
                        return "Up";
                    }
                    else
                    {
                        directionBulletSpawn = leftBulletSpawn;
                        return "Left";
                    }
                }
                else
                {
                    directionBulletSpawn = leftBulletSpawn;
                    return "Left";
                }
            }
            else
            {
                if (lastDirectionFaced == "Left")
                {
                    if (direction.y - (-1f * direction.x) < 0.05f)
                    {
                        directionBulletSpawn = leftBulletSpawn;
                        return "Left";
                    }
                    else
                    {
                        directionBulletSpawn = upBulletSpawn;
                        return "Up";
                    }
                }
                else
                {
                    directionBulletSpawn = upBulletSpawn;
                    return "Up";
                }
            }
        }
        // neg, neg
        else if (direction.x < 0f && direction.y < 0f)
        {
            // Both components are negated here so magnitudes are compared as in the other
            // quadrants.
            if ((-1f * direction.x) > (-1f * direction.y))
            {
                if (lastDirectionFaced == "Down")
                {
                    if ((-1f * direction.x) - (-1f * direction.y) < 0.05f)
                    {
                        directionBulletSpawn = downBulletSpawn;
                        return "Down";
                    }
                    else
                    {
                        directionBulletSpawn = leftBulletSpawn;
                        return "Left";
                    }
                }
                else
                {
                    directionBulletSpawn = leftBulletSpawn;
                    return "Left";
                }
            }
            else
            {
                if (lastDirectionFaced == "Left")
                {
                    if ((-1f * direction.y) - (-1f * direction.x) < 0.05f)
                    {
                        directionBulletSpawn = leftBulletSpawn;
                        return "Left";
                    }
                    else
                    {
                        directionBulletSpawn = downBulletSpawn;
                        return "Down";
                    }
                }
                else
                {
                    directionBulletSpawn = downBulletSpawn;
                    return "Down";
                }
            }
        }
        // pos, neg
        else
        {
            // The lower-right case compares x against -y, the vertical magnitude.
            if (direction.x > (-1f * direction.y))
            {
                if (lastDirectionFaced == "Down")
                {
                    if (direction.x - (-1f * direction.y) < 0.05f)
                    {
                        directionBulletSpawn = downBulletSpawn;
                        return "Down";
                    }
                    else
                    {
                        directionBulletSpawn = rightBulletSpawn;
                        return "Right";
                    }
                }
                else
                {
                    directionBulletSpawn = rightBulletSpawn;
                    return "Right";
                }
            }
            else
            {
                if (lastDirectionFaced == "Right")
                {
                    if ((-1f * direction.y) - direction.x < 0.05f)
                    {
                        directionBulletSpawn = rightBulletSpawn;
                        return "Right";
                    }
                    else
                    {
                        directionBulletSpawn = downBulletSpawn;
                        return "Down";
                    }
                }
                else
                {
                    directionBulletSpawn = downBulletSpawn;
                    return "Down";
                }
            }
        }
    }
}
