/*
 * Drives one player character each frame from its Rewired input: dashing, movement, facing and
 * weapon aim, super activation, shooting, homing missiles and mine or turret placement, plus
 * public entry points for scripted walks, pausing, dashes and respawning. Shots spawn pooled
 * projectiles whose prefab, count and spread depend on the equipped weapon, the collected perks
 * and the match-two bonuses read from the PerkContainer singleton. Boolean gates such as fireable,
 * missileFireable, canFireBurst and pistolSuperMuzzleFlashPlayable are cleared when something
 * fires and set again by short coroutines. controlsEnabled is the shared input gate that dashes,
 * death, pausing and Respawn switch, and controlsEnabledValue holds a saved value for pausing and
 * for dashes that end during a scripted move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Rewired;
using yaSingleton;

public class PlayerController : MovingObject
{
    #region Enums

    /// <summary>
    /// Selects which branch FireShot and Cooldown take. The field starts at Pistol, the first
    /// value. CheckForSuper switches to a super variant, and SuperDone or CountdownUntilPowerupEnds
    /// switch back.
    /// </summary>
    enum Weapon
    {
        Pistol,
        Shotgun,
        PistolSuper,
        ShotgunSuper
    }

    /// <summary>
    /// Cycle run by CheckIfDashing: Ready becomes Dashing on a dash press or StartDash, Dashing
    /// becomes Cooldown after dashTime, and Cooldown becomes Ready after dashCooldown.
    /// </summary>
    public enum DashState
    {
        Ready,
        Dashing,
        Cooldown

    }

    #endregion

    #region Properties
    /// <summary>
    /// Rewired player index, read again in every Update. It is also stamped on every spawned
    /// projectile, missile and item, which is how LayTurret finds this player's items. PlayerDead
    /// treats 0 as the left portrait and any other value as the right.
    /// </summary>
    [Header("Player")]
    [HideInInspector]
    public int playerId = -1;
    /// <summary>
    /// Prefix of the animator state names that SetAnimationTrigger builds, for example "Base
    /// Layer." + name + "Up" + "Idle", so it must match the animator controller. It is also passed
    /// to the portrait on death.
    /// </summary>
    [SerializeField]
    public string characterName;
    /// <summary>
    /// Seconds CountdownUntilPowerupEnds waits before setting the pistol back; a negative value
    /// makes that coroutine end without changing the weapon.
    /// </summary>
    [SerializeField]
    private float timeUntilPowerupEnds = 10f;
    /// <summary>
    /// Main input gate: movement, aiming, mines and, outside some dash cases, firing return early
    /// while it is false. Dashes, death, pause and Respawn toggle it.
    /// </summary>
    [HideInInspector]
    public bool controlsEnabled;
    /// <summary>
    /// True aims at the mouse cursor. False aims with the Look axes, and then any nonzero Look
    /// deflection also counts as a fire input in CheckIfFired.
    /// </summary>
    [HideInInspector]
    public bool setLookDirectionByMousePosition;
    /// <summary>
    /// Lets CheckForSuper read the Super and Heal buttons even while controlsEnabled is false.
    /// </summary>
    [HideInInspector]
    public bool isDoingPowerTutorial;

    /// <summary>
    /// CheckIfFired treats this as a held fire button.
    /// </summary>
    [HideInInspector]
    public bool autoFire;

    private Animator animator;
    /// <summary>
    /// Fetched again at the start of every Update, so a change to playerId takes effect on the next
    /// frame.
    /// </summary>
    private Player player;
    /// <summary>
    /// Name of the last directional trigger sent. GetDirectionString compares it with "Up", "Down",
    /// "Left" and "Right" to keep the current facing near diagonals. It stays null until the first
    /// facing change, MoveUp or Restrict, and null matches none of those names.
    /// </summary>
    private string lastDirectionFaced;
    /// <summary>
    /// Always one of the four side spawn transforms, changed as a side effect of
    /// GetDirectionString, MoveUp and Restrict. Firing uses it for the angle when there is no aim,
    /// as the spawn point while the weapon is hidden, and to pick the offset axis in
    /// FireTwoBullets.
    /// </summary>
    private Transform bulletSpawnPosition;
    /// <summary>
    /// Normalized aim vector, or zero when the stick is centred. Zero makes the fire methods fall
    /// back to the angle of the side being faced.
    /// </summary>
    private Vector2 lookDirection;
    private Coroutine powerupCountdownRoutine;
    /// <summary>
    /// Serialized, so the starting weapon comes from the inspector. Otherwise it starts at Pistol.
    /// </summary>
    [SerializeField]
    private Weapon equippedWeapon;

    /// <summary>
    /// Side spawn points by facing. Shots leave from these only while the weapon object is
    /// inactive; with the weapon active, weaponBulletSpawn is used instead.
    /// </summary>
    [Header("Weapon/Bullet Spawn Positions")]
    [SerializeField]
    private Transform upBulletSpawn;
    [SerializeField]
    private Transform downBulletSpawn;
    [SerializeField]
    private Transform leftBulletSpawn;
    [SerializeField]
    private Transform rightBulletSpawn;
    /// <summary>
    /// While active in the hierarchy, this is rotated toward the aim and its sprite is swapped for
    /// each facing, and its barrel point replaces the side spawn points.
    /// </summary>
    [SerializeField]
    private Transform weapon;
    [SerializeField]
    private Transform weaponBulletSpawn;
    /// <summary>
    /// Indexed by facing: 0 Down, 1 Left, 2 Right, 3 Up. At least four entries are needed because
    /// Awake, MoveUp, Restrict and SetAnimationTrigger index up to 3.
    /// </summary>
    [SerializeField]
    private Sprite[] weaponSprites;
    /// <summary>
    /// Used as the muzzle flash point only while it is active; otherwise flashes appear at the
    /// chosen bullet spawn point.
    /// </summary>
    [SerializeField]
    private Transform weaponMuzzleFlashSpawn;

    [RangeAttribute(0f, 1f)]
    [SerializeField]
    private float pistolSoundVolume = 0.5f;
    /// <summary>
    /// Base seconds between pistol shots. Cooldown then applies FiringRate perks and dash bursts to
    /// it.
    /// </summary>
    [SerializeField]
    private float pistolCooldown = 0.2f;
    /// <summary>
    /// Degrees each of the two ExtraBarrel bullets turns away from the aim, one each way, when they
    /// leave from the visible weapon.
    /// </summary>
    [SerializeField]
    private float twoBulletAngle = 2f;
   
   
    [Header("Pistol")]
    [SerializeField]
    private PlayerProjectile pistolProjectile;
    /// <summary>
    /// Chosen with exactly one BiggerBullets perk; pistolGiantProjectile is chosen with two or
    /// more. IncreasedDamage perks may then swap either one for its levelTwo or levelThree
    /// projectile.
    /// </summary>
    [SerializeField]
    private PlayerProjectile pistolBigProjectile;
    [SerializeField]
    private PlayerProjectile pistolGiantProjectile;
    [SerializeField]
    private AudioClip pistolSound;
    [SerializeField]
    private Transform pistolMuzzleFlash;

    [RangeAttribute(0f, 1f)]
    [SerializeField]
    private float shotgunSoundVolume = 0.25f;
    /// <summary>
    /// Base seconds between shotgun blasts, adjusted in Cooldown.
    /// </summary>
    [SerializeField]
    private float shotgunCooldown = 1f;
    /// <summary>
    /// Each shotgun pellet turns by its own random angle within plus or minus this many degrees of
    /// the aim.
    /// </summary>
    [SerializeField]
    private float shotgunSpreadAngle = 10f;
    /// <summary>
    /// Base pellet count. The ExtraBarrel bonus adds a percentage of it, and the pellet loop in
    /// FireShot starts counting at 1.
    /// </summary>
    [SerializeField]
    private int shotgunBulletCount = 8;

    [Header("Shotgun")]
    [SerializeField]
    private PlayerProjectile shotgunProjectile;
    [SerializeField]
    private PlayerProjectile shotgunBigProjectile;
    [SerializeField]
    private PlayerProjectile shotgunGiantProjectile;
    [SerializeField]
    private AudioClip shotgunSound;
    [SerializeField]
    private Transform shotgunMuzzleFlash;

    [RangeAttribute(0f, 1f)]
    [SerializeField]
    private float pistolSuperSoundVolume = 0.5f;
    [SerializeField]
    private float pistolSuperCooldown = 0.2f;
    /// <summary>
    /// Degrees between neighbouring lanes in the super pistol fan.
    /// </summary>
    [SerializeField]
    private float pistolSuperSpreadAngle = 10f;
    /// <summary>
    /// Random jitter of plus or minus this many degrees, drawn again for each super pistol
    /// projectile on top of its lane angle.
    /// </summary>
    [SerializeField]
    private float pistolSuperScatterAngle = 10f;
    /// <summary>
    /// Projectiles per super pistol volley. An odd count puts one lane on the aim line; an even
    /// count straddles it.
    /// </summary>
    [SerializeField]
    private int pistolSuperSpreadCount = 5;
    /// <summary>
    /// Minimum seconds between super pistol muzzle flashes, timed apart from the shot cooldown.
    /// </summary>
    [SerializeField]
    private float pistolSuperMuzzleFlashCooldown = 0.1f;

    [Header("PistolSuper")]
    [SerializeField]
    private PlayerProjectile pistolSuperProjectile;
    [SerializeField]
    private PlayerProjectile pistolSuperBigProjectile;
    [SerializeField]
    private AudioClip pistolSuperSound;
    [SerializeField]
    private Transform pistolSuperMuzzleFlash;


    [RangeAttribute(0f, 1f)]
    [SerializeField]
    private float shotgunSuperSoundVolume = 0.2f;
    [SerializeField]
    private float shotgunSuperCooldown = 0.1f;
    /// <summary>
    /// Base pellet count for the super shotgun, raised by ExtraBarrel only when SuperPerks is also
    /// held.
    /// </summary>
    [SerializeField]
    private int shotgunSuperBulletCount = 12;
    [SerializeField]
    private float shotgunSuperSpreadAngle = 30f;

    [Header("ShotgunSuper")]
    [SerializeField]
    private PlayerProjectile shotgunSuperProjectile;
    [SerializeField]
    private PlayerProjectile shotgunSuperBigProjectile;
    [SerializeField]
    private AudioClip shotgunSuperSound;
    [SerializeField]
    private Transform shotgunSuperMuzzleFlash;

    /// <summary>
    /// Fetched in Awake. Its concrete type picks the super weapon: Groom gets the super pistol and
    /// any other type the super shotgun.
    /// </summary>
    private PlayerSuper playerSuper;

    /// <summary>
    /// How many items of this player may exist at once before LayTurret stops spawning; the
    /// TwoMines bonus raises it by one.
    /// </summary>
    [SerializeField]
    private int maxPlayerItems = 1;
    /// <summary>
    /// Offset from the player for a new item; the default puts it 0.75 units below.
    /// </summary>
    [SerializeField]
    private Vector2 playerItemSpawnOffset = new Vector2(0, -.75f);

    [Header("MineTurret")]
    [SerializeField]
    private PlayerItem playerItem;

    /// <summary>
    /// Spawned from the Projectile pool by FireMissile, which CheckIfFired calls only while the
    /// HomingMissile bonus is above zero.
    /// </summary>
    [Header("Missile")]
    [SerializeField]
    private EnemySeekingMissile missilePrefab;
    /// <summary>
    /// Base seconds between missiles, shortened by FiringRate perks in MissileCooldown.
    /// </summary>
    [SerializeField]
    private float missileCooldown = 5f;
    [Range(0f, 1f)]
    [SerializeField]
    private float missileSoundVolume = 1f;
    [SerializeField]
    private AudioClip missileSound;

    /// <summary>
    /// Speed of a dash. It is set once at dash start and stays in place because movement input is
    /// ignored while controls are off.
    /// </summary>
    [Header("Dash")]
    [SerializeField]
    private float dashSpeed = 20f;
    /// <summary>
    /// Seconds spent on the invincible layer at half alpha in the Dashing state.
    /// </summary>
    [SerializeField]
    private float dashTime = 0.25f;
    /// <summary>
    /// Seconds spent in the Cooldown state before another dash may start.
    /// </summary>
    [SerializeField]
    private float dashCooldown = 0.25f;
    /// <summary>
    /// Seconds after a dash that fired a burst before another dash may grant a burst.
    /// </summary>
    [SerializeField]
    private float burstCooldown = 1f;

    /// <summary>
    /// Starts at Ready, the first enum value.
    /// </summary>
    private PlayerController.DashState dashState;
    /// <summary>
    /// One timer shared by the Dashing and Cooldown states. It is reset to zero on each state
    /// change and by StartDash.
    /// </summary>
    private float elapsedDashTime;

    /// <summary>
    /// Cleared after every shot and set again when Cooldown finishes. A super, a burst-eligible
    /// dash and Respawn also force it true.
    /// </summary>
    private bool fireable = true;
    private bool missileFireable = true;
    private bool pistolSuperMuzzleFlashPlayable = true;

    /// <summary>
    /// Lets CheckIfFired run during a dash even though dash start turns controls off.
    /// </summary>
    [HideInInspector]
    public bool canFireWhileDashing;

    /// <summary>
    /// False from the end of a dash that fired a burst until BurstCooldown finishes, so
    /// back-to-back dashes do not all get the short cooldown.
    /// </summary>
    private bool canFireBurst = true;

    /// <summary>
    /// Saved controls state that GameUnpaused restores. GamePaused writes it, and a dash that ends
    /// during a scripted move or restriction writes true here instead of enabling controls.
    /// </summary>
    private bool controlsEnabledValue;
    /// <summary>
    /// Kept so a new shot or a super can stop the pending Cooldown before it sets fireable.
    /// </summary>
    private Coroutine cooldownRoutine;
    private Coroutine missileCooldownRoutine;

    /// <summary>
    /// While true, CheckForAutoMove walks toward autoMovePosition each frame, and firing during a
    /// dash needs controls on.
    /// </summary>
    private bool shouldAutoMove;
    private Vector3 autoMovePosition;

    /// <summary>
    /// Read only when a dash ends, where it keeps controls off.
    /// </summary>
    private bool isRestricted;

    /// <summary>
    /// Set by Cooldown when a shot used the shortened burst wait. The end of the dash consumes it
    /// to start BurstCooldown.
    /// </summary>
    private bool didFireBurst;
    #endregion

    #region Start/Destroy

    /// <summary>
    /// Scripted walk: faces the player up, zeroes velocity and gives CheckForAutoMove a target that
    /// many units above. The 270 degree weapon rotation is what SetAnimationTrigger computes for an
    /// upward aim (90 + 180). Controls are not changed here.
    /// </summary>
    public void MoveUp(float distance)
    {
        animator.SetBool("Moving", true);
        animator.SetTrigger("Up");
        this.rb2d.velocity = Vector2.zero;
        lookDirection = Vector2.up;
        bulletSpawnPosition = upBulletSpawn;
        lastDirectionFaced = "Up";

        if (weapon && weapon.gameObject.activeInHierarchy)
        {
            weapon.rotation = Quaternion.Euler(0, 0, 270);
            weapon.GetComponent<SortOrderByYPosition>().yModifier = .1f;
            weapon.GetComponent<SpriteRenderer>().sprite = weaponSprites[3];
        }

        shouldAutoMove = true;
        autoMovePosition = new Vector3(transform.position.x, transform.position.y + distance, transform.position.z);
    }

    /// <summary>
    /// Applies the same upward facing as MoveUp without moving, and leaves the animator in its
    /// not-moving state. The flag only takes effect when a dash ends.
    /// </summary>
    public void Restrict()
    {
        animator.SetBool("Moving", false);
        animator.SetTrigger("Up");
        this.rb2d.velocity = Vector2.zero;
        lookDirection = Vector2.up;
        bulletSpawnPosition = upBulletSpawn;
        lastDirectionFaced = "Up";

        if (weapon && weapon.gameObject.activeInHierarchy)
        {
            weapon.rotation = Quaternion.Euler(0, 0, 270);
            weapon.GetComponent<SortOrderByYPosition>().yModifier = .1f;
            weapon.GetComponent<SpriteRenderer>().sprite = weaponSprites[3];
        }

        isRestricted = true;
    }

    public void UnRestrict()
    {
        isRestricted = false;
    }

    /// <summary>
    /// Starts facing down with the down spawn point, sprite 0 and 90 degrees, which matches
    /// SetAnimationTrigger's angle for straight down (-90 + 180).
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        animator = GetComponentInChildren<Animator>();

        playerSuper = GetComponent<PlayerSuper>();

        bulletSpawnPosition = downBulletSpawn;

        if (weapon && weapon.gameObject.activeInHierarchy)
        {
            weapon.rotation = Quaternion.Euler(0, 0, 90);
            weapon.GetComponent<SortOrderByYPosition>().yModifier = -.1f;
            weapon.GetComponent<SpriteRenderer>().sprite = weaponSprites[0];
        }
    }

    /// <summary>
    /// Puts the object back on the Player layer, which a dash switches to PlayerInvincible. It also
    /// re-arms the super pistol flash and shows the weapon that PlayerDead hides.
    /// </summary>
    private void OnEnable()
    {
        gameObject.layer = LayerMask.NameToLayer("Player");

        pistolSuperMuzzleFlashPlayable = true;

        weapon.gameObject.SetActive(true);
    }

    /// <summary>
    /// The order of steps matters. The Rewired player is fetched first because every later step
    /// reads it. Dash handling runs before the base update, so a dash started this frame has
    /// already turned controls off. Aiming runs before firing, so shots use this frame's
    /// lookDirection and spawn side.
    /// </summary>
    protected override void Update()
    {
        player = ReInput.players.GetPlayer(playerId);

        CheckIfDashing();

        base.Update();

        SetAnimationTrigger();

        CheckForSuper();

        CheckIfFired();

        CheckForMine();

        CheckForAutoMove();
    }

    /// <summary>
    /// Vector2.MoveTowards never overshoots and returns the target itself on the final step, so the
    /// equality test can end the walk. Example: movementSpeed 5 at 60 frames per second covers
    /// about 0.083 units a frame, so a distance of 2 takes about 24 frames.
    /// </summary>
    private void CheckForAutoMove()
    {
        if (shouldAutoMove)
        {
            this.transform.position = Vector2.MoveTowards(this.transform.position, autoMovePosition, movementSpeed * Time.deltaTime); 
            if (transform.position == autoMovePosition)
            {
                shouldAutoMove = false;
                animator.SetBool("Moving", false);
            }
        }
    }

    /// <summary>
    /// Returns before touching velocity while controls are off, which leaves a dash velocity set by
    /// CheckIfDashing or StartDash untouched.
    /// </summary>
    protected override void ComputeMovementDirection()
    {
        if (!controlsEnabled)
        {
            return;
        }

        float x = player.GetAxis("Move Horizontal");
        float y = player.GetAxis("Move Vertical");

        moveDirection = new Vector2(x, y);

        // Clamps diagonal input: (1, 1) has length about 1.41 and becomes about (0.71, 0.71).
        // Smaller analog deflections keep their length and so give slower movement.
        if (moveDirection.magnitude > 1f)
        {
            moveDirection = moveDirection.normalized;
        }

        float modifiedMovementSpeed = movementSpeed;

        // Each MovementSpeed perk entry adds its percent of the base speed, not of the running
        // total. Example: base 5 with perks of 20 and 10 gives 5 + 1 + 0.5 = 6.5.
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.MovementSpeed)
            {
                modifiedMovementSpeed += movementSpeed * Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f;
            }
        }

        rb2d.velocity = moveDirection * modifiedMovementSpeed;

        // Play animation
        bool moving = (x != 0 || y != 0);
        animator.SetBool("Moving", moving);
    }

    #endregion

    #region Actions

    /// <summary>
    /// Works out the aim each frame and stores it in lookDirection. When the aim is nonzero, it
    /// picks a facing through GetDirectionString, which also moves bulletSpawnPosition, and then
    /// rotates the weapon toward the aim.
    /// </summary>
    private void SetAnimationTrigger()
    {
        if (!controlsEnabled)
        {
            return;
        }

        // Record mouse position
        Vector3 lookPosition = Camera.main.ScreenToWorldPoint(player.controllers.Mouse.screenPosition);
        // The mouse aim is always computed first and is replaced below when aiming with the stick.
        Vector3 normalizedLookPosition = (lookPosition - this.transform.position).normalized;

        if (!this.setLookDirectionByMousePosition)
        {
            // Set animation based on look direction
            float horizontalLook = player.GetAxis("Look Horizontal");
            float verticalLook = player.GetAxis("Look Vertical");

            // With the stick centred this normalizes to zero, so lookDirection becomes zero and
            // both the facing and the weapon rotation keep their previous values.
            normalizedLookPosition = new Vector3(horizontalLook, verticalLook, 0).normalized;
        }

        lookDirection = normalizedLookPosition;

        // Set directional trigger
        if (normalizedLookPosition.x != 0 || normalizedLookPosition.y != 0)
        {
            string directionString = GetDirectionString(normalizedLookPosition);

            // Skips the trigger while the animator already plays this character's Idle or Walk
            // state for the chosen direction, so it is not set again every frame.
            // lastDirectionFaced and the weapon sprite change only on a real switch.
            int currentStateHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;

            if ((currentStateHash != Animator.StringToHash("Base Layer." + characterName + directionString + "Idle")) && (currentStateHash != Animator.StringToHash("Base Layer." + characterName + directionString + "Walk")))
            {
                animator.SetTrigger(directionString);

                lastDirectionFaced = directionString;

                if (weapon && weapon.gameObject.activeInHierarchy)
                {

                    SpriteRenderer weaponSprite = weapon.GetComponent<SpriteRenderer>();
                    SortOrderByYPosition zModifier = weapon.GetComponent<SortOrderByYPosition>();

                    // Up is the only facing with a positive yModifier; the other three use -0.1.
                    if (directionString == "Down")
                    {
                        weaponSprite.sprite = weaponSprites[0];
                        zModifier.yModifier = -.1f;

                    }
                    else if (directionString == "Left")
                    {
                        weaponSprite.sprite = weaponSprites[1];
                        zModifier.yModifier = -.1f;
                    }
                    else if (directionString == "Right")
                    {
                        weaponSprite.sprite = weaponSprites[2];
                        zModifier.yModifier = -.1f;
                    }
                    else if (directionString == "Up")
                    {
                        weaponSprite.sprite = weaponSprites[3];
                        zModifier.yModifier = .1f;
                    }
                }
            }
        }

        if (weapon && weapon.gameObject.activeInHierarchy)
        {
            // Set weapon rotation
            if (lookDirection.x != 0 || lookDirection.y != 0)
            {
                // The +180 offset gives: aiming right (1, 0) 180 degrees, up 270, left 360 and
                // down 90, matching the fixed angles in Awake, MoveUp and Restrict.
                weapon.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg + 180);
            }
        }
    }

    /// <summary>
    /// Maps a nonzero vector to the dominant axis in its quadrant, with a 0.05 hysteresis band.
    /// When the previous facing is the other axis of that quadrant and the components differ by
    /// less than 0.05, the previous facing is kept. Example: (0.72, 0.69) after facing Up stays Up
    /// because 0.72 - 0.69 = 0.03, but after facing Down it returns Right. Every return also sets
    /// bulletSpawnPosition to the matching side.
    /// </summary>
    string GetDirectionString(Vector2 direction)
    {
        // Upper-right quadrant, including both positive axes. An exact diagonal falls into the
        // else branch and faces Up, unless Right is already faced.
        if (direction.x >= 0 && direction.y >= 0)
        {
            if (direction.x > direction.y)
            {
                if (lastDirectionFaced == "Up")
                {
                    if (direction.x - direction.y < .05f)
                    {
                        bulletSpawnPosition = upBulletSpawn;
                        return "Up";
                    }
                    else
                    {
                        bulletSpawnPosition = rightBulletSpawn;
                        return "Right";
                    }
                }
                else
                {
                    bulletSpawnPosition = rightBulletSpawn;
                    return "Right";
                }
            }
            else
            {
                if (lastDirectionFaced == "Right")
                {
                    if (direction.y - direction.x < .05f)
                    {
                        bulletSpawnPosition = rightBulletSpawn;
                        return "Right";
                    }
                    else
                    {
                        bulletSpawnPosition = upBulletSpawn;
                        return "Up";
                    }
                }
                else
                {
                    bulletSpawnPosition = upBulletSpawn;
                    return "Up";
                }
            }
        }
        else if (direction.x < 0 && direction.y >= 0)
        {
            // Upper-left quadrant, comparing |x| with y. Up is kept by hysteresis when x
            // dominates, and Left when y dominates.
            if (-1 * direction.x > direction.y)
            {
                if (lastDirectionFaced == "Up")
                {
                    if (-1 * direction.x - direction.y < .05f)
                    {
                        bulletSpawnPosition = upBulletSpawn;
                        return "Up";
                    }
                    else
                    {
                        bulletSpawnPosition = leftBulletSpawn;
                        return "Left";
                    }
                }
                else
                {
                    bulletSpawnPosition = leftBulletSpawn;
                    return "Left";
                }
            }
            else
            {
                if (lastDirectionFaced == "Left")
                {
                    if (direction.y - -1 * direction.x < .05f)
                    {
                        bulletSpawnPosition = leftBulletSpawn;
                        return "Left";
                    }
                    else
                    {
                        bulletSpawnPosition = upBulletSpawn;
                        return "Up";
                    }
                }
                else
                {
                    bulletSpawnPosition = upBulletSpawn;
                    return "Up";
                }
            }
        }
        else if (direction.x < 0 && direction.y < 0)
        {
            // Lower-left quadrant, comparing |x| with |y|. Down is kept by hysteresis when x
            // dominates, and Left when y dominates.
            if (-1 * direction.x > -1 * direction.y)
            {
                if (lastDirectionFaced == "Down")
                {
                    if (-1 * direction.x - -1 * direction.y < .05f)
                    {
                        bulletSpawnPosition = downBulletSpawn;
                        return "Down";
                    }
                    else
                    {
                        bulletSpawnPosition = leftBulletSpawn;
                        return "Left";
                    }
                }
                else
                {
                    bulletSpawnPosition = leftBulletSpawn;
                    return "Left";
                }
            }
            else
            {
                if (lastDirectionFaced == "Left")
                {
                    if (-1 * direction.y - -1 * direction.x < .05f)
                    {
                        bulletSpawnPosition = leftBulletSpawn;
                        return "Left";
                    }
                    else
                    {
                        bulletSpawnPosition = downBulletSpawn;
                        return "Down";
                    }
                }
                else
                {
                    bulletSpawnPosition = downBulletSpawn;
                    return "Down";
                }
            }
        }
        else
        {
            // Lower-right quadrant: x is zero or more and y is negative. Down is kept by
            // hysteresis when x dominates, and Right when y dominates.
            if (direction.x > -1 * direction.y)
            {
                if (lastDirectionFaced == "Down")
                {
                    if (direction.x - -1 * direction.y < .05f)
                    {
                        bulletSpawnPosition = downBulletSpawn;
                        return "Down";
                    }
                    else
                    {
                        bulletSpawnPosition = rightBulletSpawn;
                        return "Right";
                    }
                }
                else
                {
                    bulletSpawnPosition = rightBulletSpawn;
                    return "Right";
                }
            }
            else
            {
                if (lastDirectionFaced == "Right")
                {
                    if (-1 * direction.y - direction.x < .05f)
                    {
                        bulletSpawnPosition = rightBulletSpawn;
                        return "Right";
                    }
                    else
                    {
                        bulletSpawnPosition = downBulletSpawn;
                        return "Down";
                    }
                }
                else
                {
                    bulletSpawnPosition = downBulletSpawn;
                    return "Down";
                }
            }
        }
    }

    #endregion

    #region Firing

    /// <summary>
    /// During a dash, controls are already off. Without canFireWhileDashing, or during a scripted
    /// move, the controls check returns. With that flag, a super weapon still needs the SuperPerks
    /// bonus to fire mid-dash. Outside a dash, controls must simply be on.
    /// </summary>
    private void CheckIfFired()
    {
        if(dashState == DashState.Dashing)
        {
            if (!canFireWhileDashing || shouldAutoMove)
            {
                if (!controlsEnabled)
                    return;
            }

            if (canFireWhileDashing)
            {
                if(equippedWeapon == Weapon.PistolSuper || equippedWeapon == Weapon.ShotgunSuper)
                {
                    if(Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) < 0f)
                    {
                        return;
                    }
                }
            }
        }
        else
        {
            if (!controlsEnabled) {
                return;
            }
        }
		
        // Any one of these fires: the Fire button, autoFire, stick aim when not using the mouse,
        // or simply holding a super weapon, which therefore fires whenever its cooldown allows.
        // The missile is tried on the same input but has its own gate, so it can fire on a frame
        // that FireShot skips.
        if (player.GetButton("Fire") 
            || this.autoFire
            || (!this.setLookDirectionByMousePosition && (player.GetAxis("Look Horizontal") != 0 || player.GetAxis("Look Vertical") != 0))
            || (equippedWeapon == Weapon.PistolSuper || equippedWeapon == Weapon.ShotgunSuper))
        {
            this.FireShot();

            if(Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.HomingMissile) > 0f)
            {
                FireMissile();
            }
        }
    }

    /// <summary>
    /// Uses the same aim, fallback angle and spawn point rules as FireShot. It spawns one missile
    /// and a pistol muzzle flash, then blocks further missiles until MissileCooldown ends.
    /// </summary>
    private void FireMissile()
    {
        if (missileFireable)
        {
            float angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg;

            // Mathf.Atan2(0, 0) returns 0, which would point right. The branches below replace it
            // with the angle of the side being faced: up 90, down -90, left 180, right 0.
            bool didLookInNoDirection = (lookDirection.x == 0 && lookDirection.y == 0);
            bool shouldFlipX = false;

            if (lookDirection.x < 0)
                shouldFlipX = true;

            if (bulletSpawnPosition == upBulletSpawn)
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(1, 0) * Mathf.Rad2Deg;
            }
            else if (bulletSpawnPosition == downBulletSpawn)
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(-1, 0) * Mathf.Rad2Deg;
            }
            else if (bulletSpawnPosition == leftBulletSpawn)
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(0, -1) * Mathf.Rad2Deg;
            }
            else
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(0, 1) * Mathf.Rad2Deg;
            }

            Transform bulletTransform = this.bulletSpawnPosition;

            if (weapon && weapon.gameObject.activeInHierarchy)
            {
                bulletTransform = weaponBulletSpawn;
            }

            Transform muzzleFlashTransform = bulletTransform;

            if (weaponMuzzleFlashSpawn && weaponMuzzleFlashSpawn.gameObject.activeInHierarchy)
            {
                muzzleFlashTransform = weaponMuzzleFlashSpawn;
            }

            Quaternion newRot = Quaternion.Euler(0, 0, angle);
            Quaternion muzzleFlashRotation = Quaternion.Euler(0, 0, angle);

            EnemySeekingMissile playerMissile = PoolManager.Pools["Projectile"].Spawn(this.missilePrefab.transform, bulletTransform.position, newRot).GetComponent<EnemySeekingMissile>();
            playerMissile.playerId = playerId;
            playerMissile.SetPerks();
            AudioHandler.Instance.PlayClipAtLocation(missileSound, this.transform.position, missileSoundVolume, 1f, true);

            Transform missileFlash = PoolManager.Pools["Extra"].Spawn(pistolMuzzleFlash, muzzleFlashTransform.position, muzzleFlashRotation);
            if (missileFlash)
            {
                missileFlash.GetComponent<SpriteRenderer>().flipX = shouldFlipX;
                if (missileFlash.GetComponent<LightingSpriteRenderer2D>())
                {
                    missileFlash.GetComponent<LightingSpriteRenderer2D>().flipX = shouldFlipX;
                }

                if (shouldFlipX)
                {
                    missileFlash.rotation = Quaternion.Euler(0, 0, angle + 180);
                }
            }

            this.missileFireable = false;

            // Stopping the old routine before starting a new one leaves only one timer in charge
            // of missileFireable.
            if (missileCooldownRoutine != null)
            {
                StopCoroutine(missileCooldownRoutine);
            }
            missileCooldownRoutine = StartCoroutine(this.MissileCooldown());
        }
    }

    /// <summary>
    /// Does nothing until the previous Cooldown sets fireable. Otherwise it resolves the aim angle
    /// and spawn points, picks a projectile prefab from the weapon, perks and bonuses, spawns from
    /// the Projectile pool, plays sound and flash, then clears fireable and starts Cooldown.
    /// </summary>
    private void FireShot()
    {
        if (fireable)
        {
            float angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg;

            bool didLookInNoDirection = (lookDirection.x == 0 && lookDirection.y == 0);
            bool shouldFlipX = false;

            // Aiming left flips the muzzle flash sprite, and the block after the weapon branches
            // turns it a further 180 degrees.
            if(lookDirection.x < 0)
                shouldFlipX = true;

            if (bulletSpawnPosition == upBulletSpawn)
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(1, 0) * Mathf.Rad2Deg;
            }
            else if (bulletSpawnPosition == downBulletSpawn)
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(-1, 0) * Mathf.Rad2Deg;
            }
            else if (bulletSpawnPosition == leftBulletSpawn)
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(0, -1) * Mathf.Rad2Deg;
            }
            else
            {
                if (didLookInNoDirection)
                    angle = Mathf.Atan2(0, 1) * Mathf.Rad2Deg;
            }

            // The side spawn point is only the fallback; an active weapon fires from its own
            // barrel point.
            Transform bulletTransform = this.bulletSpawnPosition;

            if (weapon && weapon.gameObject.activeInHierarchy)
            {
                bulletTransform = weaponBulletSpawn;
            }

            Transform muzzleFlashTransform = bulletTransform;

            if (weaponMuzzleFlashSpawn && weaponMuzzleFlashSpawn.gameObject.activeInHierarchy)
            {
                muzzleFlashTransform = weaponMuzzleFlashSpawn;
            }

            Quaternion newRot = Quaternion.Euler(0, 0, angle);
            Quaternion muzzleFlashRotation = Quaternion.Euler(0, 0, angle);

            Transform muzzleFlash = null;

            if (equippedWeapon == Weapon.Pistol)
            {
                PlayerProjectile modifiedPistolProjectile = pistolProjectile;

                // Counts duplicates: each collected perk entry adds one, so two BiggerBullets
                // entries select the giant prefab.
                int biggerBulletPerkCount = 0;
                int damagePerkCount = 0;
                for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
                {
                    if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.BiggerBullets)
                    {
                        biggerBulletPerkCount++;
                    }
                    if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.IncreasedDamage)
                    {
                        damagePerkCount++;
                    }
                }

                if (biggerBulletPerkCount == 1)
                {
                    modifiedPistolProjectile = pistolBigProjectile;
                }
                else if (biggerBulletPerkCount > 1)
                {
                    modifiedPistolProjectile = pistolGiantProjectile;
                }

                // Damage upgrades apply to whichever size was chosen, and are skipped when that
                // prefab has no upgrade assigned.
                if (damagePerkCount == 1 && modifiedPistolProjectile.levelTwoProjectile)
                {
                    modifiedPistolProjectile = modifiedPistolProjectile.levelTwoProjectile;
                }
                else if (damagePerkCount > 1 && modifiedPistolProjectile.levelThreeProjectile)
                {
                    modifiedPistolProjectile = modifiedPistolProjectile.levelThreeProjectile;
                }

                // The code treats a negative HasMatchTwoBonus result as the bonus being absent.
                // Here any value of zero or more fires two bullets instead of one.
                float extraBarrelChance = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.ExtraBarrel);
                if (extraBarrelChance >= 0f)
                {
                    // Passes the side spawn point rather than bulletTransform; FireTwoBullets
                    // makes its own weapon check.
                    FireTwoBullets(modifiedPistolProjectile, bulletSpawnPosition, newRot);
                }
                else
                {
                    PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedPistolProjectile.transform, bulletTransform.position, newRot).GetComponent<PlayerProjectile>());
                    playerProjectile.playerId = playerId;
                    playerProjectile.isASplit = false;
                    playerProjectile.prefab = modifiedPistolProjectile;
                    playerProjectile.SetPerks();
                }

                AudioHandler.Instance.PlayClipAtLocation(pistolSound, this.transform.position, pistolSoundVolume, 1f, true);
                muzzleFlash = PoolManager.Pools["Extra"].Spawn(pistolMuzzleFlash, muzzleFlashTransform.position, muzzleFlashRotation);
            }
            else if (equippedWeapon == Weapon.PistolSuper)
            {
                // ExtraBarrel adds a lane only when SuperPerks is also held. For example, 5
                // becomes 6, which switches the fan to the even layout.
                float spreadCount = pistolSuperSpreadCount;

                if (Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
                {
                    float extraBarrelChance = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.ExtraBarrel);
                    if (extraBarrelChance >= 0f)
                    {
                        spreadCount += 1f;
                    }
                }

                PlayerProjectile modifiedPistolProjectile = pistolSuperProjectile;

                // Without SuperPerks, the regular size and damage perks do not affect the super
                // pistol; only BigSuper can enlarge it.
                if(Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
                {
                    int biggerBulletPerkCount = 0;
                    int damagePerkCount = 0;
                    for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
                    {
                        if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.BiggerBullets)
                        {
                            biggerBulletPerkCount++;
                        }
                        if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.IncreasedDamage)
                        {
                            damagePerkCount++;
                        }
                    }

                    // For the super pistol, one BiggerBullets perk is not enough; it needs two or
                    // more, or the BigSuper bonus. The super shotgun below needs only one.
                    if (biggerBulletPerkCount > 1 || Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.BigSuper) >= 0f)
                    {
                        modifiedPistolProjectile = pistolSuperBigProjectile;
                    }

                    if (damagePerkCount == 1 && modifiedPistolProjectile.levelTwoProjectile)
                    {
                        modifiedPistolProjectile = modifiedPistolProjectile.levelTwoProjectile;
                    }
                    else if (damagePerkCount > 1 && modifiedPistolProjectile.levelThreeProjectile)
                    {
                        modifiedPistolProjectile = modifiedPistolProjectile.levelThreeProjectile;
                    }
                }
                else if(Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.BigSuper) >= 0f)
                {
                    modifiedPistolProjectile = pistolSuperBigProjectile;
                }
                

                // Even count: lanes sit at plus and minus 0.5, 1.5, 2.5 and so on times the spread
                // angle, so none lies on the aim line. With 6 lanes at 10 degrees: ±5, ±15, ±25.
                // Each pass spawns a mirrored pair and advances i twice, and every projectile gets
                // its own random scatter.
                if (spreadCount % 2 == 0f)
                {
                    float j = .5f;
                    for (int i = 0; i < spreadCount; i++)
                    {
                        Quaternion scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, j * pistolSuperSpreadAngle));
                        scatterRotationToFireAt *= Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-pistolSuperScatterAngle, pistolSuperScatterAngle)));
                        PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedPistolProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                        playerProjectile.playerId = playerId;
                        playerProjectile.isASplit = false;
                        playerProjectile.prefab = modifiedPistolProjectile;
                        playerProjectile.SetPerks();
                        // Guards the mirrored lane so the total spawned never exceeds spreadCount.
                        if (i + 1 < spreadCount)
                        {
                            scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, -j * pistolSuperSpreadAngle));
                            scatterRotationToFireAt *= Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-pistolSuperScatterAngle, pistolSuperScatterAngle)));
                            playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedPistolProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                            playerProjectile.playerId = playerId;
                            playerProjectile.isASplit = false;
                            playerProjectile.prefab = modifiedPistolProjectile;
                            playerProjectile.SetPerks();
                            i++;
                        }

                        j += 1f;
                    }
                }
                else
                {
                    // Odd count: one projectile near the aim line, then pairs at plus and minus 1,
                    // 2 and so on times the spread angle. With 5 lanes at 10 degrees: 0, ±10, ±20.
                    Quaternion scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-pistolSuperScatterAngle, pistolSuperScatterAngle)));

                    PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedPistolProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                    playerProjectile.playerId = playerId;
                    playerProjectile.isASplit = false;
                    playerProjectile.prefab = modifiedPistolProjectile;
                    playerProjectile.SetPerks();
                    float j = 1f;
                    for (int i = 1; i < spreadCount; i++)
                    {
                        scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, j * pistolSuperSpreadAngle));
                        scatterRotationToFireAt *= Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-pistolSuperScatterAngle, pistolSuperScatterAngle)));
                        playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedPistolProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                        playerProjectile.playerId = playerId;
                        playerProjectile.isASplit = false;
                        playerProjectile.prefab = modifiedPistolProjectile;
                        playerProjectile.SetPerks();
                        if (i + 1 < spreadCount)
                        {
                            scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, -j * pistolSuperSpreadAngle));
                            scatterRotationToFireAt *= Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-pistolSuperScatterAngle, pistolSuperScatterAngle)));
                            playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedPistolProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                            playerProjectile.playerId = playerId;
                            playerProjectile.isASplit = false;
                            playerProjectile.prefab = modifiedPistolProjectile;
                            playerProjectile.SetPerks();
                            i++;
                        }

                        j += 1f;
                    }
                }

                // Throttles the flash apart from the shots; PistolSuperMuzzleFlashCoolwon re-arms
                // it after pistolSuperMuzzleFlashCooldown.
                if (pistolSuperMuzzleFlashPlayable)
                {
                    muzzleFlash = PoolManager.Pools["Extra"].Spawn(pistolSuperMuzzleFlash, muzzleFlashTransform.position, muzzleFlashRotation);
                    pistolSuperMuzzleFlashPlayable = false;
                    StartCoroutine(this.PistolSuperMuzzleFlashCoolwon());
                }

                AudioHandler.Instance.PlayClipAtLocation(pistolSuperSound, this.transform.position, pistolSuperSoundVolume, 1f, true);
            }
            else if (equippedWeapon == Weapon.ShotgunSuper)
            {                   
                // Sound
                muzzleFlash = PoolManager.Pools["Extra"].Spawn(shotgunSuperMuzzleFlash, muzzleFlashTransform.position, muzzleFlashRotation);
                // The super shotgun plays its flash and sound on every shot, with no throttle.
                AudioHandler.Instance.PlayClipAtLocation(shotgunSuperSound, this.transform.position, shotgunSuperSoundVolume, 1f, true);

                // Same upgrade rules as the super pistol, except that a single BiggerBullets perk
                // is enough for the big prefab.
                PlayerProjectile modifiedShotgunSuperProjectile = shotgunSuperProjectile;

                if (Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
                {
                    int biggerBulletPerkCount = 0;
                    int damagePerkCount = 0;
                    for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
                    {
                        if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.BiggerBullets)
                        {
                            biggerBulletPerkCount++;
                        }
                        if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.IncreasedDamage)
                        {
                            damagePerkCount++;
                        }
                    }

                    if (biggerBulletPerkCount > 0 || Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.BigSuper) >= 0f)
                    {
                        modifiedShotgunSuperProjectile = shotgunSuperBigProjectile;
                    }

                    if (damagePerkCount == 1 && modifiedShotgunSuperProjectile.levelTwoProjectile)
                    {
                        modifiedShotgunSuperProjectile = modifiedShotgunSuperProjectile.levelTwoProjectile;
                    }
                    else if (damagePerkCount > 1 && modifiedShotgunSuperProjectile.levelThreeProjectile)
                    {
                        modifiedShotgunSuperProjectile = modifiedShotgunSuperProjectile.levelThreeProjectile;
                    }
                }
                else if (Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.BigSuper) >= 0f)
                {
                    modifiedShotgunSuperProjectile = shotgunSuperBigProjectile;
                }
                

                // The count is a float because ExtraBarrel, with SuperPerks, adds a percentage of
                // the base. Example: 12 + 12 * 50 / 100 = 18.
                float shotgunSuperBullets = shotgunSuperBulletCount;

                if (Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
                {
                    float extraBarrelChance = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.ExtraBarrel);
                    if (extraBarrelChance >= 0f)
                    {
                        shotgunSuperBullets += (shotgunSuperBulletCount * extraBarrelChance / 100f);
                    }
                }

                // The integer counter starts at 1 and is compared with the float count. With 18 it
                // runs for i = 1 to 17, spawning 17 pellets; a fractional count such as 13.2 lets
                // i reach 13.
                for (int i = 1; i < shotgunSuperBullets; i++)
                {
                    // Pellets use a uniform random angle within the spread, with no fixed lanes.
                    Quaternion scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-shotgunSuperSpreadAngle, shotgunSuperSpreadAngle)));

                    PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedShotgunSuperProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                    playerProjectile.playerId = playerId;
                    playerProjectile.isASplit = false;
                    playerProjectile.prefab = modifiedShotgunSuperProjectile;
                    playerProjectile.SetPerks();
                }
            }
            else if (equippedWeapon == Weapon.Shotgun)
            {
                PlayerProjectile modifiedShotgunProjectile = shotgunProjectile;

                int biggerBulletPerkCount = 0;
                int damagePerkCount = 0;
                for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
                {
                    if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.BiggerBullets)
                    {
                        biggerBulletPerkCount++;
                    }
                    if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.IncreasedDamage)
                    {
                        damagePerkCount++;
                    }
                }

                // Same size rule as the pistol: one BiggerBullets perk picks the big prefab and
                // two or more pick the giant one.
                if (biggerBulletPerkCount == 1)
                {
                    modifiedShotgunProjectile = shotgunBigProjectile;
                }
                else if (biggerBulletPerkCount > 1)
                {
                    modifiedShotgunProjectile = shotgunGiantProjectile;
                }

                if (damagePerkCount == 1 && modifiedShotgunProjectile.levelTwoProjectile)
                {
                    modifiedShotgunProjectile = modifiedShotgunProjectile.levelTwoProjectile;
                }
                else if (damagePerkCount > 1 && modifiedShotgunProjectile.levelThreeProjectile)
                {
                    modifiedShotgunProjectile = modifiedShotgunProjectile.levelThreeProjectile;
                }

                muzzleFlash = PoolManager.Pools["Extra"].Spawn(shotgunMuzzleFlash, muzzleFlashTransform.position, muzzleFlashRotation);
                AudioHandler.Instance.PlayClipAtLocation(shotgunSound, this.transform.position, shotgunSoundVolume, 1f, true);

                // Unlike the super shotgun, ExtraBarrel here does not need SuperPerks. Example: 8
                // + 8 * 25 / 100 = 10, and the loop runs for i = 1 to 9; with no bonus the count
                // stays 8 and i runs 1 to 7.
                float extraBarrelChance = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.ExtraBarrel);
                float shotgunBullets = shotgunBulletCount;
                if (extraBarrelChance >= 0f)
                {
                    shotgunBullets += (shotgunBulletCount * extraBarrelChance / 100f);
                }

                for (int i = 1; i < shotgunBullets; i++)
                {
                    Quaternion scatterRotationToFireAt = newRot * Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-shotgunSpreadAngle, shotgunSpreadAngle)));

                    PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(modifiedShotgunProjectile.transform, bulletTransform.position, scatterRotationToFireAt).GetComponent<PlayerProjectile>());
                    playerProjectile.playerId = playerId;
                    playerProjectile.isASplit = false;
                    playerProjectile.prefab = modifiedShotgunProjectile;
                    playerProjectile.SetPerks();
                }
            }

            // Set only when a flash was spawned for this shot; a throttled super pistol volley
            // leaves it null.
            if (muzzleFlash)
            {
            	muzzleFlash.GetComponent<SpriteRenderer> ().flipX = shouldFlipX;
			    if (muzzleFlash.GetComponent<LightingSpriteRenderer2D>())
			    {
				    muzzleFlash.GetComponent<LightingSpriteRenderer2D>().flipX = shouldFlipX;
			    }

				if (shouldFlipX)
				{
					muzzleFlash.rotation = Quaternion.Euler (0, 0, angle + 180);
				}
            }

			// Cleared on every weapon path, including a super pistol volley that spawned no flash.
			fireable = false;

			// Stopping any pending Cooldown first leaves only one routine in charge of setting
			// fireable.
			if (cooldownRoutine != null)
			{
				StopCoroutine (cooldownRoutine);
			}
			cooldownRoutine = StartCoroutine (Cooldown ());
        }
    }

    /// <summary>
    /// Spawns two copies of the prefab for the ExtraBarrel bonus. From a visible weapon, both leave
    /// the barrel point angled ±twoBulletAngle. Otherwise they leave the side spawn point in
    /// parallel, pushed apart by the offset across the aim axis. When the weapon is hidden and the
    /// spawn matches no side, nothing is spawned.
    /// </summary>
    private void FireTwoBullets(Projectile projectilePrefab, Transform bulletSpawnPosition, Quaternion rotationToFireAt)
    {
        float offset;
        // The offset grows with projectile size, read from the prefab name: "BIG" gives 0.425,
        // "GIANT" 0.475 and any other name 0.375 units to each side.
        if (projectilePrefab.name.Contains("BIG"))
        {
            offset = .425f;
        }
        else if (projectilePrefab.name.Contains("GIANT"))
        {
            offset = .475f;
        }
        else
        {
            offset = .375f;
        }

        Transform bulletTransform = bulletSpawnPosition;
        if (weapon && weapon.gameObject.activeInHierarchy)
        {
            bulletTransform = weaponBulletSpawn;
            PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(
                projectilePrefab.transform, 
                new Vector3(bulletTransform.position.x, bulletTransform.position.y, bulletTransform.position.z), 
                rotationToFireAt * Quaternion.Euler(0, 0, twoBulletAngle)).GetComponent<PlayerProjectile>());
            playerProjectile.playerId = playerId;
            playerProjectile.isASplit = false;
            // The cast requires the prefab to be a PlayerProjectile, which it is for the pistol
            // prefabs FireShot passes.
            playerProjectile.prefab = (PlayerProjectile)projectilePrefab;
            playerProjectile.SetPerks();

            PlayerProjectile playerProjectile2 = (PoolManager.Pools["Projectile"].Spawn(
                projectilePrefab.transform, 
                new Vector3(bulletTransform.position.x, bulletTransform.position.y, bulletTransform.position.z),
                rotationToFireAt * Quaternion.Euler(0, 0, -twoBulletAngle)).GetComponent<PlayerProjectile>());
            playerProjectile2.playerId = playerId;
            playerProjectile2.isASplit = false;
            playerProjectile2.prefab = (PlayerProjectile)projectilePrefab;
            playerProjectile2.SetPerks();
        }
        else if (bulletSpawnPosition == upBulletSpawn || bulletSpawnPosition == downBulletSpawn)
        {
            // Facing up or down, the pair sits left and right of the spawn point, for example at x
            // - 0.375 and x + 0.375 for a normal bullet.
            PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, new Vector3(bulletTransform.position.x - offset, bulletTransform.position.y, bulletTransform.position.z), rotationToFireAt).GetComponent<PlayerProjectile>());
            playerProjectile.playerId = playerId;
            playerProjectile.isASplit = false;
            playerProjectile.prefab = (PlayerProjectile)projectilePrefab;
            playerProjectile.SetPerks();

            PlayerProjectile playerProjectile2 = (PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, new Vector3(bulletTransform.position.x + offset, bulletTransform.position.y, bulletTransform.position.z), rotationToFireAt).GetComponent<PlayerProjectile>());
            playerProjectile2.playerId = playerId;
            playerProjectile2.isASplit = false;
            playerProjectile2.prefab = (PlayerProjectile)projectilePrefab;
            playerProjectile2.SetPerks();
        }
        else if (bulletSpawnPosition == rightBulletSpawn || bulletSpawnPosition == leftBulletSpawn)
        {
            // Facing left or right, the pair sits below and above the spawn point.
            PlayerProjectile playerProjectile = (PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, new Vector3(bulletTransform.position.x, bulletTransform.position.y - offset, bulletTransform.position.z), rotationToFireAt).GetComponent<PlayerProjectile>());
            playerProjectile.playerId = playerId;
            playerProjectile.isASplit = false;
            playerProjectile.prefab = (PlayerProjectile)projectilePrefab;
            playerProjectile.SetPerks();

            PlayerProjectile playerProjectile2 = (PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, new Vector3(bulletTransform.position.x, bulletTransform.position.y + offset, bulletTransform.position.z), rotationToFireAt).GetComponent<PlayerProjectile>());
            playerProjectile2.playerId = playerId;
            playerProjectile2.isASplit = false;
            playerProjectile2.prefab = (PlayerProjectile)projectilePrefab;
            playerProjectile2.SetPerks();
        }
    }

    #endregion

    #region Player Functions

    /// <summary>
    /// Stops the player, hides the weapon and marks this player's portrait dead: player 0 on the
    /// left, any other on the right. In a two-player game, when the revive overlay has not been
    /// shown yet and the other player is still active, the overlay opens on the surviving player's
    /// side.
    /// </summary>
    void PlayerDead()
    {
        // Temporarily turn off player controls
        controlsEnabled = false;
        this.moveDirection = Vector2.zero;
        this.rb2d.velocity = Vector2.zero;
        animator.SetTrigger("Death");

        this.weapon.gameObject.SetActive(false);

        if (playerId == 0) {
            GUIContainer.Instance.PortraitGUI.SetLeftDead(characterName);
        } else {
            GUIContainer.Instance.PortraitGUI.SetRightDead(characterName);
        }

        if (Singleton<GameCoordinator>.Instance.isTwoPlayer && !Singleton<GameCoordinator>.Instance.hasShownReviveOverlay)
        {
            if (playerId == 0)
            {
                if (Singleton<GameCoordinator>.Instance.player2 && Singleton<GameCoordinator>.Instance.player2.gameObject.activeInHierarchy)
                {
                    ReviveOverlay overlay = Singleton<MenuPresenter>.Instance.OpenReviveOverlay();
                    overlay.SetRightPosition();
                }
            }
            else
            {
                if (Singleton<GameCoordinator>.Instance.player1 && Singleton<GameCoordinator>.Instance.player1.gameObject.activeInHierarchy)
                {
                    ReviveOverlay overlay = Singleton<MenuPresenter>.Instance.OpenReviveOverlay();
                    overlay.SetLeftPosition();
                }
            }
        }
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Works out the wait for the equipped weapon, waits, then sets fireable. The pistol and
    /// shotgun always take FiringRate perks. Super weapons take them only with SuperPerks, and also
    /// take the SuperRapidFire bonus.
    /// </summary>
    private IEnumerator Cooldown()
    {
        float cooldownAmount;
        switch (equippedWeapon)
        {
            case Weapon.Pistol:
                cooldownAmount = this.pistolCooldown;
                break;
            case Weapon.PistolSuper:
                cooldownAmount = this.pistolSuperCooldown;
                break;
            case Weapon.ShotgunSuper:
                cooldownAmount = this.shotgunSuperCooldown;
                break;
            case Weapon.Shotgun:
                cooldownAmount = this.shotgunCooldown;
                break;
            // Reached only by a value outside the four named weapons.
            default:
                cooldownAmount = 2;
			Debug.LogError("No equippped weapon! Cooldown set to 2 seconds.");
                break;
        }

        float modifiedCooldownAmount = cooldownAmount;

        // Each perk subtracts a share of the base cooldown, not of the running value. Example:
        // pistol 0.2 s with FiringRate perks of 10 and 15 gives 0.2 - 0.02 - 0.03 = 0.15 s.
        if(equippedWeapon == Weapon.Pistol || equippedWeapon == Weapon.Shotgun || Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
        {
            for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
            {
                if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.FiringRate)
                {
                    modifiedCooldownAmount -= (cooldownAmount * Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f);
                }
            }
        }

        if (equippedWeapon == Weapon.PistolSuper || equippedWeapon == Weapon.ShotgunSuper)
        {
            float superCooldown = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperRapidFire);
            if (superCooldown >= 0f)
            {
                modifiedCooldownAmount -= (cooldownAmount * superCooldown / 100f);
            }
        }

        // A dash burst replaces the whole result with a percentage of the base: 0.2 s at a
        // DashBurst value of 25 gives 0.05 s. didFireBurst then makes the end of the dash lock
        // bursts until BurstCooldown ends.
        if(dashState == DashState.Dashing && Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.DashBurst) > 0f && canFireBurst)
        { 
            if (equippedWeapon == Weapon.Pistol || equippedWeapon == Weapon.Shotgun || Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
            {
                modifiedCooldownAmount = cooldownAmount * Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.DashBurst) / 100f;
                didFireBurst = true;
            }
        }


        yield return new WaitForSeconds(modifiedCooldownAmount);
        fireable = true;
    }

    /// <summary>
    /// FiringRate perks shorten the missile wait the same way as shots: 5 s with one perk of 20
    /// gives 4 s. No super or burst rules apply here.
    /// </summary>
    private IEnumerator MissileCooldown()
    {
        float modifiedCooldownAmount = missileCooldown;
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.FiringRate)
            {
                modifiedCooldownAmount -= (missileCooldown * Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f);
            }
        }

        yield return new WaitForSeconds(modifiedCooldownAmount);
        this.missileFireable = true;
    }

    private IEnumerator PistolSuperMuzzleFlashCoolwon()
    {
        yield return new WaitForSeconds(pistolSuperMuzzleFlashCooldown);
        pistolSuperMuzzleFlashPlayable = true;
    }

    /// <summary>
    /// Sets the pistol back after timeUntilPowerupEnds seconds, whatever weapon is equipped at that
    /// moment.
    /// </summary>
    private IEnumerator CountdownUntilPowerupEnds()
    {
        if(timeUntilPowerupEnds < 0f)
        {
            yield break;
        }
        yield return new WaitForSeconds(timeUntilPowerupEnds);
        equippedWeapon = Weapon.Pistol;
    }

    /// <summary>
    /// The outer test lets a running dash or dash cooldown keep advancing while controls are off,
    /// but a new dash can start only with controls on.
    /// </summary>
    private void CheckIfDashing()
    {
        if(dashState != DashState.Ready || controlsEnabled == true)
        {
            switch (dashState)
            {
                case DashState.Ready:
                    if (player.GetButtonDown("Dash"))
                    {
                        float x = player.GetAxis("Move Horizontal");
                        float y = player.GetAxis("Move Vertical");

                        Vector2 moveDir = new Vector2(x, y);

                        moveDir = moveDir.normalized;

                        // A dash needs a movement direction. With the stick centred, the press is
                        // ignored and the state stays Ready.
                        if (moveDir == Vector2.zero)
                        {
                            return;
                        }

                        rb2d.velocity = moveDir * dashSpeed;
                        // The PlayerInvincible layer and half alpha mark the dash; both are undone
                        // when dashTime elapses.
                        this.gameObject.layer = LayerMask.NameToLayer("PlayerInvincible");
                        foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
                        {
                            sprite.color = new Color(1f, 1f, 1f, 0.5f);
                        }
                        controlsEnabled = false;
                        dashState = DashState.Dashing;

                        // With DashBurst available and not locked, the pending shot cooldown is
                        // cut short so the player can fire at once, and Cooldown then applies the
                        // short burst wait.
                        if (dashState == DashState.Dashing && Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.DashBurst) > 0f && canFireBurst)
                        {
                            if (equippedWeapon == Weapon.Pistol || equippedWeapon == Weapon.Shotgun || Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
                            {
                                fireable = true;
                            }
                        }
                    }
                    break;

                case DashState.Dashing:

                    elapsedDashTime += Time.deltaTime;

                    if (elapsedDashTime >= dashTime)
                    {
                        elapsedDashTime = 0f;
                        this.gameObject.layer = LayerMask.NameToLayer("Player");
                        foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
                        {
                            sprite.color = new Color(1f, 1f, 1f, 1f);
                        }

                        // During a scripted move or restriction, controls stay off and only the
                        // saved value is set, so a later GameUnpaused turns them on.
                        if (shouldAutoMove || isRestricted)
                        {
                            controlsEnabledValue = true;
                        }
                        else
                        {
                            controlsEnabled = true;
                        }

                        dashState = DashState.Cooldown;

                        // Only the value of the first DashInvincibility perk found is passed on.
                        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
                        {
                            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.DashInvincibility)
                            {
                                this.GetComponent<PlayerHealth>().TriggerDashInvincibilty(Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue);
                                break;
                            }
                        }

                        // didFireBurst is true only if a shot's Cooldown began during this dash
                        // while a burst was allowed.
                        if(didFireBurst && Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.DashBurst) > 0f)
                        {
                            canFireBurst = false;
                            didFireBurst = false;
                            StartCoroutine(this.BurstCooldown());
                        }
                    }
                    break;

                // Reuses elapsedDashTime, which was reset to zero when the dash ended.
                case DashState.Cooldown:

                    elapsedDashTime += Time.deltaTime;

                    if (elapsedDashTime >= dashCooldown)
                    {
                        elapsedDashTime = 0f;
                        dashState = DashState.Ready;
                    }
                    break;
            }
        }
    }
    #endregion

    #region Player Powerups

    /// <summary>
    /// A super swaps the weapon according to the PlayerSuper's concrete type and cancels the shot
    /// cooldown. Heal is read only when Super was not pressed this frame, and needs the same ready,
    /// not-in-progress state.
    /// </summary>
    private void CheckForSuper()
    {       
        if(!controlsEnabled && !isDoingPowerTutorial) {
            return;
        }

        if (playerSuper.superIsReady && !playerSuper.superInProgress)
		{
			if (player.GetButtonDown ("Super"))
			{
				playerSuper.TriggerSuper ();
				if (playerSuper.GetType () == typeof(Groom)) {
					equippedWeapon = Weapon.PistolSuper;
				} else {
					equippedWeapon = Weapon.ShotgunSuper;
				}

				if (this.cooldownRoutine != null) {
					StopCoroutine (this.cooldownRoutine);
				}
				fireable = true; // When Super is fired, start firing immediately if trigger is being held down
			}
			else if (player.GetButtonDown("Heal"))
			{
				playerSuper.TriggerSelfHeal ();
			}
			
		}
    }

    /// <summary>
    /// Returns to the base weapon using the same type test as CheckForSuper: a Groom goes back to
    /// the pistol and any other type to the shotgun.
    /// </summary>
    public void SuperDone()
    {
        if (playerSuper.GetType() == typeof(Groom))
        {
            equippedWeapon = Weapon.Pistol;
        }
        else
        {
            equippedWeapon = Weapon.Shotgun;
        }
    }

    /// <summary>
    /// The Ability button places or detonates items through LayTurret, only while controls are on.
    /// </summary>
    private void CheckForMine()
    {
        if(!controlsEnabled) {
            return;
        }

        if (player.GetButtonDown("Ability"))
        {
            LayTurret();
        }
    }

    /// <summary>
    /// Runs after a burst dash ends; until it finishes, dashes cannot shorten the shot cooldown.
    /// </summary>
    private IEnumerator BurstCooldown()
    {
        yield return new WaitForSeconds(burstCooldown);
        this.canFireBurst = true;
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Pauses input to the player
    /// </summary>
    public void GamePaused()
    {
        // Saves the current state so GameUnpaused restores it rather than forcing controls on.
        controlsEnabledValue = controlsEnabled;
        controlsEnabled = false;
    }

    /// <summary>
    /// Resumes input to the player
    /// </summary>
    public void GameUnpaused()
    {
        controlsEnabled = controlsEnabledValue;
    }

    public void SetMoving(bool moving)
    {
        animator.SetBool("Moving", moving);
    }

    /// <summary>
    /// Starts a dash from code, without the Dash button or the Ready check. A centred stick
    /// normalizes to zero, giving a dash with no motion but the same invincibility, transparency
    /// and timing.
    /// </summary>
    public void StartDash()
    {
        elapsedDashTime = 0f;
        float x = player.GetAxis("Move Horizontal");
        float y = player.GetAxis("Move Vertical");

        Vector2 moveDir = new Vector2(x, y);

        moveDir = moveDir.normalized;

        rb2d.velocity = moveDir * dashSpeed;
        gameObject.layer = LayerMask.NameToLayer("PlayerInvincible");
        foreach (SpriteRenderer sprite in this.GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.color = new Color(1f, 1f, 1f, 0.5f);
        }
        controlsEnabled = false;
        dashState = DashState.Dashing;

        if (dashState == DashState.Dashing && Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.DashBurst) > 0f && canFireBurst)
        {
            if (equippedWeapon == Weapon.Pistol || equippedWeapon == Weapon.Shotgun || Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0f)
            {
                fireable = true;
            }
        }
    }

    /// <summary>
    /// Scans every active PlayerItem in the scene and counts those stamped with this playerId.
    /// Below the limit, it spawns a new item from the Projectile pool. At the limit, a
    /// RemoteDetonation perk makes every owned item explode instead. Example: a limit of 1 plus
    /// TwoMines allows 2, so the third press detonates both.
    /// </summary>
    public void LayTurret()
    {
        int spawnedPlayerItems = 0;
        List<PlayerItem> playerItemList = new List<PlayerItem>();
        foreach (PlayerItem aPlayerItem in FindObjectsOfType<PlayerItem>())
        {
            if (aPlayerItem.playerId == playerId)
            {
                spawnedPlayerItems++;
                playerItemList.Add(aPlayerItem);
            }
        }

        float maxMines = maxPlayerItems;
        float twoMinesBonus = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.TwoMines);
        if (twoMinesBonus >= 0f)
        {
            maxMines += 1f;
        }

        // maxMines is a float, so the integer count is compared against it directly.
        if (spawnedPlayerItems < maxMines)
        {
            // Create Turret/Mine
            PlayerItem spawnedItem = PoolManager.Pools["Projectile"].Spawn(playerItem.transform, new Vector3(transform.position.x + playerItemSpawnOffset.x, transform.position.y + playerItemSpawnOffset.y, transform.position.z), Quaternion.identity).GetComponent<PlayerItem>();
            spawnedItem.playerId = playerId;
        }
        else
        {
            bool shouldExplodeTurret = false;
            for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
            {
                if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.RemoteDetonation)
                {
                    shouldExplodeTurret = true;
                }
            }

            if (shouldExplodeTurret)
            {
                foreach (PlayerItem aPlayerItem in playerItemList)
                {
                    aPlayerItem.GetComponent<Mine>().TriggerExplosion();
                }
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines cancels the pending shot, missile, flash and burst cooldowns, so each flag
    /// they would have set is set here directly.
    /// </summary>
    public void Respawn(Vector3 position)
    {
        StopAllCoroutines();
        // EnableControls sets controls on again 0.1 s later, on top of the immediate assignment
        // below.
        Invoke("EnableControls", .1f);
        controlsEnabled = true;
        fireable = true;
        this.missileFireable = true;
        this.canFireBurst = true;
        this.pistolSuperMuzzleFlashPlayable = true;

        transform.position = position;

        GetComponent<PlayerHealth>().Respawn();
    }

    /// <summary>
    /// Target of the delayed Invoke in Respawn, which calls it by name, so renaming it means
    /// updating that string.
    /// </summary>
    void EnableControls()
    {
        controlsEnabled = true;
    }

    #endregion
}
