using UnityEngine;
using System.Collections;
using PathologicalGames;
using Rewired;
using Pathfinding;
using yaSingleton;
using UnityEngine.Serialization;
using Time = UnityEngine.Time;

public class PineappleQueen : EnemyBoss
{
    [Header("Queena Colada")]
    [SerializeField] private EnemyProjectile darkProjectilePrefab;
    [SerializeField] private EnemyProjectile normalProjectilePrefab;
    [SerializeField] private float fireClipVolume = 0.5f;

    [SerializeField] private SpriteRenderer[] spriteRenderers;
    [SerializeField] private Vector3[] movementPositions;
    [SerializeField] private Transform rodPosition;

    [SerializeField] private AudioClip fireClip;

    [Header("Hurt")]
    [SerializeField] private float hurtCooldown = 2.0f;
    [SerializeField] private float hurtCooldownRange = 1.5f;
    [SerializeField] private AudioClip hurtAudioClip;
    [SerializeField] private float hurtAudioVolume;

    [SerializeField] private GameObject characterLight;

    [Header("RandomScatter")]
    [SerializeField] private bool shouldScatterShots = true;
    [SerializeField] private float scatterAngle = 5.0f;
    [SerializeField] private float timeBetweenErraticShots = 0.1f;

    [Header("Ring")]
    [SerializeField] private int numberOfRingProjectiles = 24;
    [SerializeField] private float timeBetweenRings = 1.0f;

    [Header("Wave")]
    [SerializeField] private float waveScatterAngle = 40f;
    [SerializeField] private float angleBetweenProjectiles = 2f;
    [SerializeField] private float timeBetweenWaveShots = 0.05f;

    [Header("Intro")]
    [SerializeField] private float startWaitTime = 12.5f;

    [Header("Explosion")]
    [SerializeField] private Transform explosion;
    [SerializeField] private AudioClip explosionSound;
    [SerializeField] private Transform finalExplosion;
    [SerializeField] private AudioClip finalExplosionSound;

    [Header("Blood Pool")]
    [SerializeField] private float bloodPoolRadius = 2.5f;
    [SerializeField] private float bloodPoolDuration = 4.0f;
    [SerializeField] private float explosionVolume = 0.4f;

    [SerializeField] private float finalExplosionVolume = 0.6f;
    
    private float countWaitTime = 0;
    private Vector3 previousPosition;
    [HideInInspector]
    public Vector3 targetPosition;
    private AIPath pathNavigator;
    [HideInInspector]
    public Transform target;
    private bool isFiring = false;
    private bool isEnraged = false;
    private float enrageWaitTime = 3f;
    private PQFace face;
    private PQRod rod;
    private PQLimbs limbs;
    private PQBody body;
    private bool canPlayHurt = true;
    private bool isShaking = false;
    private Vector3 originalPosition;
    private bool firstTimeFiringAfterEnraged = true;
    [HideInInspector]
    public BossState state;
    Enemy enemy;

    /// <summary>
    /// Animations call a method to let me know when I am done with charging
    /// </summary>
    public void DoneCharging()
    {
        FireAtPlayer();
    }

    /// <summary>
    /// Animations call a method to let me know when I am done with laser
    /// </summary>
    public void DoneFiringLaser()
    {
        state = BossState.Move;
        // The next move is always a Move here, because state is set before the one second delay
        // runs out.
        Invoke("MakeNextMove", 1);
    }

    protected override void Awake()
    {
        base.Awake();
        pathNavigator = GetComponent<AIPath>();
        face = GetComponentInChildren<PQFace>();
        rod = GetComponentInChildren<PQRod>();
        limbs = GetComponentInChildren<PQLimbs>();
        body = GetComponentInChildren<PQBody>();
        // Only the first renderer's material is saved, and every renderer gets it back after a
        // flash, so all renderers are expected to share one material.
        originalMaterial = spriteRenderers[0].sharedMaterial;
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // only start the intro sequence when I carry a PreRuntimePoolItem
        if (GetComponent<PreRuntimePoolItem>())
        {
            // The boss starts standing still in Pause; after startWaitTime, MakeNextMove turns
            // Pause into Attack and picks a target.
            state = BossState.Pause;
            pathNavigator.maxSpeed = movementSpeed;
            pathNavigator.destination = transform.position;
            pathNavigator.canMove = false;

            previousPosition = transform.position;
            // The dialog opens at 5.6 s and runs 6.9 s, ending near 12.5 s, the default
            // startWaitTime.
            Invoke("ShowDialog", 5.6f);
            Invoke("MakeNextMove", startWaitTime);
            Invoke("StartSequenceComplete", startWaitTime);
            GUIContainer.Instance.HealthGUI.EnableBossHealth();
        }
    }

    private void ShowDialog()
    {
        DialogCoordinator.Instance.ShowQueenDialog(6.9f);
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();
        // Firing and death coroutines are stopped on despawn so a pooled copy does not come back
        // still firing; Invokes are not cancelled here.
        StopAllCoroutines();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        // if I am not dead
        if (!hasDied)
        {
            // fill up the boss health bar during the intro
            if (countWaitTime < startWaitTime)
            {
                countWaitTime += Time.deltaTime;
                if (countWaitTime < startWaitTime)
                {
                    // The intro bar is capped at 0.99 until the wait ends, so reaching full shows
                    // the fight has begun. With a 12.5 s wait, 6.25 s shows 0.495.
                    GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Min((countWaitTime / startWaitTime) * .99f, .99f));
                }
                else
                {
                    GUIContainer.Instance.HealthGUI.SetBossHealth(1f);
                }
            }

            // if my health is below 1/3 and I'm not enraged, then let's do all the enraged stuff
            if (isEnraged == false && (health < (startHealth / 3f)))
            {
                // stop all invokes harmlessly
                CancelInvoke();

                // stop resting position animations for her rod
                rod.Reset();

                // stop idle face
                face.SetPQFaceAggro();
                face.SetPQFaceAttack();

                limbs.Aggro();

                // cancel current firing mode
                isFiring = false;

                state = BossState.Move;

                isEnraged = true;
                pathNavigator.maxSpeed = movementSpeed * 2f;

                // fire a little faster
                timeBetweenErraticShots = timeBetweenErraticShots * 0.75f;

                // do the final enrage move
                pathNavigator.canSearch = false;
                pathNavigator.canMove = false;

                // don't get hurt right away
                isInvincible = true;

                // make the next move in 3 seconds
                Invoke("MakeNextMove", enrageWaitTime);

                // don't get hurt right away
                Invoke("RemoveInvincibility", enrageWaitTime);

                // start flashing red 
                StartCoroutine(StartFlashingRed());

            }
            // if we finished our previous movement, let's attack
            else if (state == BossState.Move && pathNavigator.canSearch == true && pathNavigator.reachedDestination == true)
            {
                state = BossState.Pause;
                pathNavigator.canSearch = false;
                MakeNextMove();
            }
        }
        // if I died I should shake until my death effect is done
        else if (isShaking)
        {
            float step = 2f * Time.deltaTime;
            // shake around my origin position
            transform.position = Vector3.MoveTowards(transform.position, (originalPosition + (Random.insideUnitSphere * .125f)), step);
        }
    }

    /// <summary>
    /// I have movement, attack, guard, and pausing phases
    /// Some of these are continuous, others lead to another state
    /// </summary>
    private void MakeNextMove()
    {
        switch (state)
        {
            case BossState.Move:
                MoveToRandomMovementPosition();
                break;
            case BossState.Attack:
                PrepareForAttack();
                break;
            case BossState.Guard:
                // this is the default do-almost-nothing state
                break;
            case BossState.Pause:
                // Pause always leads to Attack a second later, with the target picked at that
                // point.
                state = BossState.Attack;
                FindTargetPlayer();
                // why is this maneuver a state lol
                Invoke("MakeNextMove", 1);
                break;
        }
    }

    /// <summary>
    /// Everytime I finish a move, I pick a random location off a list of choices by way of moving on the PathfindingGrid
    /// </summary>
    private void MoveToRandomMovementPosition()
    {
        if (movementPositions.Length > 0)
        {
            // get the final point
            targetPosition = movementPositions[Random.Range(0, movementPositions.Length)];

            // make sure it's NOT the same point I ended up on
            if (targetPosition == previousPosition)
            {
                MoveToRandomMovementPosition();
            }
            // if it's a different point from last time, save it as my previous, and then move there
            else
            {
                previousPosition = targetPosition;
                pathNavigator.canMove = true;
                pathNavigator.destination = targetPosition;
                pathNavigator.canSearch = true;
            }
        }
    }

    protected override void Hit(Vector3 hitPosition, Quaternion rotation, Vector2 knockbackDirection,
        float knockbackPower, float knockbackDuration)
    {
        base.Hit(hitPosition, rotation, knockbackDirection, knockbackPower, knockbackDuration);

        if (canPlayHurt)
        {
            face.SetHurt();

            // The limbs' hurt pose plays only when she is not moving.
            if (state != BossState.Move)
            {
                limbs.Hurt();
            }

            if (hurtAudioClip)
            {
                AudioHandler.Instance.PlayClipAtLocation(hurtAudioClip, transform.position, hurtAudioVolume, 1f, true);
            }
            
            canPlayHurt = false;
            // The next hurt sound and face can come 0.5 to 3.5 s later with the defaults of 2 and
            // 1.5.
            StartCoroutine(ResetHurt());
        }

        // as I get hurt, lower my max health display
        GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Max((health / startHealth), .015f));
    }
    private void RemoveInvincibility()
    {
        isInvincible = false;
        limbs.Reset();
    }

    /// <summary>
    /// Play the death aniation after finishing all the death certificate paperwork.
    /// </summary>
    protected override void TriggerDeathAnimationOrDespawn()
    {
        pathNavigator.canMove = false;
        rod.Death();
        face.Death();
        limbs.Aggro();
    }

    private void PrepareForAttack()
    {
        // play animation
        rod.RaiseRod();
        limbs.Aggro();
        face.SetPQFaceAggro();
    }

    public void StartAttack()
    {
        // get attack firing modes
        FireAtPlayer();
        face.SetPQFaceAttack();
    }

    public void StopAttack()
    {
        isFiring = false;
    }

    /// <summary>
    /// She made it back to her position rod, let's get ready for the next move. The delay between state clumps feels good.
    /// </summary>
    public void RecoveredFromAttack()
    {
        state = BossState.Move;
        if (!isEnraged)
        {
            // if enraged, just leave her mouth open
            face.SetPQFaceIdle();
        }
        limbs.Reset();
        Invoke("MakeNextMove", 1);
    }

    private void FireAtPlayer()
    {
        // sometimes the target died
        if (target && target.gameObject.activeInHierarchy)
        {
            StartFiring();
        }
        else
        {
            FindTargetPlayer();
            if (target && target.gameObject.activeInHierarchy)
            {
                StartFiring();
            }
        }
    }

    private void StartFiring()
    {
        isFiring = true;
        // The first attack after enraging is always the erratic shots; after that, three patterns
        // are picked evenly.
        if (isEnraged && firstTimeFiringAfterEnraged)
        {
            StartCoroutine(FireErratically());
            firstTimeFiringAfterEnraged = false;
        }
        else if (isEnraged)
        {
            int chosenAttack = Random.Range(0, 3);
            if (chosenAttack == 0)
            {
                StartCoroutine(FireRings());
            }
            else if (chosenAttack == 1)
            {
                StartCoroutine(FireWaves());
            }
            else
            {
                StartCoroutine(FireErratically());
            }
        }
        else
        {
            // Before enraging, erratic shots never happen; rings and waves each have a 50 percent
            // chance.
            int chosenAttack = Random.Range(0, 2);
            if (chosenAttack == 0)
            {
                StartCoroutine(FireRings());
            }
            else
            {
                StartCoroutine(FireWaves());
            }
        }

    }
    private void FindTargetPlayer()
    {
        // The target is cleared first, so with no players left it stays null and the firing
        // coroutines do not shoot.
        target = null;
        var players = FindObjectsOfType<PlayerController>();
        if (players.Length == 0)
        {
            return;
        }

        if (players.Length == 1)
        {
            target = players[0].transform;
        }
        else
        {
            // pick a random player character
            int chosenIndex = Random.Range(0, players.Length);
            target = players[chosenIndex].transform;
        }
    }

    /// <summary>
    /// Holdover method. Play a backscene animation if I need or whatever. You can't leave animation things in Boss #1
    /// because that's the one I made tests things with, and I don't remember where all I did that.
    /// </summary>
    private void StartSequenceComplete()
    {
        face.StartBehavior();
    }

    /// <summary>
    /// I don't announce myself too aggressively every time I get hit, and I add a bit of randomness to when I do
    /// </summary>
    private IEnumerator ResetHurt()
    {
        yield return new WaitForSeconds(hurtCooldown + Random.Range(-hurtCooldownRange, hurtCooldownRange));
        canPlayHurt = true;
    }

    /// <summary>
    /// A shotgunny firing pattern. It's erratic in that there is no rhythm or order for the high speed firing.
    /// </summary>
    /// <returns></returns>
    private IEnumerator FireErratically()
    {
        // Every firing loop runs until StopAttack or enrage clears isFiring, and stops early once
        // she dies.
        while (isFiring)
        {
            if (hasDied)
            {
                yield break;
            }
            if (target && target.gameObject.activeInHierarchy)
            {
                Vector2 differenceVector = (target.position - rodPosition.position).normalized;
                float angle = Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg;

                Quaternion shotRotation = Quaternion.Euler(0.0f, 0.0f, angle);
                if (shouldScatterShots)
                {
                    // When she is high or low on the map, above 6 or below -6 on y, the spread is
                    // halved, so the default 5 becomes plus or minus 2.5 degrees.
                    if (transform.position.y > 6f || transform.position.y < -6f)
                    {
                        shotRotation *= Quaternion.Euler(new Vector3(0.0f, 0.0f, Random.Range(-scatterAngle / 2, scatterAngle / 2)));
                    }
                    else
                    {
                        shotRotation *= Quaternion.Euler(new Vector3(0.0f, 0.0f, Random.Range(-scatterAngle, scatterAngle)));
                    }

                }

                // When enraged, each shot has an even chance of being dark or normal.
                Transform projectile = PoolManager.Pools["Projectile"].Spawn(isEnraged ? ((Random.Range(0, 2) == 0) ? darkProjectilePrefab.transform : normalProjectilePrefab.transform) : normalProjectilePrefab.transform, rodPosition.position, shotRotation);
                projectile.GetComponent<Projectile>().SetLayerAbovePlayer(1f);

                AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, fireClipVolume, 1f, true);
            }

            // firing 10 times a second is pretty fast. 
            yield return new WaitForSeconds(timeBetweenErraticShots);
        }
    }

    /// <summary>
    /// When enraged, I alternate between rings of different projectiles. This is attack #2
    /// </summary>
    /// <returns></returns>
    private IEnumerator FireRings()
    {
        int totalRings = 0;
        while (isFiring)
        {
            if (hasDied)
            {
                yield break;
            }
            if (target && target.gameObject.activeInHierarchy)
            {
                EnemyProjectile projectile;

                // When enraged, rings alternate dark and normal, starting with dark on ring 0.
                if (isEnraged && totalRings % 2 == 0)
                {
                    projectile = darkProjectilePrefab;
                }
                else
                {
                    projectile = normalProjectilePrefab;
                }

                for (int i = 0; i < numberOfRingProjectiles; i++)
                {
                    // With 24 projectiles, shots are spaced 15 degrees apart around the full
                    // circle, starting at 0 degrees.
                    Quaternion shotRotation = Quaternion.Euler(0.0f, 0.0f, (360f / numberOfRingProjectiles) * i);
                    Transform projectileTransform = PoolManager.Pools["Projectile"].Spawn(projectile.transform, rodPosition.position, shotRotation);
                    projectileTransform.GetComponent<Projectile>().SetLayerAbovePlayer(1f);
                }
                AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, fireClipVolume, 1f, true);
            }

            if (isEnraged)
            {
                // When enraged, a 1 s ring gap becomes 0.5 s.
                yield return new WaitForSeconds(timeBetweenRings / 2);
            }
            else
            {
                yield return new WaitForSeconds(timeBetweenRings);
            }
            totalRings++;
        }
    }

    /// <summary>
    /// I like this firing pattern. It moves up and down in its poor scanning of the player.
    /// </summary>
    private IEnumerator FireWaves()
    {
        float firingAngle = waveScatterAngle;
        bool goingDown = true;

        EnemyProjectile projectile = normalProjectilePrefab;

        while (isFiring)
        {
            if (hasDied)
            {
                yield break;
            }

            if (target && target.gameObject.activeInHierarchy)
            {
                Vector2 differenceVector = (target.position - rodPosition.position).normalized;
                float angle = Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg;

                Quaternion shotRotation = Quaternion.Euler(0.0f, 0.0f, angle);
                shotRotation *= Quaternion.Euler(new Vector3(0.0f, 0.0f, firingAngle));

                Transform projectileTransform = PoolManager.Pools["Projectile"].Spawn(projectile.transform, rodPosition.position, shotRotation);

                projectileTransform.GetComponent<Projectile>().SetLayerAbovePlayer(1f);

                AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, fireClipVolume, 1f, true);
            }

            if (goingDown)
            {
                // The angle goes past the edge by less than one step, then gets clamped. With 40
                // and 2 it sweeps 40 down to -40 and back, about 41 shots each way.
                if (firingAngle > -waveScatterAngle)
                {
                    firingAngle -= angleBetweenProjectiles;
                }
                else
                {
                    firingAngle = -waveScatterAngle;
                    goingDown = false;
                    // going up, fire dark projectiles
                    if (isEnraged)
                    {
                        projectile = darkProjectilePrefab;
                    }
                }
            }
            else
            {
                if (firingAngle < waveScatterAngle)
                {
                    firingAngle += angleBetweenProjectiles;
                }
                else
                {
                    firingAngle = waveScatterAngle;
                    goingDown = true;
                    // going down, fire normal projectiles
                    if (isEnraged)
                    {
                        projectile = normalProjectilePrefab;
                    }
                }
            }

            if (isEnraged)
            {
                yield return new WaitForSeconds(timeBetweenWaveShots / 2);
            }
            else
            {
                yield return new WaitForSeconds(timeBetweenWaveShots);
            }
        }
    }
    protected override void Flash()
    {
        // While the flash cooldown runs, more hits do not flash again.
        if (flashPlayable == false)
        {
            return;
        }

        flashPlayable = false;

        if (!tempMaterial)
        {
            // The copied flash material is also used by the red flash coroutines; they need a hit
            // to have made it first.
            tempMaterial = new Material(flashMaterial);
        }

        tempMaterial.SetColor("_Color", Color.white);
        foreach (SpriteRenderer sr in spriteRenderers)
        {
            sr.material = tempMaterial;
        }

        if (restoreMaterialCoroutine != null)
        {
            StopCoroutine(restoreMaterialCoroutine);
        }

        restoreMaterialCoroutine = StartCoroutine(RestoreMaterial(0.1f));
    }

    /// <summary>
    /// Return to my original material after my flash time is over.
    /// </summary>
    /// <param name="restoreTime">How long did it take to flash, presumably that's how long I'd like to wait for this method.</param>
    /// <returns></returns>
    protected override IEnumerator RestoreMaterial(float restoreTime)
    {
        yield return new WaitForSeconds(restoreTime);
        foreach (SpriteRenderer sr in spriteRenderers)
        {
            sr.material = originalMaterial;
        }
        // The flash cooldown starts only after the material is restored, so a stopped restore also
        // leaves the cooldown unstarted.
        StartCoroutine(FlashCooldown());
    }

    protected override void DisableAndChangeLayersForDeath()
    {
        // empty the boss health display
        GUIContainer.Instance.HealthGUI.SetBossHealth(0f);

        if (rvoController)
        {
            rvoController.enabled = false;
        }

        gameObject.layer = LayerMask.NameToLayer("Dead");
    }

    /// <summary>
    /// LateUpdate is very quickly after Update, rendering is a bit after that. I don't remember why I moved off
    /// of the Update method
    /// </summary>
    protected override void LateUpdate()
    {
    }

    protected override void SpawnPickups()
    {
        // spawn a bunch of explosions
        StartCoroutine(SpawnPickupsAfterTime());
        StartCoroutine(StartExplosionsAfterTime());
        StartCoroutine(StartFlashingDeathRed());
    }

    private IEnumerator StartExplosionsAfterTime()
    {
        // wait 3 seconds
        yield return new WaitForSeconds(3);

        // play animation
        body.Death();

        // death shake
        originalPosition = transform.position;
        isShaking = true;


        // spawn explosions at a random distance until the time runs out
        float timeToExplode = 4.6f;
        float timePassed = 0;

        while (timePassed < timeToExplode)
        {
            Vector3 randomOffset = new Vector3(transform.position.x + Random.Range(-1.5f, 1.5f), 
                                               transform.position.y + Random.Range(-3f, 3f), transform.position.z);
            PoolManager.Pools["Extra"].Spawn(explosion, randomOffset, Quaternion.identity);
            AudioHandler.Instance.PlayClipAtLocation(explosionSound, randomOffset, explosionVolume, 1f, false);
            
            // spawn an effect every third of a second
            yield return new WaitForSeconds(1f / 3f);
            timePassed += 1f / 3f;
        }

        // spawn the final explosion
        PoolManager.Pools["Extra"].Spawn(finalExplosion, transform.position, Quaternion.identity);
        AudioHandler.Instance.PlayClipAtLocation(finalExplosionSound, transform.position, finalExplosionVolume, 1f, true);
    }

    // stolen from Enemy for her enraged flash
    private IEnumerator StartFlashingRed()
    {
        // The red flash keeps going until death, once a second, changing sprite colors for 0.1 s.
        while (hasDied == false)
        {
            // This needs tempMaterial to exist already, which only happens after a hit has
            // flashed.
            tempMaterial.SetColor("_Color", Color.red);

            // save just my sprite renderers, not the shadow
            foreach (SpriteRenderer sr in spriteRenderers)
            {
                sr.color = Color.red;
            }

            // this flash is just with colors
            StartCoroutine(RestoreSpriteRenderer(0.1f));
            yield return new WaitForSeconds(1f);
        }

    }

    private IEnumerator RestoreSpriteRenderer(float time)
    {
        yield return new WaitForSeconds(time);

        foreach (SpriteRenderer sr in spriteRenderers)
        {
            sr.color = Color.white;
        }
    }

    private IEnumerator StartFlashingDeathRed()
    {
        // 27 red flashes, 0.3 s apart over 8 s, each restoring the material after 0.05 s.
        float timeToFlash = 8;
        float timePassed = 0;

        while (timePassed < timeToFlash)
        {
            tempMaterial.SetColor("_Color", Color.red);

            foreach (SpriteRenderer sr in spriteRenderers)
            {
                sr.material = tempMaterial;
            }

            if (restoreMaterialCoroutine != null)
            {
                StopCoroutine(restoreMaterialCoroutine);
            }

            restoreMaterialCoroutine = StartCoroutine(RestoreMaterial(0.05f));
            yield return new WaitForSeconds(0.3f);
            timePassed += 0.3f;
        }
    }

    /// <summary>
    /// I needed to delay my pickups a little bit for the death effects
    /// </summary>
    private IEnumerator SpawnPickupsAfterTime()
    {
        yield return new WaitForSeconds(8);
        // Index 2 is skipped and stays visible; the array needs at least four renderers or this
        // throws.
        spriteRenderers[0].gameObject.SetActive(false);
        spriteRenderers[1].gameObject.SetActive(false);
        spriteRenderers[3].gameObject.SetActive(false);
        shadow.gameObject.SetActive(false);
        characterLight.gameObject.SetActive(false);
        isShaking = false;
        AudioHandler.Instance.PlayClipAtLocation(deathSound, transform.position, deathSoundVolume, 1f, false);
        
        if (deathRemainsFX.Length > 0)
        {
            for (int i = 0; i < deathRemainsFX.Length; i++)
            {
                // if there is a particle system, make the particles go away from the player
                if (deathRemainsFX[i].GetComponent<ParticleSystem>())
                {
                    // The 210 degree X rotation is only for particle effects, which are named here
                    // as the ones sent away from the player.
                    PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.Euler(210, 0, 0));
                }
                else
                {
                    PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.identity);
                }
            }
        }
        base.SpawnPickups();
    }

    /// <summary>
    /// Draw blood pools, but start them after a longer delay so they don't show up right away
    /// </summary>
    /// <returns>yield object</returns>
    protected override IEnumerator DrawBloodPools(Transform bloodPool)
    {
        float time = 0;
        // The pools wait 8 s to line up with the remains and pickups. The first pool uses the
        // final-scale range at the center; later pools spread within an ellipse 0.6 times as tall,
        // 2.5 units below the boss.
        yield return new WaitForSeconds(8);
        while (time < bloodPoolDuration)
        {
            if (time == 0)
            {
                Transform firstBloodPool = PoolManager.Pools["Extra"].Spawn(bloodPool, new Vector3(transform.position.x, transform.position.y - 2.5f, transform.position.z), Quaternion.identity);
                float firstRandomScale = Random.Range(bloodPoolScale.finalScaleMin, bloodPoolScale.finalScaleMax);
                firstBloodPool.localScale = new Vector3(firstRandomScale, firstRandomScale, firstBloodPool.localScale.z);
                // A negative death number sorts pools from later deaths under earlier ones.
                firstBloodPool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
                firstBloodPool.GetComponent<SpriteRenderer>().color = bloodPoolColor;
                yield return new WaitForSeconds(bloodPoolsPerSecond);
                time += bloodPoolsPerSecond;
            }
            else
            {
                Vector2 random = Random.insideUnitCircle * new Vector2(1f, 0.6f) * (Random.Range(0, bloodPoolRadius));
                Transform anotherBloodPool = PoolManager.Pools["Extra"].Spawn(bloodPool, new Vector3(transform.position.x + random.x, transform.position.y - 2.5f + random.y, transform.position.z), Quaternion.identity);
                float secondRandomScale = Random.Range(bloodPoolScale.scaleMin, bloodPoolScale.scaleMax);
                anotherBloodPool.localScale = new Vector3(secondRandomScale, secondRandomScale, anotherBloodPool.localScale.z);
                anotherBloodPool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
                anotherBloodPool.GetComponent<SpriteRenderer>().color = bloodPoolColor;
                yield return new WaitForSeconds(bloodPoolsPerSecond);
                time += bloodPoolsPerSecond;
            }
        }
    }

    public enum BossState
    {
        Attack, Move, Guard, Pause
    }
}
