/*
 * Runs a boss enemy through a scripted intro and then an endless move, stop and fire cycle against
 * the players. When Start finds a PreRuntimePoolItem, the guns are hidden and the enemy walks to a
 * fixed point. Update notices the arrival and starts the sweep, in which a temporary target flips
 * from side to side, one volley is fired and the guns fade in. Once StartNormalBehavior is called,
 * PerformNextAction and FireShots hand control back and forth by starting each other as
 * coroutines, with currentAction carrying the next step between them. Each frame Update turns the
 * health ratio into enrageStage, which changes how FireShots aims and how fast
 * MoveToTargetAlongRandomAxis moves.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;

public class PeachBehavior : EnemyBehavior
{
    [Header("Move Stop Shoot")]
    [SerializeField] private Transform upBulletSpawn;
    [SerializeField] private Transform downBulletSpawn;
    [SerializeField] private Transform leftBulletSpawn;
    [SerializeField] private Transform rightBulletSpawn;
    [SerializeField] private Projectile projectile;
    [SerializeField] private AudioClip fireSound;
    [Range(0f, 1f), SerializeField] private float fireSoundVolume = 0.3f;
    /// <summary>
    /// Shots per round are shotsToFire plus a random whole number from -offsetShotsToFire to
    /// +offsetShotsToFire inclusive, so 3 with an offset of 1 gives 2, 3 or 4.
    /// </summary>
    [SerializeField] private int shotsToFire = 1;
    [SerializeField] private int offsetShotsToFire;
    [SerializeField] private bool scatterShots;
    /// <summary>
    /// When this is below Mathf.Epsilon, FireShots plays the fire sound once per round instead of
    /// once per shot.
    /// </summary>
    [SerializeField] private float timeBetweenShots = 0.25f;
    /// <summary>
    /// Half-width in degrees of the random spread added to each shot when scatterShots is set;
    /// enrage stage 2 replaces it with 30.
    /// </summary>
    [SerializeField] private float scatterAngle = 5f;
    [SerializeField] private Transform muzzleFlash;
    [SerializeField] private LayerMask hitLayer;
    /// <summary>
    /// Move time is this plus a uniform random value within the offset, so 2 with an offset of 0.5
    /// gives 1.5 to 2.5 seconds.
    /// </summary>
    [SerializeField] private float timeToMoveFor = 2.0f;
    [SerializeField] private float offsetTimeToMoveFor = 0.5f;
    /// <summary>
    /// When set, Update cuts movement short as soon as the player is seen, and the Move action no
    /// longer moves on to Stop by itself.
    /// </summary>
    [SerializeField] private bool losCheckEveryMovementFrame;
    [SerializeField] private float timeToWaitUntilFiring = 2.0f;
    [SerializeField] private float offsetTimeToWaitUntilFiring = 0.5f;
    [SerializeField] private float timeToWaitAfterFiring = 2.0f;
    [SerializeField] private float offsetTimeToWaitAfterFiring = 0.5f;
    /// <summary>
    /// Length of the circle cast used by HasLineOfSightToTarget.
    /// </summary>
    [SerializeField] private float losDistanceCheck = 50f;

    /// <summary>
    /// The step the next PerformNextAction run will carry out; FireShots sets it back to Move after
    /// each round.
    /// </summary>
    private Action currentAction;
    /// <summary>
    /// Bullets from this gun are put on a layer above the player.
    /// </summary>
    [SerializeField] private LookAtTarget frontGun;
    /// <summary>
    /// Usually a player's transform, but during the intro it is a temporary object that
    /// TurnLeftAndRight destroys.
    /// </summary>
    [HideInInspector] public Transform target;
    /// <summary>
    /// Built on the first shot and reused after that; when guns exist, index i matches weapons[i].
    /// </summary>
    private Transform[] bulletSpawnPositions;
    /// <summary>
    /// Set only as a side effect of GetDirectionString and used as a fallback aim origin.
    /// </summary>
    private Transform directionBulletSpawn;
    /// <summary>
    /// Gives GetDirectionString some hysteresis, so facing does not flicker near a diagonal.
    /// </summary>
    private string lastDirectionFaced;
    private PeachGun[] weapons;
    private bool isMoving = false;
    private bool isDoingIntro = true;
    /// <summary>
    /// Once no player is found, CalculateTarget stops searching until OnSpawned clears this flag.
    /// </summary>
    private bool stopSearchingForTargets = false;
    private int enrageStage; //0 = normal, 1 = revolve shots

    private enum Action
    {
        Move,
        Stop,
        Fire
    }

    public void StartNormalBehavior()
    {
        // Leaves the intro and starts the action loop after a short delay, beginning with a move.
        currentAction = Action.Move;
        StartCoroutine(PerformNextActionAfterDelay(0.1f));
        isDoingIntro = false;
    }

    /// <summary>
    /// Left empty so speed is set only by the intro and by MoveToTargetAlongRandomAxis.
    /// </summary>
    public override void UpdateMovementSpeed()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        // Filled once and reused everywhere; because includeInactive is not passed, guns on
        // inactive children at this point are left out.
        weapons = GetComponentsInChildren<PeachGun>();
    }

    protected override void Start()
    {
        base.Start();
        // The intro runs only for the pre-placed pool item; spawned copies begin in OnSpawned
        // instead.
        if (GetComponent<PreRuntimePoolItem>())
        {
            foreach (var gun in weapons)
            {
                gun.gameObject.SetActive(false);
            }

            currentAction = Action.Stop;
            isDoingIntro = true;

            // PerformNextAction sets maxSpeed to 0 whenever it runs, so the intro walk needs its
            // speed restored here.
            pathNavigator.maxSpeed = enemy.movementSpeed;
            StartCoroutine(InitialMovementDownwards());
        }
    }

    protected override void Update()
    {
        if (!enemy.hasDied)
        {
            if (isDoingIntro)
            {
                SetAnimationTrigger();
                // isMoving becomes true only after InitialMovementDownwards asks for a path, and
                // hasPath keeps a stale reachedDestination from ending the walk before a path
                // exists.
                if (isMoving && pathNavigator.reachedDestination && pathNavigator.hasPath)
                {
                    isMoving = false;
                    // Zero speed holds the enemy in place for the sweep, since the navigator keeps
                    // its path.
                    pathNavigator.maxSpeed = 0;
                    StartCoroutine(StartSweeps());
                }
            }
            else
            {
                SetAnimationTrigger();

                // Searches only when the current target is missing or inactive, so calling it
                // every frame is cheap while a player is held.
                CalculateTarget();

                #region Enrage Stage Count
                // The stage is worked out again every frame from the health fraction: above 0.67
                // is stage 0, a ratio of 0.5 gives stage 1, and 0.33 or less gives stage 2.
                if (enemy.health / enemy.startHealth > 0.67f)
                {
                    enrageStage = 0;
                }
                else if (enemy.health / enemy.startHealth > 0.33f && enemy.health / enemy.startHealth <= 0.67f)
                {
                    enrageStage = 1;
                }
                else
                {
                    // The red flash starts only on the frame the stage first becomes 2, so it is
                    // not restarted every frame while health stays low. It runs on the Peach, so
                    // the StopAllCoroutines of a sighting below does not end it.
                    if (enrageStage != 2)
                    {
                        enemy.StartCoroutine(GetComponent<Peach>().StartFlashingRed());
                    }

                    enrageStage = 2;
                }
                #endregion

                if (isMoving)
                {
                    // Cancels this component's coroutines, including pending waits and a running
                    // FireShots, and goes straight to Stop, which finds the line of sight again
                    // and moves on to Fire.
                    if (losCheckEveryMovementFrame && HasLineOfSightToTarget())
                    {
                        StopAllCoroutines();
                        currentAction = Action.Stop;
                        StartCoroutine(PerformNextAction());
                    }
                    else if (pathNavigator.enabled && pathNavigator.reachedDestination)
                    {
                        if (target && target.gameObject.activeInHierarchy)
                        {
                            MoveToTargetAlongRandomAxis();
                        }
                        else
                        {
                            // Retries once with a freshly found player and stays still if there is
                            // none.
                            CalculateTarget();

                            if (target && target.gameObject.activeInHierarchy)
                            {
                                MoveToTargetAlongRandomAxis();
                            }
                        }
                    }
                    else if (pathNavigator.enabled && !pathNavigator.hasPath)
                    {
                        // Asks for a path again when the navigator has none while the enemy should
                        // be moving.
                        pathNavigator.SearchPath();
                    }
                }
            }
        }
        else
        {
            // While dead, this runs every frame, so the enabled check makes sure each gun is
            // turned off and changes layer only once.
            StopAllCoroutines();

            foreach (var gun in weapons)
            {
                if (gun.enabled)
                {
                    gun.enabled = false;
                    gun.ChangeLayer();
                }
            }
        }

        // Runs in both the alive and the dead branch.
        base.Update();
    }

    protected override void OnSpawned()
    {
        // A pooled respawn starts the cycle over at Move and lets target searching run again.
        currentAction = Action.Move;
        stopSearchingForTargets = false;

        foreach (var gun in weapons)
        {
            // Guns hidden by the intro path in Start are shown again here.
            gun.gameObject.SetActive(true);
        }

        StartCoroutine(PerformNextAction());
        base.OnSpawned();
    }

    private IEnumerator InitialMovementDownwards()
    {
        // After a short pause, the navigator is enabled just long enough to set a destination and
        // ask for a path, then its earlier enabled state is put back.
        yield return new WaitForSeconds(0.5f);
        bool pathNavigatorStatus = pathNavigator.enabled;
        pathNavigator.enabled = true;
        pathNavigator.destination = new Vector3(0f, 3f, 0f);
        pathNavigator.SearchPath();
        pathNavigator.enabled = pathNavigatorStatus;
        // Arms the arrival check in Update's intro branch.
        isMoving = true;
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();
        // Stops the action loop so it does not keep running while the object sits in the pool.
        StopAllCoroutines();
    }

    private IEnumerator PerformNextActionAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(PerformNextAction());
    }

    private IEnumerator StartSweeps()
    {
        // A throwaway target placed to the right at nearly the enemy's own height;
        // SetAnimationTrigger turns toward it, and TurnLeftAndRight moves and destroys it.
        target = new GameObject("tempTarget").transform;
        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        StartCoroutine(TurnLeftAndRight());

        yield return new WaitForSeconds(1f);
        foreach (var weapon in weapons)
        {
            weapon.gameObject.SetActive(true);
            // Kept high during the sweep and set back to 10 at the end of TurnLeftAndRight.
            weapon.weaponRotationLerpMultiplier = 100f;
        }
        // Fades the guns from transparent to fully opaque over 3 seconds.
        StartCoroutine(WeaponFade(1f, 3f));
    }

    /// <summary>
    /// Flips the temporary target between x = 10 and x = -10 at shrinking intervals of 0.2, then
    /// 0.1, then 0.05 seconds.
    /// </summary>
    private IEnumerator TurnLeftAndRight()
    {
        yield return new WaitForSeconds(0.5f);
        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.2f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.2f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.2f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        // Fires one volley in the middle of the fast flips; because isDoingIntro is still true,
        // FireShots returns after shooting and does not start the loop.
        StartCoroutine(FireShots());

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.1f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(-10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(0.05f);

        target.position = new Vector3(10f, transform.position.y + 0.06f, 0f);
        yield return new WaitForSeconds(1f);

        foreach (var weapon in weapons)
        {
            weapon.weaponRotationLerpMultiplier = 10f;
        }

        DialogCoordinator.Instance.ShowPeachDialog(6.5f);
        // Once destroyed, target compares as null, so the next CalculateTarget picks a real
        // player.
        Destroy(target.gameObject);
    }

    /// <summary>
    /// Each run stops movement, carries out currentAction, waits, and then starts a new copy of
    /// itself, except for Fire, where FireShots starts the next run instead.
    /// </summary>
    private IEnumerator PerformNextAction()
    {
        isMoving = false;
        pathNavigator.maxSpeed = 0;

        float timeUntilNextAction = 2f;

        // Recovers position first and tries again after 1 second, leaving currentAction as it was.
        if (OutsideOfPlayingArea())
        {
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
                // Retries once with a freshly found player; with none, no movement starts but the
                // move timer still runs.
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

                timeUntilNextAction = timeToMoveFor + Random.Range(-offsetTimeToMoveFor, offsetTimeToMoveFor);

                if (!losCheckEveryMovementFrame)
                {
                    currentAction = Action.Stop;
                }
                break;
            case Action.Stop:
                // With the player in sight it waits and then fires; without, it returns to Move
                // with no wait.
                if (HasLineOfSightToTarget())
                {
                    timeUntilNextAction = timeToWaitUntilFiring + Random.Range(-offsetTimeToWaitUntilFiring, offsetTimeToWaitUntilFiring);
                    currentAction = Action.Fire;
                }
                else
                {
                    timeUntilNextAction = 0f;
                    currentAction = Action.Move;
                }
                break;
            case Action.Fire:
                // FireShots restarts the loop itself, so this run ends here and two loops never
                // overlap from this path.
                if (target && target.gameObject.activeInHierarchy)
                {
                    StartCoroutine(FireShots());
                    yield break;
                }
                else
                {
                    CalculateTarget();

                    if (target && target.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(FireShots());
                        yield break;
                    }
                    else
                    {
                        // No player to shoot, so it waits out the post-fire delay and checks for a
                        // line of sight again.
                        currentAction = Action.Stop;
                        timeUntilNextAction = timeToWaitAfterFiring + Random.Range(-offsetTimeToWaitAfterFiring, offsetTimeToWaitAfterFiring);
                    }
                }
                break;
        }

        yield return new WaitForSeconds(timeUntilNextAction);
        StartCoroutine(PerformNextAction());
    }

    /// <summary>
    /// Picks the x or y axis with equal odds and heads for the arena edge on that axis on the
    /// player's side. For example, at x = 2 with the player at x = 5, 2 - 5 &lt; 0, so the
    /// destination is (13.5, current y). The caller must make sure target is not null.
    /// </summary>
    private void MoveToTargetAlongRandomAxis()
    {
        bool alongXAxis = Random.Range(0, 2) == 0;
        Vector2 targetLocation;
        if (alongXAxis)
        {
            float xValue;
            if (transform.position.x - target.position.x < 0f)
            {
                xValue = 13.5f;
            }
            else
            {
                xValue = -13.5f;
            }

            targetLocation = new Vector2(xValue, transform.position.y);
        }
        else
        {
            float yValue;
            if (transform.position.y - target.position.y < 0f)
            {
                yValue = 7.75f;
            }
            else
            {
                yValue = -8f;
            }

            targetLocation = new Vector2(transform.position.x, yValue);
        }
        // Same pattern as the intro: enable the navigator to ask for a path, then put its enabled
        // state back.
        bool pathNavigatorStatus = pathNavigator.enabled;
        pathNavigator.enabled = true;
        pathNavigator.maxSpeed = enemy.movementSpeed;
        if (enrageStage == 2)
        {
            // In stage 2 the enemy moves 5 units faster than its base speed.
            pathNavigator.maxSpeed += 5f;
        }
        pathNavigator.destination = targetLocation;
        pathNavigator.SearchPath();
        pathNavigator.enabled = pathNavigatorStatus;
        isMoving = true;
    }

    /// <summary>
    /// Returns true only when the first hitLayer collider in a 0.5-radius circle cast toward the
    /// target belongs to a player, so any other hitLayer collider in the way blocks sight.
    /// </summary>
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

        // The cast starts from the first gun's bullet spawn, or the facing spawn point, or the
        // enemy itself, in that order of preference.
        Transform weaponPosition;
        if (weapons.Length > 0)
        {
            weaponPosition = weapons[0].bulletSpawnPosition;
        }
        else if (directionBulletSpawn)
        {
            weaponPosition = directionBulletSpawn;
        }
        else
        {
            weaponPosition = transform;
        }
        // Aims 0.25 below the target's pivot.
        Vector2 direction = (new Vector3(target.position.x, target.position.y - 0.25f, target.position.z) - weaponPosition.position).normalized;
        Ray2D ray = new Ray2D(weaponPosition.position, direction);
        RaycastHit2D rayHit = Physics2D.CircleCast(ray.origin, 0.5f, ray.direction, losDistanceCheck, hitLayer.value);

        if (rayHit.collider != null)
        {
            if (rayHit.collider.GetComponent<PlayerController>())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    private IEnumerator FireShots()
    {
        // The int overload of Random.Range excludes its upper bound, hence the + 1 that makes the
        // offset inclusive.
        int shotsToFireThisRound = shotsToFire + Random.Range(-offsetShotsToFire, offsetShotsToFire + 1);
        float modifiedScatterAngle = scatterAngle;

        // With no interval between shots the whole round sounds as one shot, so the sound plays
        // only once here.
        if (timeBetweenShots < Mathf.Epsilon)
        {
            AudioHandler.Instance.PlayClipAtLocation(fireSound, transform.position, fireSoundVolume);
        }

        // From stage 1 on, half of the rounds are a fan: each shot turns every gun's aim by an
        // angle running from -60 degrees up in steps of 120 / n. For n = 4 the angles are -60,
        // -30, 0 and 30.
        if (enrageStage >= 1 && Random.Range(0, 2) == 0)
        {
            CalculateTarget();
            // The fan aims at the target position taken once at the start of the round.
            Vector3 targetPosition = target.position;

            float originalAngle = 60f;
            float angle = -originalAngle;
            for (int i = 0; i < shotsToFireThisRound; i++)
            {
                if (projectile && target)
                {
                    // Lazy set-up shared with the normal round below: gun bullet spawns if there
                    // are guns, otherwise the facing spawn point, otherwise the enemy itself.
                    if (bulletSpawnPositions == null && weapons.Length > 0)
                    {
                        bulletSpawnPositions = new Transform[weapons.Length];
                        for (int bulletSpawnCount = 0; bulletSpawnCount < weapons.Length; bulletSpawnCount++)
                        {
                            bulletSpawnPositions[bulletSpawnCount] = weapons[bulletSpawnCount].bulletSpawnPosition;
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

                    for (int bulletSpawnPositionsCount = 0; bulletSpawnPositionsCount < bulletSpawnPositions.Length; bulletSpawnPositionsCount++)
                    {
                        Vector2 direction = (targetPosition - bulletSpawnPositions[bulletSpawnPositionsCount].position).normalized;
                        if (weapons.Length > 0)
                        {
                            // When guns exist, each shot follows the gun's own facing, its right
                            // vector, instead of the straight line to the target.
                            direction = weapons[bulletSpawnPositionsCount].transform.right;
                        }
                        // Turns the direction into a z angle; for example (0, 1) gives 90 degrees.
                        float zRotationAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                        Quaternion zRotation = Quaternion.Euler(0f, 0f, zRotationAngle);
                        zRotation *= Quaternion.Euler(new Vector3(0f, 0f, angle));

                        if (muzzleFlash)
                        {
                            Transform flash = PoolManager.Pools["Extra"].Spawn(muzzleFlash, weapons[bulletSpawnPositionsCount].muzzleFlashSpawnPosition.position, zRotation);
                            flash.GetComponent<SpriteRenderer>().flipX = false;
                            if (flash.GetComponent<LightingSpriteRenderer2D>())
                            {
                                flash.GetComponent<LightingSpriteRenderer2D>().flipX = false;
                            }
                        }
                        Transform newBullet = PoolManager.Pools["Projectile"].Spawn(projectile.transform, bulletSpawnPositions[bulletSpawnPositionsCount].position, zRotation);
                        if (weapons[bulletSpawnPositionsCount] == frontGun)
                        {
                            newBullet.GetComponent<Projectile>().SetLayerAbovePlayer(0.5f);
                        }
                    }

                    if (!(timeBetweenShots < Mathf.Epsilon))
                    {
                        AudioHandler.Instance.PlayClipAtLocation(fireSound, transform.position, fireSoundVolume);
                    }
                }

                // There is no wait after the last shot, so the post-fire delay starts right away.
                if (i != shotsToFireThisRound - 1)
                {
                    yield return new WaitForSeconds(timeBetweenShots);
                }
                angle += (originalAngle * 2) / shotsToFireThisRound;
            }
            // After the round it waits, queues a move, and half the time drops the target so that
            // CalculateTarget picks a player again.
            yield return new WaitForSeconds(timeToWaitAfterFiring + Random.Range(-offsetTimeToWaitAfterFiring, offsetTimeToWaitAfterFiring));
            currentAction = Action.Move;
            if (Random.Range(0, 2) == 0)
            {
                target = null;
            }
            StartCoroutine(PerformNextAction());
            yield break;
        }

        // Stage 2 doubles the shots and widens the spread to ±30 degrees, although the spread
        // applies only when scatterShots is set.
        if (enrageStage == 2)
        {
            shotsToFireThisRound *= 2;
            modifiedScatterAngle = 30f;
        }

        for (int i = 0; i < shotsToFireThisRound; i++)
        {
            // Unlike the fan, the normal round looks for a target again before every shot.
            CalculateTarget();
            if (projectile && target)
            {
                if (bulletSpawnPositions == null && weapons.Length > 0)
                {
                    bulletSpawnPositions = new Transform[weapons.Length];
                    for (int bulletSpawnCount = 0; bulletSpawnCount < weapons.Length; bulletSpawnCount++)
                    {
                        bulletSpawnPositions[bulletSpawnCount] = weapons[bulletSpawnCount].bulletSpawnPosition;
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

                for (int bulletSpawnPositionsCount = 0; bulletSpawnPositionsCount < bulletSpawnPositions.Length; bulletSpawnPositionsCount++)
                {
                    Vector2 direction = (target.position - bulletSpawnPositions[bulletSpawnPositionsCount].position).normalized;
                    if (weapons.Length > 0)
                    {
                        direction = weapons[bulletSpawnPositionsCount].transform.right;
                    }
                    float zRotationAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                    Quaternion zRotation = Quaternion.Euler(0f, 0f, zRotationAngle);
                    // Each gun's shot gets its own random spread.
                    if (scatterShots)
                    {
                        zRotation *= Quaternion.Euler(new Vector3(0f, 0f, Random.Range(-modifiedScatterAngle, modifiedScatterAngle)));
                    }
                    if (muzzleFlash)
                    {
                        Transform flash = PoolManager.Pools["Extra"].Spawn(muzzleFlash, weapons[bulletSpawnPositionsCount].muzzleFlashSpawnPosition.position, zRotation);
                        flash.GetComponent<SpriteRenderer>().flipX = false;
                        if (flash.GetComponent<LightingSpriteRenderer2D>())
                        {
                            flash.GetComponent<LightingSpriteRenderer2D>().flipX = false;
                        }
                    }
                    Transform newBullet = PoolManager.Pools["Projectile"].Spawn(projectile.transform, bulletSpawnPositions[bulletSpawnPositionsCount].position, zRotation);
                    // Compares against the gun at the same index, which relies on
                    // bulletSpawnPositions following the order of weapons.
                    if (weapons[bulletSpawnPositionsCount] == frontGun)
                    {
                        newBullet.GetComponent<Projectile>().SetLayerAbovePlayer(0.5f);
                    }
                }

                if (!(timeBetweenShots < Mathf.Epsilon))
                {
                    AudioHandler.Instance.PlayClipAtLocation(fireSound, transform.position, fireSoundVolume);
                }
            }

            if (i != shotsToFireThisRound - 1)
            {
                yield return new WaitForSeconds(timeBetweenShots);
            }
        }

        // During the intro the volley is a one-off, and StartNormalBehavior starts the loop later.
        if (isDoingIntro)
        {
            yield break;
        }
        yield return new WaitForSeconds(timeToWaitAfterFiring + Random.Range(-offsetTimeToWaitAfterFiring, offsetTimeToWaitAfterFiring));
        currentAction = Action.Move;
        if (Random.Range(0, 2) == 0)
        {
            target = null;
        }
        StartCoroutine(PerformNextAction());
    }

    /// <summary>
    /// Keeps the current target while it is active. Otherwise it searches all PlayerController
    /// objects: with none it gives up for good, with one it takes that player, and with more it
    /// picks index 0 or 1 at random.
    /// </summary>
    private void CalculateTarget()
    {
        if (stopSearchingForTargets)
        {
            return;
        }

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
                int chosenTarget = Random.Range(0, 2);
                target = players[chosenTarget].transform;
            }
        }
    }

    private void SetAnimationTrigger()
    {
        // Moving is true whenever the navigator wants any velocity, even while maxSpeed is 0.
        enemy.animator.SetBool("Moving", pathNavigator.desiredVelocity.x != 0f || pathNavigator.desiredVelocity.y != 0f);
        
        if (!target || !target.gameObject.activeInHierarchy)
        {
            return;
        }

        Vector3 direction = (target.position - transform.position).normalized;
        // Objects with a Guest component face one of four directions. Others turn left or right,
        // and only when they have guns.
        if (GetComponent<Guest>())
        {
            string directionName = GetDirectionString(direction);
            int hashCode = enemy.animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            // Fires the direction trigger only when the animator is not already in that
            // direction's Idle or Walk state, so the state is not restarted every frame.
            if (hashCode != Animator.StringToHash("Base Layer.GuestMale" + directionName + "Idle") &&
                hashCode != Animator.StringToHash("Base Layer.GuestMale" + directionName + "Walk"))
            {
                enemy.animator.SetTrigger(directionName);
                lastDirectionFaced = directionName;
            }
        }
        else
        {
            if (weapons.Length > 0)
            {
                // Sets the bool and fires a trigger only when the side changes, not every frame.
                if (enemy.animator.GetBool("FacingRight") == (direction.x > 0f))
                {
                    return;
                }
                enemy.animator.SetBool("FacingRight", (direction.x > 0f));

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
    }

    /// <summary>
    /// Picks the quadrant, then the larger axis. If the last facing was the other axis and the two
    /// components differ by less than 0.05, the old facing is kept. For example, (0.72, 0.69) after
    /// "Up" stays "Up" because 0.72 - 0.69 = 0.03. It also sets directionBulletSpawn to match the
    /// result.
    /// </summary>
    private string GetDirectionString(Vector2 direction)
    {
        if (direction.x >= 0f && direction.y >= 0f)
        {
            if (direction.x > direction.y)
            {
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
        else if (direction.x < 0f && direction.y >= 0f)
        {
            if (-1f * direction.x > direction.y)
            {
                if (lastDirectionFaced == "Up")
                {
                    if (-1f * direction.x - direction.y < 0.05f)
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
        else if (direction.x < 0 && direction.y < 0)
        {
            if (-1f * direction.x > -1f * direction.y)
            {
                if (lastDirectionFaced == "Down")
                {
                    if (-1f * direction.x - -1f * direction.y < 0.05f)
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
                    if (-1f * direction.y - -1f * direction.x < 0.05f)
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
        else
        {
            if (direction.x > -1f * direction.y)
            {
                if (lastDirectionFaced == "Down")
                {
                    if (direction.x - -1f * direction.y < 0.05f)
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
                    if (-1f * direction.y - direction.x < 0.05f)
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

    /// <summary>
    /// Raises each gun's material alpha from 0 toward aValue over aTime seconds, one step per
    /// frame; reading .material gives each renderer its own material instance.
    /// </summary>
    private IEnumerator WeaponFade(float aValue, float aTime)
    {
        float alpha = 0f;
        for (float t = 0f; t < 1f; t += Time.deltaTime / aTime)
        {
            Color newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue, t));
            foreach (var weapon in weapons)
            {
                weapon.GetComponent<SpriteRenderer>().material.color = newColor;
            }
            yield return null;
        }
    }
}
