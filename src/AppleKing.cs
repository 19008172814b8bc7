/*
 * Runs a two-phase boss fight from one component that serves both the main king and a translucent
 * twin it spawns from the "Enemy" pool. Start tells the two apart by whether a PreRuntimePoolItem
 * component is present. In phase one, Update steers the king along y = 7.5 toward the chosen
 * player's x. MakeNextMove and the public hooks (DoneCharging, DoneFiringLaser, StopAttack,
 * RecoveredFromAttack) then alternate moving with firing from FireShots, which adds orbs as
 * enrageStage rises with damage. At half health Hit calls SwitchToNextPhase, Update then runs
 * StartCastingSpell and StartDuplicating, and both halves patrol their own side in FireAndMove
 * while each hit copies health across the mutual duplicate references. At a quarter health Enrage
 * sends both halves to fixed side positions to fire dark orbs, and death runs timed coroutines for
 * explosions, red flashing, blood pools and a delayed base SpawnPickups.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using PathologicalGames;
using UnityEngine;
using yaSingleton;

public class AppleKing : EnemyBoss
{
    #region SERIALIZED VARIABLES
	/// <summary>
	/// Renderers that Flash, the red tints and the translucent duplication look all recolour
	/// together. Element 0 supplies originalMaterial in Awake, and SpawnPickupsAfterTime hides
	/// elements 0, 1 and 3 (and 2 for the twin), so the array is indexed up to 3.
	/// </summary>
	[Header("Apple King")]
	[SerializeField]
	private SpriteRenderer[] spriteRenderers = null;

	/// <summary>
	/// Spawn point for every beam and orb that FireShots creates.
	/// </summary>
	[SerializeField]
	private Transform rodPosition = null;

	[Header("Hurt")]
	[SerializeField]
	private AudioClip hurtAudioClip = null;
	/// <summary>
	/// Base delay before hurt feedback can replay. ResetHurt adds a random offset of up to plus or
	/// minus hurtCooldownRange, so the defaults give 0.5 to 3.5 seconds.
	/// </summary>
	[SerializeField]
	private float hurtCooldown = 2f;
	[SerializeField]
	private float hurtAudioVolume = 0f;
	[SerializeField]
	private float hurtCooldownRange = 1.5f;

	[Header("NormalFire")]
	[SerializeField]
	private KingProjectile expandingBeamProjectile = null;
	[SerializeField]
	private AudioClip fireClip = null;
	[SerializeField]
	private float volume = 0.5f;
	/// <summary>
	/// Gap between FireShots spawns, also read by OrbFire and FireAndMove. It changes at runtime:
	/// RestartFight adds 0.1, FireAndMove subtracts 0.1 at each turn-around with a 0.05 floor, and
	/// Enrage sets 1.75. The serialized value is only the starting point.
	/// </summary>
	[SerializeField]
	private float timeBetweenIndividualShots = 0.1f;

	[Header("Orb")]
	[SerializeField]
	private EnemyProjectile orbProjectile = null;
	[SerializeField]
	private EnemyProjectile darkOrbProjectile = null;
	[SerializeField]
	private AudioClip orbAudioClip = null;
	[SerializeField]
	private float orbVolume = 0.5f;
	/// <summary>
	/// Only ever switched off, at the end of FlashBarrelsOff during death.
	/// </summary>
	[SerializeField]
	private GameObject playerWalls = null;
	[SerializeField]
	private GameObject barrels = null;

	[Header("Intro")]
	[SerializeField]
	private float startWaitTime = 12.5f;

	[Header("Duplicate")]

	[SerializeField]
	private AudioClip spellClip = null;
	[SerializeField]
	private float spellVolume = 0.5f;

	/// <summary>
	/// Prefab spawned from the "Enemy" pool by StartDuplicating; it must carry an AppleKing, and
	/// Start sets it up as the twin only if it has no PreRuntimePoolItem.
	/// </summary>
	[SerializeField]
	private Transform appleKingDuplicate = null;
	[SerializeField]
	private GameObject characterLight = null;

	[Header("Blood Pool")]
	[SerializeField]
	private float bloodPoolRadius = 2.5f;
	[SerializeField]
	private float bloodPoolDuration = 4f;

	[Header("Explosion")]
	[SerializeField]
	private Transform explosion = null;
	[SerializeField]
	private AudioClip explosionSound = null;
	[SerializeField]
	private float explosionVolume = 0.4f;
	[SerializeField]
	private Transform finalExplosion = null;
	[SerializeField]
	private AudioClip finalExplosionSound = null;
	[SerializeField]
	private float finalExplosionVolume = 0.6f;
	#endregion

	#region HIDDEN VARIABLES
	/// <summary>
	/// Seconds of intro elapsed; it stops growing once it reaches startWaitTime.
	/// </summary>
	private float countWaitTime;

	/// <summary>
	/// End of the top row (x = 12 or -12, y = 7.5) that Update paths toward, on whichever side the
	/// target lies.
	/// </summary>
	[HideInInspector]
	public Vector3 targetPosition;

	private AIPath pathNavigator;

	[HideInInspector]
	public Transform target;
	[HideInInspector]
	public Transform isCopy;

	private bool isFiring;

	private AKFace face;
	private AKScepter scepter;
    private AKLimbs limbs;
    private AKBody body;
	/// <summary>
	/// Values 0 to 2 track health bands in phase one, 3 marks the phase switch (and the twin from
	/// birth), 4 the duplicated phase and 5 the enraged end. Update branches on values below 3, and
	/// FireShots on values below 5.
	/// </summary>
	private int enrageStage;
	private bool isShaking;
	private bool canPlayHurt = true;

	/// <summary>
	/// While true, Hit ignores damage, FireShots and OrbFire stop early, and Update runs the
	/// phase-switch movement. ResetAfterDuplication clears it.
	/// </summary>
	[HideInInspector]
	public bool switchingPhases;

	/// <summary>
	/// Anchor for the shaking jitter in Update. It is drifted apart during duplication and pinned
	/// by MoveToSides and StartExplosionsAfterTime.
	/// </summary>
	private Vector3 originalPosition;

	/// <summary>
	/// True only on the twin. It mirrors every side choice: drift target, patrol side, enraged
	/// position and dark-orb angles.
	/// </summary>
	private bool isDuplicate;
	private bool isDuplicating;
	/// <summary>
	/// Direction of the next FireAndMove step: away from the centre when true, back toward it when
	/// false.
	/// </summary>
	private bool moveOut = true;

	/// <summary>
	/// Set on both halves by StartDuplicating so each can copy health and death to the other; it is
	/// null before duplication.
	/// </summary>
	[HideInInspector]
	public AppleKing duplicate;

	/// <summary>
	/// Latest FireAndMove coroutine. The loop replaces this handle every step, so Enrage and
	/// TriggerDeathAnimationOrDespawn stop whichever step is running.
	/// </summary>
	private Coroutine fireAndMove;
	private Coroutine fireShots;

	private Enemy enemy;
	#endregion

	#region ENUMS
	/// <summary>
	/// Phase-one attack-cycle state read by MakeNextMove; Guard has no behaviour there.
	/// </summary>
	public enum BossState
    {
        Attack,
        Move,
        Guard,
        Pause,
    }

    [HideInInspector]
    public BossState state;
    #endregion

	#region UNITY MESSAGE METHODS
	/// <summary>
	/// Caches the child part controllers. originalMaterial comes from the first renderer and is
	/// what RestoreMaterial puts back on all of them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		pathNavigator = GetComponent<AIPath>();
		face = GetComponentInChildren<AKFace>();
		scepter = GetComponentInChildren<AKScepter>();
		limbs = GetComponentInChildren<AKLimbs>();
		body = GetComponentInChildren<AKBody>();
		originalMaterial = spriteRenderers[0].sharedMaterial;
		enrageStage = 0;
	}

	protected override void Start()
	{
		base.Start();
		// Only an instance with a PreRuntimePoolItem runs the intro; any instance without one is
		// set up as the twin and joins the duplication already in progress.
		if (GetComponent<PreRuntimePoolItem>())
		{
			state = BossState.Move;
			// Speed is set, but canMove stays false until StartSequenceComplete, so the king holds
			// still through the timed intro: aggro face at 2 s, dialog at 3 s, attack pose at 6 s
			// and the end at startWaitTime.
			pathNavigator.maxSpeed = movementSpeed;
			pathNavigator.destination = transform.position;
			pathNavigator.canMove = false;
			Invoke("ShowAggro", 2f);
			Invoke("ShowAttack", 6f);
			Invoke("ShowDialog", 3f);
			Invoke("StartSequenceComplete", startWaitTime);
			FindTargetPlayer();

			GUIContainer.Instance.HealthGUI.EnableBossHealth();
			barrels.SetActive(false);
		}
		else
		{
			// The twin starts in the state the original reaches in Update just before spawning it:
			// stage 3, switching, shaking in place, translucent and mid-spell. It starts its own
			// RestartFight and ResetAfterDuplication so both halves resume at nearly the same
			// moment.
			pathNavigator.canMove = false;
			pathNavigator.maxSpeed = 0f;
			enrageStage = 3;
			switchingPhases = true;
			isShaking = true;
			face.SetAKFaceAggro();
			face.SetAKFaceAttack();
            limbs.Aggro();
            scepter.CastSpell();
			isDuplicate = true;
			isDuplicating = true;
			originalPosition = transform.position;

			foreach(SpriteRenderer renderer in spriteRenderers)
			{
				renderer.color = new Color(1f, 1f, 1f, 0.5f);
			}

			StartCoroutine(RestartFight());
			StartCoroutine(ResetAfterDuplication());
		}
		// Local avoidance is turned off for both halves.
		if (rvoController)
		{
			rvoController.enabled = false;
		}
	}
	/// <summary>
	/// Stops coroutines so a despawned pooled instance does not keep firing or moving.
	/// </summary>
	protected override void OnDespawned()
	{
		base.OnDespawned();
		StopAllCoroutines();
	}

	protected override void Update()
    {
		base.Update();

        // Phase one lasts until Hit raises enrageStage to 3.
        if (enrageStage < 3)
        {
            if (countWaitTime < startWaitTime)
            {
                // Fills the boss bar in step with the intro, held below 0.99 until the wait is
                // over. At 6.25 of 12.5 seconds it shows 6.25 / 12.5 × 0.99 = 0.495.
                countWaitTime += Time.deltaTime;
                if (countWaitTime < startWaitTime)
                {
                    GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Min(countWaitTime / startWaitTime * .99f, .99f));
                }
                else
                {
                    GUIContainer.Instance.HealthGUI.SetBossHealth(1f);
                }
            }

            // With no live target, the frame is skipped after one retry, so the king stops
            // steering while no player can be found.
            if (!target || !target.gameObject.activeInHierarchy)
			{
                FindTargetPlayer();
                if (!target || !target.gameObject.activeInHierarchy)
				{
                    return;
                }
            }

            // The destination is the far end of the row on the target's side, and the Move check
            // below, not arrival, halts the king. Example: with the target at x = 3 and the king
            // at x = 6, 4.65 < 6, so the king heads for x = -12 and stops once within 0.5 of x =
            // 4.65.
            if (target.position.x + 1.65f < transform.position.x)
            {
                targetPosition = new Vector3(-12f, 7.5f, 0f);
            }
            else
            {
                targetPosition = new Vector3(12f, 7.5f, 0f);
            }

            // Repaths every frame while on the top row or after arriving, so a change of side
            // takes effect at once.
            if (transform.position.y >= 7.4f || pathNavigator.reachedDestination)
            {
                pathNavigator.destination = targetPosition;
                pathNavigator.SearchPath();
            }

            if (state == BossState.Move && target && target.gameObject.activeInHierarchy)
            {
                if (transform.position.y >= 7.4f || pathNavigator.reachedDestination)
                {
                    // Pause falls straight through to Attack inside MakeNextMove, so arriving
                    // above the target starts PrepareForAttack in the same frame.
                    if (IsCloseToTargetXValue(.5f))
                    {
                        state = BossState.Pause;
                        pathNavigator.canMove = false;
                        pathNavigator.maxSpeed = 0f;
                        MakeNextMove();
                    }
                }
            }
        }
        else
        {
            // The phase switch first waits to reach the centre set by SwitchToNextPhase, then
            // shakes in place while casting.
            if (switchingPhases)
            {
                if (!isShaking)
                {
                    // Reaching the centre starts the one-time cast; setting isShaking stops this
                    // branch from starting it again.
                    if (pathNavigator.reachedDestination)
                    {
                        pathNavigator.canMove = false;
                        pathNavigator.maxSpeed = 0f;
                        originalPosition = transform.position;
                        StartCoroutine(StartCastingSpell());
                        isShaking = true;
                    }
                }

                if (isShaking)
                {
                    float step = 2 * Time.deltaTime;
                    // Once duplication begins, the jitter anchor slides apart at 2 units a second,
                    // the twin's toward x = 2 and the original's toward x = -2. This separates the
                    // halves before ResetAfterDuplication snaps them there.
                    if (isDuplicating)
                    {
                        if (isDuplicate)
                        {
                            step = 2 * Time.deltaTime;
                            originalPosition = Vector3.MoveTowards(originalPosition, new Vector3(2f, 7.5f, 0f), step);
                        }
                        else
                        {
                            step = 2 * Time.deltaTime;
                            originalPosition = Vector3.MoveTowards(originalPosition, new Vector3(-2f, 7.5f, 0f), step);
                        }
                    }
                    step = 2 * Time.deltaTime;

                    // Each frame moves at up to 2 units a second toward a random point within
                    // 0.125 of the anchor, which reads as shaking; Vector2.MoveTowards sets z to
                    // 0.
                    transform.position = Vector2.MoveTowards(transform.position, originalPosition + Random.insideUnitSphere * 0.125f, step);
                }
            }
        }

        // Also shakes during the explosion part of death, while StartExplosionsAfterTime holds
        // isShaking true.
        if (hasDied && isShaking)
        {
            float step = 2 * Time.deltaTime;
            transform.position = Vector2.MoveTowards(transform.position, originalPosition + Random.insideUnitSphere * 0.125f, step);
        }
    }
    #endregion

    #region METHODS
	/// <summary>
	/// Starts the shot loop after PrepareForAttack; it keeps firing until StopAttack clears
	/// isFiring.
	/// </summary>
	public void DoneCharging()
	{
		FireAtPlayer();
	}

	/// <summary>
	/// Returns to moving after one second; the delayed MakeNextMove sees Move, unless state changed
	/// meanwhile, and re-enables the path follower.
	/// </summary>
	public void DoneFiringLaser()
	{
		state = BossState.Move;
		Invoke("MakeNextMove", 1f);
	}

	private void ShowAggro()
	{
		face.SetAKFaceAggro();
	}

	private void ShowAttack()
	{
		limbs.Aggro();
		scepter.CastSpell();
		face.SetAKFaceAttack();
	}

	private void ShowDialog()
	{
		Singleton<DialogCoordinator>.Instance.ShowKingDialog(6.5f);
	}

    /// <summary>
    /// Second step of the phase switch, one second after reaching the centre; StartDuplicating
    /// follows a second later.
    /// </summary>
    private IEnumerator StartCastingSpell()
	{
		yield return new WaitForSeconds(1f);

		face.SetAKFaceAttack();
		limbs.Aggro();
		scepter.CastSpell();

		StartCoroutine(StartDuplicating());

		AudioHandler.Instance.PlayClipAtLocation(spellClip, transform.position, spellVolume, 1f, false);
	}

	private IEnumerator StartDuplicating()
	{
		yield return new WaitForSeconds(1f);

		foreach (SpriteRenderer renderer in spriteRenderers)
		{
			renderer.color = new Color(1f, 1f, 1f, 0.5f);
		}

		isDuplicating = true;
		// The twin spawns on top of this king with matching health and a back reference, and this
		// king keeps the spawned one in duplicate, so the pair is linked both ways from here on.
		duplicate = PoolManager.Pools["Enemy"].Spawn(appleKingDuplicate, transform.position, Quaternion.identity).GetComponent<AppleKing>();
		duplicate.health = health;
		duplicate.duplicate = this;

		// Controls return after 5 s, and positions and opacity after 3 s.
		StartCoroutine(RestartFight());
		StartCoroutine(ResetAfterDuplication());
	}

	/// <summary>
	/// Uses the same 1.65 offset from the target's x as Update's side choice, so the king stops
	/// where it aims.
	/// </summary>
	private bool IsCloseToTargetXValue(float checkRange)
	{
		if (Mathf.Abs(target.position.x + 1.65f - transform.position.x) <= checkRange)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Advances the phase-one cycle. Move re-enables pathing, Pause promotes to Attack and recurses
	/// once, and Attack poses for firing; Guard and any other value do nothing.
	/// </summary>
	private void MakeNextMove()
	{
		switch (state)
		{
			case BossState.Move:
				pathNavigator.maxSpeed = movementSpeed;
				pathNavigator.canMove = true;
				break;
			case BossState.Attack:
				PrepareForAttack();
				break;
			case BossState.Guard:
				break;
			case BossState.Pause:
				state = BossState.Attack;
				MakeNextMove();
				break;
			default:
				break;
		}
	}

	protected override void Hit(Vector3 hitPosition, Quaternion rotation, Vector2 knockbackDirection, float knockbackPower, float knockbackDuration)
    {
		// Damage is ignored for the whole phase switch, which also covers the twin's first
		// seconds.
		if (switchingPhases)
		{
			return;
		}
        base.Hit(hitPosition, rotation, knockbackDirection, knockbackPower, knockbackDuration);
		// The bar shows at least 1.5% while the king is alive; DisableAndChangeLayersForDeath sets
		// it to 0.
		float healthPercent = health / startHealth;
        GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Max(healthPercent, .015f));

		// Copying health keeps both halves on one pool, so damage to either counts for both.
		if (duplicate)
		{
			duplicate.health = health;
		}

		// In phase one, above 90% is stage 0, above 70% stage 1 and above 50% stage 2, and the
		// first drop to 50% or below starts the phase switch. In stage 4, 40% matches the > .25
		// branch and stays 4, while 20% reaches the last branch and enrages both halves. At stage
		// 5 no branch changes anything.
		if (healthPercent > .9f)
		{
			enrageStage = 0;
		}
		else if (healthPercent > .7f)
		{
			enrageStage = 1;
		}
		else if (healthPercent > .5f)
		{
			enrageStage = 2;
		}
		else if (enrageStage < 3 && healthPercent <= .5f && !switchingPhases)
		{
			enrageStage = 3;
			SwitchToNextPhase();
		}
		else if (enrageStage > 3 && healthPercent > .25f)
		{
			enrageStage = 4;
		}
		else if (enrageStage > 3 && enrageStage != 5)
		{
			Enrage();
			if (duplicate)
			{
				duplicate.Enrage();
			}
		}

		// The hurt face, the limb pose (only when not moving) and the sound are rate-limited by
		// canPlayHurt, which ResetHurt restores.
		if (canPlayHurt && !switchingPhases)
		{
			face.SetHurt();
			if (state != BossState.Move)
			{
				limbs.Hurt();
			}
			if (hurtAudioClip)
			{
				AudioHandler.Instance.PlayClipAtLocation(hurtAudioClip, transform.position, hurtAudioVolume, 1f, true);
			}

			canPlayHurt = false;
			StartCoroutine(ResetHurt());
		}
    }

	/// <summary>
	/// Ends the patrol chain and switches to the final pattern: a red tint once a second, a fixed
	/// side position and dark orbs. The stage 5 guard makes repeated calls do nothing.
	/// </summary>
	public void Enrage()
	{
		if (enrageStage != 5)
		{
			StopCoroutine(fireAndMove);
			isFiring = false;
			StartCoroutine(StartFlashingRed());
			enrageStage = 5;
			pathNavigator.canMove = false;
			limbs.Reset();
			// With a 1.75 s gap, each 5.25 s MultiOrbGo cycle lets FireShots fire up to three dark
			// orbs before it is restarted.
			timeBetweenIndividualShots = 1.75f;
			StartCoroutine(MoveToSides());
			StartCoroutine(MultiOrbGo());
		}
	}

	/// <summary>
	/// Slides at movementSpeed / 2 to a fixed point on the row, x = -9 for the original and x = 12
	/// for the twin. It then disables AIPath and Seeker, so only direct transform moves apply
	/// afterwards.
	/// </summary>
	private IEnumerator MoveToSides()
	{
		pathNavigator.canMove = true;

		Vector3 destination;
		if (isDuplicate)
		{
			destination = new Vector3(12f, 7.5f, 0f);
		}
		else
		{
			destination = new Vector3(-9f, 7.5f, 0f);
		}

		Vector3 currentPosition = transform.position;
		float time = 0f;
		while (transform.position != destination)
		{
			time += Time.deltaTime;
			if (!hasDied)
			{
				// Distance is measured from the starting point, not the current one, so speed
				// stays at movementSpeed / 2 per second and MoveTowards clamps at the destination.
				transform.position = Vector2.MoveTowards(currentPosition, destination, movementSpeed / 2f * time);
			}

			yield return null;
		}

		pathNavigator.canMove = false;
		if (!hasDied)
		{
			transform.position = destination;
			originalPosition = destination;
		}
		pathNavigator.enabled = false;
		GetComponent<Seeker>().enabled = false;
	}

	/// <summary>
	/// After a one-second wind-up, restarts the shot loop every three shot gaps until death.
	/// </summary>
	private IEnumerator MultiOrbGo()
	{
		yield return new WaitForSeconds(1f);
		scepter.CastSpell();
		limbs.Aggro();
		face.SetAKFaceAttack();
		yield return new WaitForSeconds(0.25f);
		while (!hasDied)
		{
			FireAtPlayer();
			yield return new WaitForSeconds(timeBetweenIndividualShots * 3f);
		}
	}

	/// <summary>
	/// Starts the cutscene that leads to duplication. Any present player is paused and restricted,
	/// input is flagged as a cutscene, and the king paths to (0, 7.5), where Update takes over.
	/// Firing also stops, and each projectile still spawned in the Projectile pool is despawned so
	/// none carry into the next phase.
	/// </summary>
	private void SwitchToNextPhase()
	{
		if (Singleton<GameCoordinator>.Instance.player1 && Singleton<GameCoordinator>.Instance.player1.gameObject.activeInHierarchy)
		{
			Singleton<GameCoordinator>.Instance.player1.GamePaused();
			Singleton<GameCoordinator>.Instance.player1.Restrict();
		}
		if (Singleton<GameCoordinator>.Instance.player2 && Singleton<GameCoordinator>.Instance.player2.gameObject.activeInHierarchy)
		{
			Singleton<GameCoordinator>.Instance.player2.GamePaused();
			Singleton<GameCoordinator>.Instance.player2.Restrict();
		}

		PlayerInputManager.Instance.cutsceneInProgress = true;
		
		face.SetAKFaceIdle();
		face.SetAKFaceAggro();
        scepter.Reset();
        limbs.Reset();
		pathNavigator.maxSpeed = movementSpeed;
		pathNavigator.canMove = true;
		pathNavigator.destination = new Vector3(0, 7.5f, 0f);
		pathNavigator.SearchPath();
		switchingPhases = true;

		StopAttack();

		// FindObjectsOfType returns only active objects, and the IsSpawned check limits Despawn to
		// instances this pool holds.
		Projectile[] projectiles = FindObjectsOfType<Projectile>();
		foreach (Projectile projectile in projectiles)
		{
			if (PoolManager.Pools["Projectile"].IsSpawned(projectile.transform))
			{
				PoolManager.Pools["Projectile"].Despawn(projectile.transform);
			}
		}

		GUIContainer.Instance.BlackBars.PresentBarsForDuration(7f, 20f, 200f, 150f, 150f, 0.5f);
	}

	/// <summary>
	/// Ends the cutscene 5 s after duplication starts and begins the patrol chain; the 0.1 added
	/// here is taken back when FireAndMove first finds itself at its inner bound.
	/// </summary>
	private IEnumerator RestartFight()
	{
		yield return new WaitForSeconds(5f);

		if (Singleton<GameCoordinator>.Instance.player1 && Singleton<GameCoordinator>.Instance.player1.gameObject.activeInHierarchy)
		{
			Singleton<GameCoordinator>.Instance.player1.GameUnpaused();
			Singleton<GameCoordinator>.Instance.player1.UnRestrict();
		}
		if (Singleton<GameCoordinator>.Instance.player2 && Singleton<GameCoordinator>.Instance.player2.gameObject.activeInHierarchy)
		{
			Singleton<GameCoordinator>.Instance.player2.GameUnpaused();
			Singleton<GameCoordinator>.Instance.player2.UnRestrict();
		}

		PlayerInputManager.Instance.cutsceneInProgress = false;

		face.SetAKFaceIdle();
		face.SetAKFaceAggro();

		moveOut = true;
		fireAndMove = StartCoroutine(FireAndMove());
		timeBetweenIndividualShots += 0.1f;
	}

	/// <summary>
	/// One patrol step: pose, fire, stop firing, move 1 unit along the row, then start the next
	/// step as a new coroutine. Each half bounces between its inner bound (x = 2 or -2) and its
	/// outer bound (x = 12 or -12), and every turn-around shortens the shot gap by 0.1, down to
	/// 0.05.
	/// </summary>
	private IEnumerator FireAndMove()
	{
		yield return new WaitForSeconds(0.25f);
		scepter.CastSpell();
		limbs.Aggro();
		face.SetAKFaceAttack();
		yield return new WaitForSeconds(0.25f);
		FireAtPlayer();
		// With the default gap of 0.1 raised to 0.2, the wait is 0.35999998 - 0.2 ≈ 0.16 s, so
		// FireShots fires once and finds isFiring cleared at its next check. At the 0.05 floor,
		// the wait of about 0.31 s leaves room for six or seven shots.
		yield return new WaitForSeconds(0.35999998f - timeBetweenIndividualShots);
		isFiring = false;
		limbs.Reset();
		face.SetAKFaceIdle();
		face.SetAKFaceAggro();
		scepter.Reset();
		pathNavigator.canMove = true;
		// Example for the original: it starts at x = -2, which matches the inner bound, so moveOut
		// becomes true and the gap drops from 0.2 to 0.1. Ten steps later, at x = -12, moveOut
		// turns false and the gap falls to about 0, which is clamped to 0.05.
		if ((isDuplicate && transform.position.x >= 12f) || (!isDuplicate && transform.position.x <= -12f))
		{
			moveOut = false;
			timeBetweenIndividualShots -= 0.1f;
		}
		else if ((isDuplicate && transform.position.x <= 2f) || (!isDuplicate && transform.position.x >= -2f))
		{
			moveOut = true;
			timeBetweenIndividualShots -= 0.1f;
		}
		if (timeBetweenIndividualShots < 0.05f)
		{
			timeBetweenIndividualShots = 0.05f;
		}
		Vector3 destination;
		if (isDuplicate)
		{
			if (moveOut)
			{
				destination = new Vector3(transform.position.x + 1f, 7.5f, 0f);
			}
			else
			{
				destination = new Vector3(transform.position.x - 1f, 7.5f, 0f);
			}
		}
		else
		{
			if (moveOut)
			{
				destination = new Vector3(transform.position.x - 1f, 7.5f, 0f);
			}
			else
			{
				destination = new Vector3(transform.position.x + 1f, 7.5f, 0f);
			}
		}
		Vector3 currentPosition = transform.position;
		float time = 0f;
		// Same constant-speed slide as MoveToSides, covering one unit per step.
		while (transform.position != destination)
		{
			time += Time.deltaTime;
			if (!hasDied)
			{
				transform.position = Vector2.MoveTowards(currentPosition, destination, movementSpeed / 2f * time);
			}
			yield return null;
		}
		pathNavigator.canMove = false;
		if (!hasDied)
		{
			transform.position = destination;
		}
		// The chain continues until something stops fireAndMove, which always holds the newest
		// step.
		fireAndMove = StartCoroutine(FireAndMove());
	}

	/// <summary>
	/// Three seconds after duplication starts, restores opacity and clears switchingPhases and
	/// shaking, so Update's phase-switch branch goes idle. It also sets stage 4 and snaps each half
	/// to its inner bound, where FireAndMove begins two seconds later.
	/// </summary>
	private IEnumerator ResetAfterDuplication()
	{
		yield return new WaitForSeconds(3f);

		foreach (SpriteRenderer renderer in spriteRenderers)
		{
			renderer.color = new Color(1f, 1f, 1f, 1f);
		}

		FindTargetPlayer();
		switchingPhases = false;
		isShaking = false;
		face.StartBehavior();
		enrageStage = 4;
		limbs.Reset();
		face.SetAKFaceIdle();
		face.SetAKFaceAggro();
		face.SetAKFaceAttack();
		scepter.Reset();
		if (isDuplicate)
		{
			transform.position = new Vector3(2f, 7.5f, 0f);
		}
		else
		{
			transform.position = new Vector3(-2f, 7.5f, 0f);
		}
	}

	private void RemoveInvincibility()
	{
		isInvincible = false;
		limbs.Reset();
	}

	private void PrepareForAttack()
	{
		scepter.PointScepter();
		limbs.Aggro();
		face.SetAKFaceAggro();
	}

	public void StartAttack()
	{
		FireAtPlayer();
		face.SetAKFaceAttack();
	}

	public void StopAttack()
	{
		isFiring = false;
	}

	/// <summary>
	/// Clearing target makes Update pick a player afresh, possibly a different one, before the next
	/// approach.
	/// </summary>
	public void RecoveredFromAttack()
	{
		target = null;
		state = BossState.Move;
		if (enrageStage < 3)
		{
			face.SetAKFaceIdle();
		}
        limbs.Reset();
		MakeNextMove();
	}

	/// <summary>
	/// Retargets only when the current target is missing or inactive, then restarts the shot loop.
	/// Stopping the previous FireShots keeps one loop per king, and shots still fire when no player
	/// is found, since FireShots does not read the target.
	/// </summary>
	private void FireAtPlayer()
	{
		if (target != null && target.gameObject.activeInHierarchy)
		{
			isFiring = true;

			if (fireShots != null)
			{
				StopCoroutine(fireShots);
			}

			fireShots = StartCoroutine(FireShots());
		}
		else
		{
			FindTargetPlayer();
			isFiring = true;

			if (fireShots != null)
			{
				StopCoroutine(fireShots);
			}

			fireShots = StartCoroutine(FireShots());
		}
	}

	/// <summary>
	/// Picks uniformly among active PlayerController objects; with none found, target stays null.
	/// </summary>
	private void FindTargetPlayer()
	{
		target = null;
        PlayerController[] playerControllers = FindObjectsOfType<PlayerController>();
        if (playerControllers.Length == 0)
        {
            return;
        }
        if (playerControllers.Length == 1)
        {
            target = playerControllers[0].transform;
        }
        else
        {
            int randomPlayer = Random.Range(0, playerControllers.Length);
            target = playerControllers[randomPlayer].transform;
        }
    }

	/// <summary>
	/// Ends the intro: resets the pose, lets the path follower move, sends the king straight up to
	/// y = 7.5 and flashes the barrels in.
	/// </summary>
	private void StartSequenceComplete()
	{
        limbs.Reset();
        scepter.Reset();
		face.SetAKFaceIdle();
		face.StartBehavior();
		pathNavigator.maxSpeed = movementSpeed;
		pathNavigator.canMove = true;
		pathNavigator.destination = new Vector3(transform.position.x, 7.5f, 0f);
		pathNavigator.SearchPath();

		if (barrels)
		{
			StartCoroutine(FlashBarrelsOn());
		}
	}

	/// <summary>
	/// Blinks the barrels for 0.85 s (seven 0.1 s and three 0.05 s gaps) and leaves them active.
	/// </summary>
	private IEnumerator FlashBarrelsOn()
	{
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.05f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.05f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.05f);
		barrels.SetActive(true);
	}

	/// <summary>
	/// Blinks over 0.8 s, ending with the barrels hidden and playerWalls switched off.
	/// </summary>
	private IEnumerator FlashBarrelsOff()
	{
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		barrels.SetActive(false);
		yield return new WaitForSeconds(0.05f);
		barrels.SetActive(true);
		yield return new WaitForSeconds(0.05f);
		barrels.SetActive(false);
		playerWalls.SetActive(false);
	}

	/// <summary>
	/// Re-arms the hurt feedback that Hit turned off.
	/// </summary>
	private IEnumerator ResetHurt()
	{
		yield return new WaitForSeconds(hurtCooldown + Random.Range(-hurtCooldownRange, hurtCooldownRange));
		canPlayHurt = true;
	}

	/// <summary>
	/// Spawns one projectile per gap until isFiring clears or a phase switch begins. It reads
	/// timeBetweenIndividualShots afresh at each wait, so changes apply mid-loop.
	/// </summary>
	private IEnumerator FireShots()
	{
		int shotsFired = 0;
		bool firstOrbWasDown = false;
		while (isFiring)
		{
			if (switchingPhases)
			{
				yield break;
			}

			// Below stage 5, each shot is an expanding beam at 270 degrees. Stages 1 and 2 add an
			// orb on the first shot, picked by a coin flip, and stage 2 repeats that orb kind on
			// every fifth shot (5, 10 and so on).
			if (enrageStage < 5)
			{
				Quaternion fireRotation = Quaternion.Euler(0f, 0f, 270f);
                PoolManager.Pools["Projectile"].Spawn(expandingBeamProjectile.transform, rodPosition.position, fireRotation);
                if (enrageStage == 1 || enrageStage == 2)
                {
                    if (shotsFired == 0)
                    {
                        if (Random.Range(0, 2) == 0)
                        {
                            // An orb sent at 270 degrees is passed false, so OrbFire aims its
                            // beams sideways toward the target. An orb sent sideways is passed
                            // true and fires its beams at 270 degrees.
                            Transform bottomOrb = PoolManager.Pools["Projectile"].Spawn(orbProjectile.transform, rodPosition.position, fireRotation);
                            StartCoroutine(OrbFire(bottomOrb, false));
                            firstOrbWasDown = true;
                        }
                        else
                        {
                            firstOrbWasDown = false;
                            // Sideways orbs go to 180 degrees when x - 1.65 is positive and to 0
                            // degrees otherwise.
                            if (transform.position.x - 1.65f > 0)
                            {
                                fireRotation = Quaternion.Euler(0f, 0f, 180f);
                            }
                            else
                            {
                                fireRotation = Quaternion.Euler(0f, 0f, 0f);
                            }
                            Transform sideOrb = PoolManager.Pools["Projectile"].Spawn(orbProjectile.transform, rodPosition.position, fireRotation);
                            StartCoroutine(OrbFire(sideOrb, true));
                        }
                    }
                    else if (enrageStage == 2)
                    {
                        if (shotsFired % 5 == 0)
                        {
                            if (firstOrbWasDown)
                            {
                                Transform bottomOrb = PoolManager.Pools["Projectile"].Spawn(orbProjectile.transform, rodPosition.position, fireRotation);
                                StartCoroutine(OrbFire(bottomOrb, false));
                            }
                            else
                            {
                                if (transform.position.x - 1.65f > 0)
                                {
                                    fireRotation = Quaternion.Euler(0f, 0f, 180f);
                                }
                                else
                                {
                                    fireRotation = Quaternion.Euler(0f, 0f, 0f);
                                }
                                Transform sideOrb = PoolManager.Pools["Projectile"].Spawn(orbProjectile.transform, rodPosition.position, fireRotation);
                                StartCoroutine(OrbFire(sideOrb, true));
                            }
                        }
                    }
                }
			}
			else
			{
				// Enraged shots are dark orbs in one of three random directions. The halves use
				// mirrored sets, 270/225/180 for the twin and 270/315/0 for the original, and only
				// the horizontal orb fires its beams at 270.
				if (isDuplicate)
				{
                    int shotDir = Random.Range(0, 3);
                    if (shotDir == 0)
                    {
                        Transform darkOrb = PoolManager.Pools["Projectile"].Spawn(darkOrbProjectile.transform, rodPosition.position, Quaternion.Euler(0f, 0f, 270f));
                        StartCoroutine(OrbFire(darkOrb, false));
                    }
                    else if (shotDir == 1)
                    {
                        Transform darkOrb = PoolManager.Pools["Projectile"].Spawn(darkOrbProjectile.transform, rodPosition.position, Quaternion.Euler(0f, 0f, 225f));
                        StartCoroutine(OrbFire(darkOrb, false));
                    }
                    else
                    {
                        Transform darkOrb = PoolManager.Pools["Projectile"].Spawn(darkOrbProjectile.transform, rodPosition.position, Quaternion.Euler(0f, 0f, 180f));
                        StartCoroutine(OrbFire(darkOrb, true));
                    }
				}
				else
				{
                    int shotDir = Random.Range(0, 3);
                    if (shotDir == 0)
                    {
                        Transform darkOrb = PoolManager.Pools["Projectile"].Spawn(darkOrbProjectile.transform, rodPosition.position, Quaternion.Euler(0f, 0f, 270f));
                        StartCoroutine(OrbFire(darkOrb, false));
                    }
                    else if (shotDir == 1)
                    {
                        Transform darkOrb = PoolManager.Pools["Projectile"].Spawn(darkOrbProjectile.transform, rodPosition.position, Quaternion.Euler(0f, 0f, 315f));
                        StartCoroutine(OrbFire(darkOrb, false));
                    }
                    else
                    {
                        Transform darkOrb = PoolManager.Pools["Projectile"].Spawn(darkOrbProjectile.transform, rodPosition.position, Quaternion.Euler(0f, 0f, 0f));
                        StartCoroutine(OrbFire(darkOrb, true));
                    }
				}
			}
			shotsFired += 1;
			AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, volume, 1f, true);
			yield return new WaitForSeconds(timeBetweenIndividualShots);
		}
	}

	/// <summary>
	/// White hit flash on every renderer. A private copy of flashMaterial is made once and reused,
	/// and flashPlayable is cleared here while RestoreMaterial starts FlashCooldown once the
	/// material is back.
	/// </summary>
	protected override void Flash()
	{
		if (!flashPlayable)
		{
			return;
		}

		flashPlayable = false;
		if (!tempMaterial)
		{
			tempMaterial = new Material(flashMaterial);
		}
		tempMaterial.SetColor("_Color", Color.white);
		foreach (SpriteRenderer renderer in spriteRenderers)
		{
			renderer.material = tempMaterial;
		}

		// Restarting the restore timer makes overlapping flashes all end 0.1 s after the latest
		// one.
		if (restoreMaterialCoroutine != null)
		{
			StopCoroutine(restoreMaterialCoroutine);
		}
		restoreMaterialCoroutine = StartCoroutine(RestoreMaterial(0.1f));
	}

	/// <summary>
	/// Puts the material cached in Awake back on every renderer, then starts the flash cooldown.
	/// </summary>
	protected override IEnumerator RestoreMaterial(float restoreTime)
	{
		yield return new WaitForSeconds(restoreTime);
		foreach(SpriteRenderer renderer in spriteRenderers)
		{
			renderer.material = originalMaterial;
		}
		StartCoroutine(FlashCooldown());
	}

	/// <summary>
	/// While the orb stays spawned, drops a beam 0.25 below it every shot gap, starting after half
	/// a gap, and halves that beam's growthMultiplier. Sideways beams face the target's side
	/// relative to the king, not to the orb.
	/// </summary>
	private IEnumerator OrbFire(Transform orb, bool orbShouldFireDown)
	{
		if (switchingPhases)
		{
			yield break;
		}
		yield return new WaitForSeconds(timeBetweenIndividualShots / 2);
		while (PoolManager.Pools["Projectile"].IsSpawned(orb))
		{
			Quaternion rotationToFireAt;
			if (orbShouldFireDown)
			{
				rotationToFireAt = Quaternion.Euler(0f, 0f, 270f);
			}
			else
			{
				if (target && target.position.x + 1.65f < transform.position.x)
				{
					rotationToFireAt = Quaternion.Euler(0f, 0f, 180f);
				}
				else
				{
					rotationToFireAt = Quaternion.Euler(0f, 0f, 0f);
				}
			}
			KingProjectile projectile = PoolManager.Pools["Projectile"].Spawn(expandingBeamProjectile.transform, new Vector3(orb.transform.position.x, orb.transform.position.y - .25f, 0f), rotationToFireAt).GetComponent<KingProjectile>();
			projectile.growthMultiplier /= 2f;
			AudioHandler.Instance.PlayClipAtLocation(orbAudioClip, orb.position, orbVolume, 1f, true);
			yield return new WaitForSeconds(timeBetweenIndividualShots);
		}
	}

	/// <summary>
	/// Killing either half also kills its twin, because each holds the other in duplicate.
	/// duplicate is only assigned when StartDuplicating runs, so a king killed before then dies
	/// alone.
	/// </summary>
	protected override bool CheckForDeath(int playerId, Vector2 knockbackDirection, float knockbackPower, bool shouldUseDeathFX)
	{
		// Copies the non-positive health to the twin before forcing its death, so both halves end
		// together.
		if (health <= Mathf.Epsilon && duplicate)
		{
			duplicate.health = health;
			duplicate.Death(playerId, knockbackDirection, knockbackPower, shouldUseDeathFX);
		}
		return base.CheckForDeath(playerId, knockbackDirection, knockbackPower, shouldUseDeathFX);
	}
	
	/// <summary>
	/// Empties the boss bar and moves the king to the "Dead" layer.
	/// </summary>
	protected override void DisableAndChangeLayersForDeath()
    {
        GUIContainer.Instance.HealthGUI.SetBossHealth(0f);
        if (rvoController)
        {
            rvoController.enabled = false;
        }
		
		gameObject.layer = LayerMask.NameToLayer("Dead");
    }

	/// <summary>
	/// Stops the patrol chain and all movement. Only the original plays the scepter death; the twin
	/// just resets its scepter.
	/// </summary>
	protected override void TriggerDeathAnimationOrDespawn()
	{
		if (fireAndMove != null)
		{
			StopCoroutine(fireAndMove);
		}
		if (!isDuplicate)
		{
            scepter.Reset();
            scepter.Death();
        }
		else
		{
            scepter.Reset();
        }
        isFiring = false;
		pathNavigator.canMove = false;
		pathNavigator.enabled = false;
		GetComponent<Seeker>().enabled = false;
		face.Death();
        limbs.Aggro();
	}

	/// <summary>
	/// The empty override keeps the base LateUpdate from running for this boss.
	/// </summary>
	protected override void LateUpdate()
	{
	}

	/// <summary>
	/// Defers the base pickup spawn by 8 s and runs the death show alongside it: the barrel
	/// flash-off at once, explosions from 3 s to about 7.7 s, and red flashing throughout.
	/// </summary>
	protected override void SpawnPickups()
	{
		StartCoroutine(SpawnPickupsAfterTime());
		StartCoroutine(StartExplosionsAfterTime());

		StartCoroutine(StartFlashingDeathRed());
	}

	private IEnumerator StartExplosionsAfterTime()
	{
		originalPosition = transform.position;

		if (barrels)
		{
			StartCoroutine(FlashBarrelsOff());
		}

		yield return new WaitForSeconds(3f);

		body.Death();
		isShaking = true;

		// Spawns an explosion every third of a second while under 4.6 s, which gives 14
		// explosions. The final explosion follows at about 4.67 s, near 7.67 s after death starts.
		float timeToExplode = 4.6f;
		float timePassed = 0f;

		while (timePassed < timeToExplode)
		{
			// Explosions scatter up to 1.5 sideways and 3 up or down around the king.
			Vector3 position = new Vector3(transform.position.x + Random.Range(-1.5f, 1.5f), transform.position.y + Random.Range(-3f, 3f), transform.position.z);
			PoolManager.Pools["Extra"].Spawn(explosion, position, Quaternion.identity);
			AudioHandler.Instance.PlayClipAtLocation(explosionSound, position, explosionVolume / 2f, 1f, false);
			yield return new WaitForSeconds(0.33333333333f);

			timePassed += 0.33333333333f;
		}

		PoolManager.Pools["Extra"].Spawn(finalExplosion, transform.position, Quaternion.identity);
		AudioHandler.Instance.PlayClipAtLocation(finalExplosionSound, transform.position, finalExplosionVolume / 2f, 1f, true);
	}

	/// <summary>
	/// Turns every renderer red for 0.1 s, once a second, until death.
	/// </summary>
	private IEnumerator StartFlashingRed()
	{
		while (!hasDied)
		{
			if (!tempMaterial)
			{
				tempMaterial = new Material(flashMaterial);
			}
			tempMaterial.SetColor("_Color", Color.red);
			foreach (SpriteRenderer renderer in spriteRenderers)
			{
				renderer.color = Color.red;
			}

			StartCoroutine(RestoreSpriteRenderer(0.1f));

			yield return new WaitForSeconds(1f);

		}
	}

	private IEnumerator RestoreSpriteRenderer(float time)
	{
		yield return new WaitForSeconds(time);

		foreach (SpriteRenderer renderer in spriteRenderers)
		{
			renderer.color = Color.white;
		}
	}

	/// <summary>
	/// Gives 27 red flashes, 0.3 s apart and 0.05 s long, across about 8 s, matching the delay in
	/// SpawnPickupsAfterTime.
	/// </summary>
	private IEnumerator StartFlashingDeathRed()
	{
		float timeToFlash = 8f;
		float timePassed = 0f;

		while (timePassed < timeToFlash)
		{

			tempMaterial.SetColor("_Color", Color.red);
			foreach (SpriteRenderer renderer in spriteRenderers)
			{
				renderer.material = tempMaterial;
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
	/// After 8 s, hides the body: colliders off, renderers 0, 1 and 3 hidden (and 2 for the twin),
	/// shadow and light off, shaking stopped. It then plays the death sound, spawns the remains FX
	/// (particle systems tilted 210 degrees about x) and runs the base pickup spawn.
	/// </summary>
	private IEnumerator SpawnPickupsAfterTime()
	{
		yield return new WaitForSeconds(8f);
		foreach (var collider in myColliders)
		{
			collider.enabled = false;
		}
		spriteRenderers[0].gameObject.SetActive(false);
		spriteRenderers[1].gameObject.SetActive(false);
		spriteRenderers[3].gameObject.SetActive(false);
		if (isDuplicate)
		{
			spriteRenderers[2].gameObject.SetActive(false);
		}
		shadow.gameObject.SetActive(false);
		characterLight.gameObject.SetActive(false);
		isShaking = false;
		AudioHandler.Instance.PlayClipAtLocation(deathSound, transform.position, deathSoundVolume, 1f, false);
		if (deathRemainsFX.Length > 0)
		{
			for (int i = 0; i < deathRemainsFX.Length; i++)
			{
				if (deathRemainsFX[i].GetComponent<ParticleSystem>())
				{
					PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.Euler(210f, 0f, 0f));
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
	/// Starts 8 s after death, when the body disappears. It draws one pool 2.5 below the king using
	/// the final scale range, then scattered pools at the regular scale range, one every
	/// bloodPoolsPerSecond seconds until bloodPoolDuration is used up.
	/// </summary>
	protected override IEnumerator DrawBloodPools(Transform bloodPool)
	{
		float time = 0f;

		yield return new WaitForSeconds(8f);

		while (time < bloodPoolDuration)
		{
			Transform pool;
			// time is exactly 0 only on the first pass, so only one pool takes the final scale
			// range.
			if (time == 0f)
			{
				pool = PoolManager.Pools["Extra"].Spawn(bloodPool, new Vector3(transform.position.x, transform.position.y - 2.5f, transform.position.z), Quaternion.identity);
				float scale = Random.Range(bloodPoolScale.finalScaleMin, bloodPoolScale.finalScaleMax);
				pool.localScale = new Vector3(scale, scale, pool.localScale.z);
				pool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
				pool.GetComponent<SpriteRenderer>().color = bloodPoolColor;
				yield return new WaitForSeconds(bloodPoolsPerSecond);
				// With the default duration of 4 and an interval of 0.2, about 20 pools are drawn.
				time += bloodPoolsPerSecond;	
			}
			else
			{
				// The offset lies in a flattened ellipse; with bloodPoolRadius 2.5 it reaches up
				// to 2.5 sideways but only 1.5 up or down.
				Vector2 random = Random.insideUnitCircle * new Vector2(1f, 0.6f) * Random.Range(0f, bloodPoolRadius);
				pool = PoolManager.Pools["Extra"].Spawn(bloodPool, new Vector3(transform.position.x + random.x, transform.position.y - 2.5f + random.y, transform.position.z), Quaternion.identity);
				float scale = Random.Range(bloodPoolScale.scaleMin, bloodPoolScale.scaleMax);
				pool.localScale = new Vector3(scale, scale, pool.localScale.z);
				pool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
				pool.GetComponent<SpriteRenderer>().color = bloodPoolColor;
				yield return new WaitForSeconds(bloodPoolsPerSecond);
				time += bloodPoolsPerSecond;
			}
		}
	}
    #endregion
}
