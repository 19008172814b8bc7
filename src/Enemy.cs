/*
 * Runs an enemy's health, hit reactions, death and rewards, and resets it for reuse from object
 * pools. ReceiveDirectDamage subtracts damage and may reduce the attacking player's super meter.
 * CheckForDeath then sends the hit to either Hit (stun, knockback, flash, sound, effects) or
 * Death. Death moves the body to the dead layer and queues a knockback that LateUpdate applies. It
 * also grants score, experience and crystal pickups, draws blood pools, and plays the death
 * animation or despawns. OnSpawned restores the values Awake captured, and other components read
 * the shared hasDied and isStunned flags.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding.RVO;
using PathologicalGames;
using UnityEngine;
using yaSingleton;

public class Enemy : MovingObject
{
    [Header("Enemy")]
    public string prefabName;
    [SerializeField] public float health = 3f;
    [SerializeField] public int pointValue = 100;
    /// <summary>
    /// Percent of incoming knockback power ignored: power 200 with resistance 25 becomes 150.
    /// </summary>
    [Range(0, 100)] [SerializeField] public float knockbackPowerResistance;
    [Header("Stun/Knockback/Pierce")]
    [SerializeField] private bool canBeStunned = true;
    [SerializeField] private float knockbackDrag = 0.5f;
    [SerializeField] private float deathKnockbackDrag = 5f;
    [SerializeField] private float deathKnockbackMultiplier = 2f;
    [SerializeField] public bool isPierceable = true;

    [Header("Drops")]
    [SerializeField] private Vector2 pickupOffset = new Vector2(0f, 0f);
    [SerializeField] protected Pickup[] crystalPickups;
    /// <summary>
    /// Percent chances in the same order as crystalPickups, read cumulatively in SpawnPickups.
    /// </summary>
    [SerializeField] protected float[] crystalPickupChances;
    /// <summary>
    /// Percent chance of a crystal drop; each full 100 guarantees one drop before the remainder is
    /// rolled.
    /// </summary>
    [SerializeField] public float crystalDropChance = 5f;
    [SerializeField] public int experienceValue = 1;

    [Header("FX")]
    [SerializeField] private GameObject hitFX;
    [SerializeField] private AudioClip hitSound;
    [Range(0, 1)] [SerializeField] private float hitSoundVolume = 0.3f;
    [SerializeField] protected AudioClip deathSound;
    [Range(0, 1)] [SerializeField] protected float deathSoundVolume = 0.5f;
    [SerializeField] private bool interactableAfterDeath;
    [SerializeField] private float deathChangeColorMinSpeed = 0.5f;
    [SerializeField] private float deathChangeColorTimer = 0.5f;
    [SerializeField] private bool shouldChangeLayerAfterDeath = true;
    [SerializeField] protected GameObject[] deathRemainsFX;
    [SerializeField] protected GameObject bloodPool;
    [SerializeField] protected Color bloodPoolColor;
    /// <summary>
    /// DrawBloodPools also compares the sprite color against this value to know the body has
    /// settled.
    /// </summary>
    [SerializeField] protected Color deathColor = new Color(25f / 255f, 54f / 255f, 76f / 255f, 1);
    [SerializeField] protected BloodPoolScale bloodPoolScale;
    /// <summary>
    /// Used as the wait in seconds between successive blood pools.
    /// </summary>
    [SerializeField] protected float bloodPoolsPerSecond = 0.05f;
    [SerializeField] protected Vector2 bloodPoolOffset = new Vector2(0, 0);
    [SerializeField] public Material flashMaterial;
    /// <summary>
    /// Extra wait after the flash material is removed before another flash may play.
    /// </summary>
    [SerializeField] private float flashCooldown;
    [SerializeField] private PhysicsMaterial2D deathPhysicsMaterial;
    [SerializeField] private Color flashColor = Color.white;

    /// <summary>
    /// Gates score, experience, pickups and super reduction for this enemy.
    /// </summary>
    [HideInInspector] public bool shouldDropXp = true;
    [HideInInspector] public SpriteRenderer spriteRenderer;
    [HideInInspector] public Animator animator;

    [HideInInspector] public bool isStunned;
    [HideInInspector] public bool hasDied;
    [HideInInspector] public bool shouldReduceSuper;
    private Coroutine removeStunCoroutine;
    protected Coroutine restoreMaterialCoroutine;
    protected bool flashPlayable = true;

    List<ParticleCollisionEvent> collisionEvents;
    [HideInInspector] public Material originalMaterial;
    protected RVOController rvoController;
    private LightingSource2D lightSource;
    private LightingCollider2D lightCollider;
    private Vector2 deathKnockbackDirection;
    private PhysicsMaterial2D originalPhysicsMaterial;
    private bool shouldDoDeathKnockback;
    private bool lightSourceOriginallyEnabled;
    private bool lightColliderOriginallyEnabled;
    private bool hasSetDeathColor;
    /// <summary>
    /// Health after the floor and two-player multipliers; OnSpawned restores it on each reuse.
    /// </summary>
    [HideInInspector] public float startHealth;
    private float startKnockbackPowerResistance;
    private float deathKnockbackPower;
    private int startLayer;
    /// <summary>
    /// This enemy's place in the room's death order, used to sort its blood pools.
    /// </summary>
    protected int deathNumber;
    /// <summary>
    /// Created once per instance from flashMaterial and reused for every later flash.
    /// </summary>
    [HideInInspector] public Material tempMaterial;
    [HideInInspector] public float slowPercentage;
    protected Collider2D[] myColliders;
    /// <summary>
    /// While set, ReceiveDirectDamage ignores all damage.
    /// </summary>
    protected bool isInvincible;

    #region public
    public void ReceiveDirectDamage(float damage, Vector3 hitPosition, Quaternion rotation, Vector2 knockbackDirection, float knockbackPower, float knockbackDuration, bool shouldUseDeathFX, int playerId)
    {
        if (hasDied || isInvincible) return;

        health -= damage;

        if (shouldDropXp || shouldReduceSuper)
        {
            // Super is reduced only by damage the enemy could absorb: health 1 hit for 3 leaves
            // health -2, so damageTaken is 3 + (-2) = 1.
            float damageTaken = damage;
            if (health < Mathf.Epsilon)
            {
                damageTaken += health; //negative number added because health is negative, need bonus/excess damage if over kill
            }

            // Player id 0 maps to player1 and 1 to player2; any other id reduces no super meter.
            if (playerId == 0)
            {
                if (Singleton<GameCoordinator>.Instance.player1)
                {
                    Singleton<GameCoordinator>.Instance.player1.GetComponent<PlayerSuper>().ReduceSuperByDamage(damageTaken, true);
                }
            }
            else if (playerId == 1)
            {
                if (Singleton<GameCoordinator>.Instance.player2)
                {
                    Singleton<GameCoordinator>.Instance.player2.GetComponent<PlayerSuper>().ReduceSuperByDamage(damageTaken, true);
                }
            }
        }

        // A killing blow goes to Death instead of Hit, so it gets no stun or hit effects.
        if (!CheckForDeath(playerId, knockbackDirection, knockbackPower, shouldUseDeathFX))
        {
            Hit(hitPosition, rotation, knockbackDirection, knockbackPower, knockbackDuration);            
        }
    }

    public void AddSlow(float slowPercentValue)
    {
        if (hasDied) return;
        // A new slow replaces the old one rather than stacking: 20 then 30 leaves 30.
        slowPercentage = slowPercentValue;
        EnemyBehavior enemyBehavior = GetComponent<EnemyBehavior>();
        if (enemyBehavior)
        {
            enemyBehavior.UpdateMovementSpeed();
        }
    }

    public void RemoveSlow()
    {
        // The slow is cleared before the death check, so a dead enemy still ends with zero slow,
        // though its speed is not recomputed.
        slowPercentage = 0;
        if (hasDied) return;

        EnemyBehavior enemyBehavior = GetComponent<EnemyBehavior>();
        if (enemyBehavior)
        {
            enemyBehavior.UpdateMovementSpeed();
        }
    }
    #endregion
    #region unity
    protected override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        rvoController = GetComponent<RVOController>();
        lightSource = GetComponentInChildren<LightingSource2D>();
        lightCollider = GetComponent<LightingCollider2D>();

        // Original physics material, sprite material, layer and light states are captured here so
        // OnSpawned can put them back.
        if (rb2d)
        {
            originalPhysicsMaterial = rb2d.sharedMaterial;
        }

        // Health is scaled per floor and again for two players: base 3, floor multiplier 1.5 and
        // two-player multiplier 2 give 9.
        health *= Singleton<GameCoordinator>.Instance.enemyFloorHpMultipliers[Singleton<GameCoordinator>.Instance.currentFloor];
        if (Singleton<GameCoordinator>.Instance.isTwoPlayer)
        {
            health *= Singleton<GameCoordinator>.Instance.twoPlayerHPMultiplier;
        }
        startHealth = health;

        if (spriteRenderer)
        {
            originalMaterial = spriteRenderer.sharedMaterial;
        }
        // Includes colliders on children; SetDeathColor disables them and OnSpawned turns them
        // back on.
        myColliders = GetComponentsInChildren<Collider2D>();
        startKnockbackPowerResistance = knockbackPowerResistance;
        startLayer = gameObject.layer;
        lightSourceOriginallyEnabled = lightSource ? lightSource.enabled : false;
        lightColliderOriginallyEnabled = lightCollider ? lightCollider.enabled : false;
    }

    protected virtual void Start()
    {

    }

    protected virtual void LateUpdate()
    {
        // Death only records the knockback, and it is applied here after that frame's updates.
        // Power 10 with multiplier 2 sets a speed of 20 times the direction's length.
        if (shouldDoDeathKnockback)
        {
            rb2d.velocity = deathKnockbackDirection * deathKnockbackPower * deathKnockbackMultiplier;
            rb2d.drag = deathKnockbackDrag;
            shouldDoDeathKnockback = false;
        }

        // The body only turns to the death color once it has slowed below
        // deathChangeColorMinSpeed. An enemy without a Rigidbody2D never gets it here.
        if (hasDied && !hasSetDeathColor)
        {
            if (rb2d)
            {
                if (rb2d.velocity.magnitude < deathChangeColorMinSpeed)
                {
                    StartCoroutine(SetDeathColor(deathChangeColorTimer));
                    hasSetDeathColor = true;
                }
            }
        }
    }

    /// <summary>
    /// Pooled enemies are reused, so every death change is undone here: health, flags, slow,
    /// material, drag, layer, lights, colliders, color, sorting layer and avoidance.
    /// </summary>
    protected virtual void OnSpawned()
    {
        hasDied = false;
        health = startHealth;
        isStunned = false;
        shouldDropXp = true;
        hasSetDeathColor = false;
        shouldDoDeathKnockback = false;
        flashPlayable = true;
        slowPercentage = 0f;
        if (spriteRenderer)
        {
            // Assigning the shared material also drops any flash material left on the sprite.
            spriteRenderer.sharedMaterial = originalMaterial;
        }
        knockbackPowerResistance = startKnockbackPowerResistance;
        if (animator)
        {
            animator.enabled = true;
        }

        if (rb2d)
        {
            rb2d.drag = 0f;
            rb2d.sharedMaterial = originalPhysicsMaterial;
        }

        gameObject.layer = startLayer;
        if (lightSource)
        {
            lightSource.enabled = lightSourceOriginallyEnabled;
        }
        if (lightCollider)
        {
            lightCollider.enabled = lightColliderOriginallyEnabled;
        }
        foreach (Collider2D collider in myColliders)
        {
            collider.enabled = true;
        }
        if (spriteRenderer)
        {
            spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
            spriteRenderer.sortingLayerName = "Player";
        }
        if (rvoController)
        {
            rvoController.enabled = true;
        }
    }

    protected virtual void OnDespawned()
    {
        // Stops pending stun, flash, blood pool and death color coroutines so none of them touch
        // the object after it returns to the pool.
        StopAllCoroutines();
        if (animator)
        {
            // A pending Dead trigger would otherwise fire as soon as the enemy is spawned again.
            animator.ResetTrigger("Dead");
        }
    }
    #endregion
    protected virtual void Hit(Vector3 hitPosition, Quaternion rotation, Vector2 knockbackDirection, float knockbackPower, float knockbackDuration)
    {
        // A new stunning hit cancels the earlier stun timer so the stun lasts from this hit; a hit
        // that does not stun leaves the timer running.
        if (removeStunCoroutine != null && canBeStunned && knockbackDuration > Mathf.Epsilon)
        {
            StopCoroutine(removeStunCoroutine);
        }
        // Order is stun and knockback, then flash, sound and the optional hit effect.
        StunAndKnockbackIfNeeded(knockbackDirection, knockbackPower, knockbackDuration);
        Flash();
        AudioHandler.Instance.PlayClipAtLocation(hitSound, transform.position, hitSoundVolume);

        if (hitFX)
        {
            // The effect is turned to match the knockback angle and parented to the enemy so it
            // follows it.
            PoolManager.Pools["Extra"].Spawn(hitFX, hitPosition, Quaternion.Euler(Angle(knockbackDirection) - 90, 90, 0), transform);
        }

    }

    /// <summary>
    /// Returns the clockwise angle from +Y in degrees, in the range 0 to 360: (0,1) gives 0, (1,0)
    /// gives 90, (0,-1) gives 180 and (-1,0) gives 360 - 90 = 270.
    /// </summary>
    public static float Angle(Vector2 direction)
    {
        if (direction.x < 0)
        {
            return 360 - (Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg * -1);
        }
        else
        {
            return Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
        }
    }

    #region flash
    protected virtual void Flash()
    {
        // Only one flash can run at a time; hits during the flash or its cooldown show no flash.
        if (!flashPlayable)
        {
            return;
        }
        flashPlayable = false;

        if (!tempMaterial)
        {
            tempMaterial = new Material(flashMaterial);
        }
        tempMaterial.SetColor("_Color", flashColor);
        // The instance material is set here, and RestoreMaterial puts originalMaterial back after
        // 0.1 seconds.
        spriteRenderer.material = tempMaterial;

        // The restore timer restarts from this flash.
        if (restoreMaterialCoroutine != null)
        {
            StopCoroutine(restoreMaterialCoroutine);
        }
        restoreMaterialCoroutine = StartCoroutine(RestoreMaterial(0.1f));
    }

    protected virtual IEnumerator RestoreMaterial(float restoreTime)
    {
        yield return new WaitForSeconds(restoreTime);
        spriteRenderer.material = originalMaterial;
        // The cooldown starts only after the restore, so flashes are at least 0.1 s plus
        // flashCooldown apart.
        StartCoroutine(FlashCooldown());
    }

    protected virtual IEnumerator FlashCooldown()
    {
        yield return new WaitForSeconds(flashCooldown);
        flashPlayable = true;
    }
    #endregion
    #region stun
    private void StunAndKnockbackIfNeeded(Vector2 knockbackDirection, float knockbackPower, float knockbackDuration)
    {
        if (canBeStunned && knockbackDuration > Mathf.Epsilon)
        {
            // Knockback only happens together with a stun; resistance 40 turns power 10 into 6.
            knockbackPower = knockbackPower - (knockbackPower * (knockbackPowerResistance / 100));
            // Static bodies are stunned but never pushed.
            if (rb2d && rb2d.bodyType != RigidbodyType2D.Static)
            {
                rb2d.velocity = knockbackDirection * knockbackPower;
                rb2d.drag = knockbackDrag;
            }
            isStunned = true;
            // The handle is kept so a later stunning hit can cancel this timer.
            removeStunCoroutine = StartCoroutine(RemoveStun(knockbackDuration));
        }
    }

    IEnumerator RemoveStun(float duration)
    {
        yield return new WaitForSeconds(duration);
        // A dead enemy stays stunned and keeps its velocity, so the death knockback is not cut
        // short.
        if (hasDied)
        {
            yield break;
        }
        isStunned = false;
        if (rb2d && rb2d.bodyType != RigidbodyType2D.Static)
        {
            rb2d.velocity = Vector2.zero;
            rb2d.angularVelocity = 0f;
            rb2d.drag = 0f;
        }
    }

    #endregion
    #region death
    protected virtual bool CheckForDeath(int playerId, Vector2 knockbackDirection, float knockbackPower, bool shouldUseDeathFX)
    {
        // Health at or below about zero counts as dead, so exactly 0 after a hit kills.
        if (health <= Mathf.Epsilon)
        {
            Death(playerId, knockbackDirection, knockbackPower, shouldUseDeathFX);
            return true;
        }
        return false;
    }

    public void AutoDeath()
    {
        // Kills with player id -1, so no score is given, and with no knockback. Experience and
        // pickups still follow shouldDropXp.
        Death(-1, new Vector3(), 0f, true);
    }

    protected virtual void Death(int playerId, Vector2 knockbackDirection, float knockbackPower, bool shouldUseDeathFX)
    {
        // The flags are set first so movement and stun code see the death right away.
        hasDied = true;
        isStunned = true;
        DisableAndChangeLayersForDeath();

        if (rb2d)
        {
            // The knockback is deferred to LateUpdate; the death physics material takes effect at
            // once.
            shouldDoDeathKnockback = true;
            deathKnockbackDirection = knockbackDirection;
            deathKnockbackPower = knockbackPower;
            rb2d.sharedMaterial = deathPhysicsMaterial;
        }

        Flash();
        IncreaseScore(playerId);

        if (shouldUseDeathFX)
        {
            // Exact type checks: subclasses other than Fruit and Spawner get no death sound or
            // remains from here.
            if (GetType() == typeof(Enemy) || GetType() == typeof(Fruit) || GetType() == typeof(Spawner))
            {
                AudioHandler.Instance.PlayClipAtLocation(deathSound, transform.position, deathSoundVolume);
                if (deathRemainsFX.Length > 0)
                {
                    for (int i = 0; i < deathRemainsFX.Length; i++)
                    {
                        // Particle remains spawn tilted 210 degrees on X; other remains spawn
                        // unrotated.
                        if (deathRemainsFX[i].GetComponent<ParticleSystem>())
                        {
                            PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.Euler(210, 0, 0));
                        }
                        else
                        {
                            PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.identity);
                        }
                    }
                }
            }
        }

        if (bloodPool)
        {
            RoomSpawnCoordinator room = Singleton<GameCoordinator>.Instance.activeRoom;
            // The room counter goes up once for each death that leaves blood, giving each body its
            // own sorting number.
            deathNumber = room.deathNumber;
            room.deathNumber++;
            StartCoroutine(DrawBloodPools(bloodPool.transform));
        }

        if (lightSource)
        {
            lightSource.enabled = false;
        }
        if (lightCollider)
        {
            lightCollider.enabled = false;
        }

        // Rewards are granted before the death animation starts or the enemy despawns.
        IncrementXp();
        SpawnPickups();
        TriggerDeathAnimationOrDespawn();
    }

    /// <summary>
    /// Marks the enemy dead and moves it off the live layer without Death's score, experience,
    /// pickups, knockback or flash. It also sets the death color straight away.
    /// </summary>
    public void GrapeExplode()
    {
        if (lightSource)
        {
            lightSource.enabled = false;
        }
        if (lightCollider)
        {
            lightCollider.enabled = false;
        }
        hasDied = true;
        isStunned = true;
        DisableAndChangeLayersForDeath();

        StartCoroutine(SetDeathColor(0));
        // Setting this flag stops LateUpdate from starting a second SetDeathColor.
        hasSetDeathColor = true;
    }

    protected virtual void DisableAndChangeLayersForDeath()
    {
        // Dead bodies draw below the player when this option is on.
        if (shouldChangeLayerAfterDeath)
        {
            spriteRenderer.sortingLayerName = "BelowPlayer";
        }

        // Bodies that stay interactable keep their layer and avoidance after death.
        if (!interactableAfterDeath)
        {
            if (rvoController)
            {
                rvoController.enabled = false;
            }
            // Moving to the Dead layer takes the body out of the live enemy layer for collisions
            // and raycasts.
            gameObject.layer = LayerMask.NameToLayer("Dead");
        }
    }

    [System.Serializable]
    protected struct BloodPoolScale
    {
        public float scaleMin;
        public float scaleMax;
        public bool shouldDrawFinalPool;
        public float finalScaleMin;
        public float finalScaleMax;
    }

    protected virtual IEnumerator DrawBloodPools(Transform bloodPool)
    {
        Transform pool;
        float scale;
        // Each pass starts a new copy of this coroutine and keeps dropping pools while the body
        // slides. It stops once SetDeathColor has set deathColor, and may first draw a final pool
        // offset by bloodPoolOffset.
        if (spriteRenderer.color == deathColor)
        {
            if (bloodPoolScale.shouldDrawFinalPool)
            {
                pool = PoolManager.Pools["Extra"].Spawn(bloodPool, new Vector3(transform.position.x + bloodPoolOffset.x, transform.position.y + bloodPoolOffset.y, transform.position.z), Quaternion.identity);
                scale = Random.Range(bloodPoolScale.finalScaleMin, bloodPoolScale.finalScaleMax);
                pool.localScale = new Vector3(scale, scale, pool.localScale.z);
                // Sorting order is minus the death number, so pools from earlier deaths (0) draw
                // above later ones (-3).
                pool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
                pool.GetComponent<SpriteRenderer>().color = bloodPoolColor;
            }
            yield break;
        }
        else
        {
            pool = PoolManager.Pools["Extra"].Spawn(bloodPool, transform.position, Quaternion.identity);
            scale = Random.Range(bloodPoolScale.scaleMin, bloodPoolScale.scaleMax);
            pool.localScale = new Vector3(scale, scale, pool.localScale.z);
            pool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
            pool.GetComponent<SpriteRenderer>().color = bloodPoolColor;
        }
        yield return new WaitForSeconds(bloodPoolsPerSecond);
        StartCoroutine(DrawBloodPools(bloodPool));
    }

    protected virtual void SpawnPickups()
    {
        if (!shouldDropXp)
        {
            return;
        }
        int pickupSpawnNum = 0;
        // Perks add to the base chance: base 60 with two SeedMoney perks of 50 gives 60 + 30 + 30
        // = 120.
        float modifiedDropChances = crystalDropChance;
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.SeedMoney)
            {
                modifiedDropChances += crystalDropChance * (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f);
            }
        }
        float matchTwoBonus = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.IncreasedCrystalDrop);
        // A negative return adds no bonus; 50 adds half the base chance.
        if (matchTwoBonus >= 0)
        {
            modifiedDropChances += crystalDropChance * (matchTwoBonus / 100f);
        }

        // 120 becomes one guaranteed pickup plus a 20 percent roll for a second.
        while (modifiedDropChances >= 100f)
        {
            pickupSpawnNum++;
            modifiedDropChances -= 100f;
        }
        bool randomCrystalSpawn = Random.Range(0f, 100f) < modifiedDropChances;
        if (randomCrystalSpawn)
        {
            pickupSpawnNum++;
        }

        Vector3 position = new Vector3(transform.position.x + pickupOffset.x, transform.position.y + pickupOffset.y, transform.position.z);
        // Above y 8.25 the pickup is clamped to 8.25 and the offset is not used.
        if (transform.position.y > 8.25f)
        {
            position = new Vector3(transform.position.x, 8.25f, transform.position.z);
        }
        if (crystalPickups == null || crystalPickups.Length == 0)
        {
            Debug.LogWarning("No pickups assigned to spawn.");
            return;
        }
        for (int i = 0; i < pickupSpawnNum; i++)
        {
            Pickup pickupToSpawn = null;
            float randomNumber = Random.Range(0f, 100f);

            // A single pickup type is always chosen, whatever its chance.
            if (crystalPickups.Length == 1)
            {
                pickupToSpawn = crystalPickups[0];
            }
            else
            {
                float pickupChance = 0f;
                // Chances add up as the loop goes: with [70, 30] a roll of 80 fails 80 < 70, then
                // passes 80 < 100 and picks the second pickup.
                for (int j = 0; j < crystalPickupChances.Length; j++)
                {
                    if (randomNumber < crystalPickupChances[j] + pickupChance)
                    {
                        pickupToSpawn = crystalPickups[j];
                        break;
                    }
                    pickupChance += crystalPickupChances[j];
                }
            }

            Transform spawningPickup = PoolManager.Pools["Extra"].Spawn(pickupToSpawn.transform, position, Quaternion.identity);
            Pickup pickup = spawningPickup.GetComponent<Pickup>();
            // Pickups dropped by an enemy with an EnemyBoss component never despawn.
            if (GetComponent<EnemyBoss>())
            {
                pickup.shouldDespawn = false;
            }
            else
            {
                pickup.shouldDespawn = true;
            }
        }
    }

    protected virtual void IncrementXp()
    {
        if (!shouldDropXp)
        {
            return;
        }
        // ThanksABunch perks add their percent to a multiplier: one perk of 50 gives 1.5, and
        // experience 3 becomes 4 after truncating 4.5.
        float experienceModifier = 1f;
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.ThanksABunch)
            {
                experienceModifier += Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f;
            }
        }

        Singleton<PerkContainer>.Instance.AddExperience((int)(this.experienceValue * experienceModifier));
    }

    protected virtual void TriggerDeathAnimationOrDespawn()
    {
        if (animator)
        {
            animator.SetTrigger("Dead");
            //set animation for death
        }
        else
        {
            DespawnSelf();
        }
    }
    #endregion
    #region misc
    protected virtual void IncreaseScore(int playerId)
    {
        if (!shouldDropXp)
        {
            return;
        }
        // Id 0 scores on the left and 1 on the right; other ids, such as -1 from AutoDeath, score
        // nothing.
        if (playerId == 0)
        {
            GUIContainer.Instance.ScoreGUI.IncreaseLeftScore(pointValue);
        }
        else if (playerId == 1)
        {
            GUIContainer.Instance.ScoreGUI.IncreaseRightScore(pointValue);
        }
    }

    IEnumerator SetDeathColor(float timeBetweenChanges)
    {
        // Waits, sets the death color (which also ends DrawBloodPools), waits again, then turns
        // off colliders and the animator to freeze the body's pose.
        yield return new WaitForSeconds(timeBetweenChanges);
        spriteRenderer.color = deathColor;
        yield return new WaitForSeconds(timeBetweenChanges);
        foreach (Collider2D collider in myColliders)
        {
            collider.enabled = false;
        }
        if (animator)
        {
            animator.enabled = false;
        }
    }

    protected void DespawnSelf()
    {
        // Returns the enemy to the Enemy pool instead of destroying it, so OnSpawned must reset it
        // on reuse.
        PoolManager.Pools["Enemy"].Despawn(transform);
    }
    #endregion
}
