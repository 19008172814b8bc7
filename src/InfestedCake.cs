/*
 * Scripts the cake boss fight from intro to credits. A pre-placed instance fills the boss health
 * bar over the intro, then enables turrets, spawners, music, a descent into a circular orbit, and
 * a flash-warned firing loop. Hit maps remaining health to an enrage stage from 0 to 3; the stage
 * picks which extra enemies EnableSpawners sends, swaps the producers' prefab, allows spiral
 * volleys and starts periodic red tinting. On death, TriggerDeathAnimationOrDespawn replaces
 * despawning with a chain of coroutines: shaking, red flashing, scattered explosions, a white
 * expanding circle, a scene turned white, and the final dialogue. FadeOut later records the win
 * and shows credits.
 */
using System.Collections;
using PathologicalGames;
using UnityEngine;
using yaSingleton;

public class InfestedCake : EnemyBoss
{
	[Header("Intro")]
	[SerializeField]
	private float startWaitTime = 15f;

	[Header("Turrets")]
	[SerializeField]
	private Turret[] turrets;

	[Header("EnemyPrefabs")]
	[SerializeField]
	private Enemy producerReplacement;

	[SerializeField]
	private Enemy[] firstStageEnemies;

	[SerializeField]
	private Enemy[] secondStageEnemies;

	[SerializeField]
	private Enemy[] thirdStageEnemies;

	[Header("Explosion")]
	[SerializeField]
	private Transform explosionOne;

	[SerializeField]
	private AudioClip explosionOneSound;

	[SerializeField]
	private float explosionOneVolume = 0.4f;

	[SerializeField]
	private Transform explosionTwo;

	[SerializeField]
	private AudioClip explosionTwoSound;

	[SerializeField]
	private float explosionTwoVolume = 0.4f;

	[SerializeField]
	private Transform whiteCircle;

	[SerializeField]
	private Sprite whitePanelSprite;

	[SerializeField]
	private Collider2D projectileWall;

	[SerializeField]
	private AudioClip deathClip;

	[SerializeField]
	private SpriteRenderer blackBox;

	[Header("Firing")]
	[SerializeField]
	private EnemyProjectile projectilePrefab;

	[SerializeField]
	private AudioClip fireClip;

	[SerializeField]
	private int numberOfProjectiles = 6;

	[SerializeField]
	private float cooldown = 3f;

	[SerializeField]
	private float timeToFlashBeforeFiring = 1f;

	[SerializeField]
	private float flashSpeed = 0.2f;

	[SerializeField]
	private Color fireFlashColor = new Color(1f, 0.4117647f, 0.7058824f);

	[SerializeField]
	private float fireVolume = 0.4f;

	[SerializeField]
	private float angleBetweenProjectiles = 5f;

	[SerializeField]
	private float timeBetweenShots = 0.1f;

	/// <summary>
	/// Seconds elapsed in the intro. Drives the health bar fill until it reaches startWaitTime.
	/// </summary>
	private float countWaitTime;

	private Producer[] infestedSpawners;

	/// <summary>
	/// 0 above 75% health, then 1, 2 and 3 as health crosses 50% and 25%. Stages 1 to 3 are only
	/// ever raised.
	/// </summary>
	private int enrageStage;

	private bool isShaking;

	private Vector3 originalPosition;

	/// <summary>
	/// Starts at -PI so the orbit's first point is (0, 4) + (sin(-PI), cos(-PI)) * 2 = (0, 2), the
	/// exact spot where the descent ends.
	/// </summary>
	private float circleAngle = -Mathf.PI;

	/// <summary>
	/// Lets the death sequence stop the firing loop started at the showdown.
	/// </summary>
	private Coroutine fireCoroutine;

	private bool shouldFlashFaster;

	protected override void Awake()
	{
		base.Awake();
		// Collects every Producer in the children. Their enabled state and prefab are driven by
		// this script.
		infestedSpawners = GetComponentsInChildren<Producer>();
	}

	protected override void Start()
	{
		base.Start();
		// Schedules the intro relative to startWaitTime. With the default of 15 s, the dialog
		// appears at 3 s, turrets enable at 7.75 s and the showdown begins at 10 s.
		if (GetComponent<PreRuntimePoolItem>())
		{
			GUIContainer.Instance.HealthGUI.EnableBossHealth();
			foreach (Turret turret in turrets)
			{
				turret.enabled = false;
			}
			StartCoroutine(ShowDialog(3f));
			StartCoroutine(BeginTheShowdown(startWaitTime - 5f));
			StartCoroutine(EnableTurrets(startWaitTime - 7.25f));
		}
	}

	protected override void Update()
	{
		base.Update();
		if (countWaitTime < startWaitTime)
		{
			countWaitTime += Time.deltaTime;
			if (countWaitTime < startWaitTime)
			{
				// Caps the fill at 0.99 during the intro so the bar only shows full once the wait
				// ends. For example, at 7.5 of 15 s it shows 0.495.
				GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Min(countWaitTime / startWaitTime * 0.99f, 0.99f));
			}
			else
			{
				GUIContainer.Instance.HealthGUI.SetBossHealth(1f);
			}
		}
		if (hasDied && isShaking)
		{
			// Jitters the body up to 0.125 units around the stored position. Each step moves at
			// most 2 units per second, giving the death shake.
			float maxDistance = 2f * Time.deltaTime;
			transform.position = Vector2.MoveTowards(transform.position, originalPosition + Random.insideUnitSphere * 0.125f, maxDistance);
		}
	}

	protected override void Hit(Vector3 hitPosition, Quaternion rotation, Vector2 knockbackDirection, float knockbackPower, float knockbackDuration)
	{
		base.Hit(hitPosition, rotation, knockbackDirection, knockbackPower, knockbackDuration);
		// Keeps a 0.015 sliver showing so the bar never looks empty while the boss still takes
		// hits.
		GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Max(health / startHealth, 0.015f));
		float healthFraction = health / startHealth;
		if (healthFraction > 0.75f)
		{
			enrageStage = 0;
		}
		else if (healthFraction > 0.5f)
		{
			if (enrageStage < 1)
			{
				enrageStage = 1;
			}
		}
		else if (healthFraction > 0.25f)
		{
			if (enrageStage < 2)
			{
				enrageStage = 2;
				// Runs only on first entry to stage 2, so each producer switches to the
				// replacement enemy once.
				foreach (Producer producer in infestedSpawners)
				{
					producer.enemyPrefab = producerReplacement;
				}
			}
		}
		else if (enrageStage < 3)
		{
			enrageStage = 3;
			// Entered once, because stage 3 is never lowered afterwards.
			StartCoroutine(StartFlashingRed());
		}
	}

	private IEnumerator BeginTheShowdown(float time)
	{
		yield return new WaitForSeconds(time);
		// Spawners start 2 s after the showdown and the descent 6 s after. Firing begins at once,
		// but its own cooldown still delays the first volley.
		StartCoroutine(EnableSpawners(2f));
		StartCoroutine(StartMoveDownwards(6f));
		Object.FindObjectOfType<RoomSpawnCoordinator>().StartMusic();
		fireCoroutine = StartCoroutine(Fire());
	}

	private IEnumerator EnableTurrets(float time)
	{
		yield return new WaitForSeconds(time);
		foreach (Turret turret in turrets)
		{
			turret.enabled = true;
		}
	}

	private IEnumerator EnableSpawners(float time)
	{
		yield return new WaitForSeconds(time);
		// Falls back to 5 when there are no producers. Otherwise it takes the last producer's
		// rate.
		float spawnRate = 5f;
		foreach (Producer producer in infestedSpawners)
		{
			producer.enabled = true;
			spawnRate = producer.spawnRate;
			producer.shouldReduceSuper = true;
		}
		// Each wave adds two enemies of the current stage, 2 units left and right and 1 below the
		// boss, with no XP and shouldReduceSuper set. Stage 0 adds none.
		while (!hasDied)
		{
			if (enrageStage == 1)
			{
				Enemy spawnedEnemy = PoolManager.Pools["Enemy"].Spawn(firstStageEnemies[Random.Range(0, firstStageEnemies.Length)].transform, new Vector3(transform.position.x - 2f, transform.position.y - 1f, 0f), Quaternion.identity).GetComponent<Enemy>();
				spawnedEnemy.shouldReduceSuper = true;
				spawnedEnemy.shouldDropXp = false;
				spawnedEnemy = PoolManager.Pools["Enemy"].Spawn(firstStageEnemies[Random.Range(0, firstStageEnemies.Length)].transform, new Vector3(transform.position.x + 2f, transform.position.y - 1f, 0f), Quaternion.identity).GetComponent<Enemy>();
				spawnedEnemy.shouldReduceSuper = true;
				spawnedEnemy.shouldDropXp = false;
			}
			else if (enrageStage == 2)
			{
				Enemy spawnedEnemy = PoolManager.Pools["Enemy"].Spawn(secondStageEnemies[Random.Range(0, secondStageEnemies.Length)].transform, new Vector3(transform.position.x - 2f, transform.position.y - 1f, 0f), Quaternion.identity).GetComponent<Enemy>();
				spawnedEnemy.shouldReduceSuper = true;
				spawnedEnemy.shouldDropXp = false;
				spawnedEnemy = PoolManager.Pools["Enemy"].Spawn(secondStageEnemies[Random.Range(0, secondStageEnemies.Length)].transform, new Vector3(transform.position.x + 2f, transform.position.y - 1f, 0f), Quaternion.identity).GetComponent<Enemy>();
				spawnedEnemy.shouldReduceSuper = true;
				spawnedEnemy.shouldDropXp = false;
			}
			else if (enrageStage == 3)
			{
				Enemy spawnedEnemy = PoolManager.Pools["Enemy"].Spawn(thirdStageEnemies[Random.Range(0, thirdStageEnemies.Length)].transform, new Vector3(transform.position.x - 2f, transform.position.y - 1f, 0f), Quaternion.identity).GetComponent<Enemy>();
				spawnedEnemy.shouldReduceSuper = true;
				spawnedEnemy.shouldDropXp = false;
				spawnedEnemy = PoolManager.Pools["Enemy"].Spawn(thirdStageEnemies[Random.Range(0, thirdStageEnemies.Length)].transform, new Vector3(transform.position.x + 2f, transform.position.y - 1f, 0f), Quaternion.identity).GetComponent<Enemy>();
				spawnedEnemy.shouldReduceSuper = true;
				spawnedEnemy.shouldDropXp = false;
			}
			// Wave gap from the spawn rate. For example, a rate of 5 gives (5 + 1) * 2 = 12 s.
			yield return new WaitForSeconds((spawnRate + 1f) * 2f);
		}
	}

	private IEnumerator ShowDialog(float time)
	{
		yield return new WaitForSeconds(time);
		Singleton<DialogCoordinator>.Instance.ShowCakeDialog(8f);
	}

	private IEnumerator StartMoveDownwards(float time)
	{
		yield return new WaitForSeconds(time);
		Vector3 destination = new Vector3(0f, 2f, 0f);
		Vector3 startPosition = transform.position;
		float timePassed = 0f;
		while (!hasDied && transform.position != destination)
		{
			timePassed += Time.deltaTime;
			// Moves from the fixed start point by a distance that grows with elapsed time, giving
			// a linear glide. At speed 2, the boss has covered 3 units after 1.5 s.
			transform.position = Vector2.MoveTowards(startPosition, destination, timePassed * movementSpeed);
			yield return null;
		}
		// Starts the orbit after the descent loop ends, including when it ends because the boss
		// died.
		StartCoroutine(MoveInCircle());
	}

	private IEnumerator MoveInCircle()
	{
		yield return new WaitForSeconds(1f);
		while (!hasDied)
		{
			circleAngle += movementSpeed * Time.deltaTime;
			// Circle of radius 2 around (0, 4), swept at movementSpeed radians per second.
			Vector2 offset = new Vector2(Mathf.Sin(circleAngle), Mathf.Cos(circleAngle)) * 2f;
			transform.position = new Vector2(0f, 4f) + offset;
			yield return null;
		}
	}

	/// <summary>
	/// Replaces the base death handling: it only empties the health bar and switches off the RVO
	/// controller.
	/// </summary>
	protected override void DisableAndChangeLayersForDeath()
	{
		GUIContainer.Instance.HealthGUI.SetBossHealth(0f);
		if (rvoController)
		{
			rvoController.enabled = false;
		}
	}

	private IEnumerator StartFlashingRed()
	{
		while (!hasDied)
		{
			if (!tempMaterial)
			{
				tempMaterial = new Material(flashMaterial);
			}
			tempMaterial.SetColor("_Color", Color.red);
			// Tints the sprite red for 0.1 s once per second until death.
			spriteRenderer.color = Color.red;
			StartCoroutine(RestoreSpriteRenderer(0.1f));
			yield return new WaitForSeconds(1f);
		}
	}

	private IEnumerator RestoreSpriteRenderer(float time)
	{
		yield return new WaitForSeconds(time);
		spriteRenderer.color = Color.white;
	}

	protected override void TriggerDeathAnimationOrDespawn()
	{
		// Turns off the animator shake while the death sequence takes over. Update's shake follows
		// from isShaking and the stored position.
		animator.SetBool("IsShaking", false);
		StartCoroutine(StartFlashingDeathRed());
		StartCoroutine(StartExplosionsAfterTime());
		originalPosition = transform.position;
		isShaking = true;
		foreach (Producer producer in infestedSpawners)
		{
			producer.enabled = false;
		}
		// Firing loops also end on their own through their hasDied checks.
		StopCoroutine(fireCoroutine);
	}

	/// <summary>
	/// Empty override, so the base class's LateUpdate does nothing for this boss.
	/// </summary>
	protected override void LateUpdate()
	{
	}

	private IEnumerator StartExplosionsAfterTime()
	{
		originalPosition = transform.position;
		yield return new WaitForSeconds(3f);
		isShaking = true;
		int i = 0;
		// After a 3 s delay, spawns explosions every 1/6 s while elapsed time stays under 4.6 s.
		// That is 28 in all, alternating types, so 14 of each.
		float timeToExplode = 4.6f;
		float timePassed = 0f;
		while (timePassed < timeToExplode)
		{
			// Scatters explosions up to 3 units sideways and 4 vertically from the boss's current
			// position.
			Vector3 position = new Vector3(transform.position.x + Random.Range(-3f, 3f), transform.position.y + Random.Range(-4f, 4f), transform.position.z);
			if (i % 2 == 0)
			{
				PoolManager.Pools["Extra"].Spawn(explosionOne, position, Quaternion.identity);
				AudioHandler.Instance.PlayClipAtLocation(explosionOneSound, position, explosionOneVolume / 2f, 1f, randomPitch: false);
			}
			else
			{
				PoolManager.Pools["Extra"].Spawn(explosionTwo, position, Quaternion.identity);
				AudioHandler.Instance.PlayClipAtLocation(explosionTwoSound, position, explosionTwoVolume / 2f, 1f, randomPitch: false);
			}
			yield return new WaitForSeconds(1f / 6f);
			timePassed += 1f / 6f;
			i++;
		}
	}

	private IEnumerator StartFlashingDeathRed()
	{
		// Flashes red every 0.3 s for 8 s, 27 flashes. Each flash is cleared after 0.05 s through
		// RestoreMaterial.
		float timeToFlash = 8f;
		float timePassed = 0f;
		// Marks a cutscene in progress at the start of the death sequence.
		PlayerInputManager.Instance.cutsceneInProgress = true;
		while (timePassed < timeToFlash)
		{
			tempMaterial.SetColor("_Color", Color.red);
			spriteRenderer.material = tempMaterial;
			// Stops any pending restore so only one restore coroutine runs at a time.
			if (restoreMaterialCoroutine != null)
			{
				StopCoroutine(restoreMaterialCoroutine);
			}
			restoreMaterialCoroutine = StartCoroutine(RestoreMaterial(0.05f));
			yield return new WaitForSeconds(0.3f);
			timePassed += 0.3f;
		}
		tempMaterial.SetColor("_Color", Color.white);
		spriteRenderer.material = tempMaterial;
		AudioHandler.Instance.PlayClipAtLocation(deathClip, transform.position, 1f, 1f, randomPitch: false);
		// After flashing, the boss turns white, plays the death sound and switches its lighting to
		// a white mask before the circle expands.
		GetComponent<LightingSpriteRenderer2D>().type = LightingSpriteRenderer2D.Type.WhiteMask;
		StartCoroutine(StartExpanding());
	}

	private IEnumerator StartExpanding()
	{
		float timePassed = 0f;
		yield return new WaitForSeconds(0.5f);
		whiteCircle.gameObject.SetActive(true);
		// Grows at 101 units of scale per second, so it reaches 45 in about 0.45 s.
		while (whiteCircle.localScale.x < 45f)
		{
			timePassed += Time.deltaTime;
			whiteCircle.localScale = new Vector3(timePassed * 101f, timePassed * 101f, 1f);
			yield return null;
		}
		isShaking = false;
		animator.SetTrigger("Dead");
		// Once the circle covers the scene, the lighting and panel frame turn white and the health
		// bar is removed.
		Object.FindObjectOfType<LightingManager2D>().darknessColor = Color.white;
		Object.FindObjectOfType<GamePanel>().panelFrameImage.sprite = whitePanelSprite;
		GUIContainer.Instance.HealthGUI.DisableBossHealth();
		StartCoroutine(RestoreMaterial(0f));
		// Switches off the projectile wall and re-enables a smaller capsule collider, then shifts
		// the body 2 units down.
		projectileWall.enabled = false;
		GetComponent<CapsuleCollider2D>().size = new Vector2(2f, 2f);
		GetComponent<CapsuleCollider2D>().offset = new Vector2(0f, -0.5f);
		GetComponent<CapsuleCollider2D>().enabled = true;
		transform.position = new Vector3(transform.position.x, transform.position.y - 2f);
		yield return new WaitForSeconds(2f);
		SpriteRenderer circleSpriteRenderer = whiteCircle.GetComponent<SpriteRenderer>();
		while (circleSpriteRenderer.color.a > 0f)
		{
			// Fades alpha by 0.2 per second, so a fully opaque circle clears in about 5 s.
			circleSpriteRenderer.color = new Color(1f, 1f, 1f, circleSpriteRenderer.color.a - 0.005f * Time.deltaTime * 40f);
			yield return null;
		}
		whiteCircle.gameObject.SetActive(false);
		StartCoroutine(FinalDialogue());
	}

	private IEnumerator FinalDialogue()
	{
		yield return new WaitForSeconds(2f);
		Singleton<DialogCoordinator>.Instance.ShowFinalDialogue();
	}

	/// <summary>
	/// Public entry point for the ending fade to black. Not called anywhere in this class.
	/// </summary>
	public void FadeOut()
	{
		StartCoroutine(FadeOutOfGame());
	}

	private IEnumerator FadeOutOfGame()
	{
		blackBox.gameObject.SetActive(true);
		while (blackBox.color.a < 1f)
		{
			// Raises alpha by 0.14 per second, so the box turns opaque in about 7 s from fully
			// transparent.
			blackBox.color = new Color(0f, 0f, 0f, blackBox.color.a + 0.0035f * Time.deltaTime * 40f);
			yield return null;
		}
		// The win is saved and flagged only after the screen is black. The credits follow 3 s
		// later.
		ES3.Save("HasBeatenGame", true);
		Singleton<GameCoordinator>.Instance.hasBeatenGame = true;
		yield return new WaitForSeconds(3f);
		Singleton<MenuPresenter>.Instance.HideMenus();
		Singleton<MenuPresenter>.Instance.ShowCredits();
	}

	/// <summary>
	/// Same warning cycle as the ring shooter, plus a spiral option. It restarts itself at the end
	/// of each cycle until death.
	/// </summary>
	private IEnumerator Fire()
	{
		yield return new WaitForSeconds(cooldown);
		if (hasDied)
		{
			yield break;
		}
		if (!tempMaterial)
		{
			tempMaterial = new Material(flashMaterial);
		}
		spriteRenderer.material = tempMaterial;
		shouldFlashFaster = false;
		Coroutine flashRoutine = StartCoroutine(FlashBeforeFire());
		Coroutine increaseFlashRoutine = StartCoroutine(IncreaseFlashSpeed());
		yield return new WaitForSeconds(timeToFlashBeforeFiring);
		if (hasDied)
		{
			yield break;
		}
		StopCoroutine(flashRoutine);
		StopCoroutine(increaseFlashRoutine);
		spriteRenderer.material = originalMaterial;
		// Below stage 2 it always fires the ring; from stage 2 on there is a 50% ring chance,
		// since the integer Random.Range(0, 2) returns 0 or 1.
		if (enrageStage < 2 || Random.Range(0, 2) == 0)
		{
			for (int i = 0; i < numberOfProjectiles; i++)
			{
				Quaternion rotationToFireAt = Quaternion.Euler(0f, 0f, 360f / numberOfProjectiles * i);
				Projectile firedProjectile = PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, transform.position, rotationToFireAt).GetComponent<Projectile>();
				// Each projectile is told through TempIgnoreWall before it travels.
				firedProjectile.TempIgnoreWall();
			}
			AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, fireVolume, 1f, randomPitch: true);
		}
		else
		{
			bool moveClockwise = Random.Range(0, 2) == 0;
			float startAngle = Random.Range(0f, 360f);
			float angle = startAngle;
			// Spiral length grows with stage. With 6 projectiles, stage 2 fires 24 shots over 2.4
			// s and sweeps 23 * 5 = 115 degrees; stage 3 fires 36.
			for (int projectilesSpawned = 0; projectilesSpawned < numberOfProjectiles * enrageStage * 2; projectilesSpawned++)
			{
				Quaternion rotationToFireAt = Quaternion.Euler(0f, 0f, angle);
				Projectile projectile = PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, transform.position, rotationToFireAt).GetComponent<Projectile>();
				projectile.TempIgnoreWall();
				AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, fireVolume, 1f, randomPitch: true);
				yield return new WaitForSeconds(timeBetweenShots);
				// Rechecked after every spiral shot so a long volley stops promptly on death.
				if (hasDied)
				{
					yield break;
				}
				if (moveClockwise)
				{
					angle -= angleBetweenProjectiles;
				}
				else
				{
					angle += angleBetweenProjectiles;
				}
			}
		}
		StartCoroutine(Fire());
	}

	private IEnumerator FlashBeforeFire()
	{
		while (!hasDied)
		{
			tempMaterial.SetColor("_Color", fireFlashColor);
			spriteRenderer.material = tempMaterial;
			// During the warning, shouldFlashFaster halves each on and off phase. With the
			// defaults, that is 0.2 s, then 0.1 s after 0.667 s.
			yield return new WaitForSeconds(flashSpeed - (shouldFlashFaster ? (flashSpeed / 2f) : 0f));
			spriteRenderer.material = originalMaterial;
			yield return new WaitForSeconds(flashSpeed - (shouldFlashFaster ? (flashSpeed / 2f) : 0f));
		}
		spriteRenderer.material = originalMaterial;
	}

	private IEnumerator IncreaseFlashSpeed()
	{
		yield return new WaitForSeconds(timeToFlashBeforeFiring * 2f / 3f);
		shouldFlashFaster = true;
	}
}
