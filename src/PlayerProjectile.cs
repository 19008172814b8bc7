/*
 * Adds player ownership, perk-adjusted stats and splitting to the base projectile. SetPerks
 * applies collected perks to penetrations, bounces, damage and drag, and halves damage for split
 * copies. The trigger enter and stay handlers damage enemies. A shot whose penetrations are used
 * up, or that hits an unpierceable enemy, despawns. Otherwise it passes through and either marks
 * itself to split or halves its own damage. On trigger exit, a marked shot spawns two copies of
 * prefab at ±45° and despawns itself. OnSpawned restores knockback and the per-shot flags, because
 * pooled instances are reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerProjectile : Projectile
{
	/// <summary>
	/// Passed to ReceiveDirectDamage for credit and copied into each split.
	/// </summary>
	[HideInInspector] public int playerId;
	/// <summary>
	/// The prefab that split copies are spawned from. OnTriggerExit2D reads it, so it has to be set
	/// before a split can happen.
	/// </summary>
	[HideInInspector] public PlayerProjectile prefab;
	/// <summary>
	/// When true, SetPerks halves damage and skips PiercingBullets, and OnTriggerExit2D never
	/// splits the shot again.
	/// </summary>
	[HideInInspector] public bool isASplit;
	[SerializeField] protected GameObject enemyHitFX;
	[SerializeField] private bool shouldRotateEnemyHit;
	[Header("PlayerProjectile")]
	[SerializeField] private float knockbackDuration = 0.5f;
	[SerializeField] private float knockbackPower = 100f;
	[SerializeField] private bool showHitFXOnPenetrate;
	/// <summary>
	/// When false, perks apply only if isSuperProjectile is set and HasMatchTwoBonus(SuperPerks)
	/// returns 0 or more.
	/// </summary>
	[SerializeField] private bool shouldUsePerks = true;
	[SerializeField] private bool isSuperProjectile;
	[Header("Alternate Prefabs")]
	[SerializeField] public PlayerProjectile levelTwoProjectile;
	[SerializeField] public PlayerProjectile levelThreeProjectile;

	/// <summary>
	/// Captured in Awake and restored in OnSpawned, because the fade in DespawnProjectile halves
	/// both.
	/// </summary>
	private float originalKnockbackPower;
	private float originalKnockbackDuration;
	/// <summary>
	/// Set by the trigger enter or stay handlers and acted on in OnTriggerExit2D.
	/// </summary>
	private bool splitAfterExit;
	/// <summary>
	/// Limits the BounceDamage bonus to the first bounce of each spawn.
	/// </summary>
	private bool hasBounced;
	/// <summary>
	/// Keeps OnTriggerStay2D from damaging the last enemy hit on every physics step while it still
	/// overlaps.
	/// </summary>
	private Enemy enemyLastHit;


	protected override void Awake()
	{
		base.Awake();

		originalKnockbackDuration = knockbackDuration;
		originalKnockbackPower = knockbackPower;
		splitAfterExit = false;
		isASplit = false;
		hasBounced = false;
	}

	protected override void OnSpawned()
	{
		base.OnSpawned();

		enemyLastHit = null;
		knockbackDuration = originalKnockbackDuration;
		knockbackPower = originalKnockbackPower;
		splitAfterExit = false;
		hasBounced = false;
	}


	protected override void OnDespawned()
	{
		base.OnDespawned();
		StopAllCoroutines();
	}

    /// <summary>
    /// Adds to the current values, which OnSpawned has reset to the originals. Example: damage 10
    /// with one IncreasedDamage perk of 50 gives 10 + 0.5 × 10 = 15; as a split it becomes 7.5.
    /// </summary>
    public void SetPerks()
	{
		int damageCount = 0;

		if (!shouldUsePerks)
        {
			// The empty branch lets a super projectile fall through to the perk loop while the
			// SuperPerks bonus is active. Every other perk-less shot only gets the split halving.
			if (isSuperProjectile && yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0)
            {

            }
            else
            {
				if (isASplit)
					this.damage = this.damage / 2;

				return;
			}
        }

		for (int i = 0; i < yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
			if (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.PiercingBullets && !isASplit)
            {
				this.maxPenetrations += (int)yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue;
				// Example: 0 plus a perk value of 2 gives 2, which is capped back to 1.
				if (this.maxPenetrations > 1) //a split count as a penetration...
					this.maxPenetrations = 1;
            }

			if (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.BouncingBullets)
            {
				this.maxNumberOfBounces += (int)yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue;
			}

			if (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.IncreasedDamage)
            {
				damageCount++;
				// A second IncreasedDamage perk resets damage to originalDamage and does not
				// stack. So with two 50 perks and base 10, damage goes 15 and then back to 10.
				if (damageCount > 1)
                {
					this.damage = this.originalDamage; //damage gets added up each time
				} 
				else
                {
					this.damage += (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f) * this.originalDamage;
				}
				
			}

			if (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.ProjectileRange)
			{
				var rigidbody = this.GetComponent<Rigidbody2D>();
				// Each ProjectileRange perk removes 1 drag, but only while drag is at least 1.
				// Less drag means FixedUpdate slows the shot less.
				if (rigidbody && rigidbody.drag >= 1)
					rigidbody.drag -= 1;
            }
		}

		if (isASplit)
			this.damage = this.damage / 2;
	}


	/// <summary>
	/// targetsHit counts the enemies entered. With maxPenetrations 1, the first enemy makes it 1
	/// and the shot passes through; the second makes it 2, which exceeds 1, so the shot despawns.
	/// With maxPenetrations 0, the first hit despawns it.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collision)
	{
		Enemy enemy = collision.gameObject.GetComponent<Enemy>();

		if (enemy && !enemy.hasDied && enemy.health > 0)
		{
			Vector3 point = collision.bounds.ClosestPoint(transform.position);

			enemyLastHit = enemy;
			targetsHit++;
			bool shouldSplitUponDespawn = false;


			if (targetsHit > this.maxPenetrations || !enemy.isPierceable)
			{
				// The IsSpawned check stops a second overlap in the same step from despawning or
				// spawning effects twice.
				if (!enemy.hasDied && PathologicalGames.PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
                {
					if (enemyHitFX)
					{
						// A shot left at identity rotation (one that doesn't rotate) aims the
						// effect by the angle of travelDirection. Other shots use their own
						// rotation.
						if (transform.rotation == Quaternion.identity)
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point,
								shouldRotateEnemyHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection)) : Quaternion.identity);
						else
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point, shouldRotateEnemyHit ? transform.rotation : Quaternion.identity);
					}

					PathologicalGames.PoolManager.Pools["Projectile"].Despawn(this.gameObject.transform);
				}
            }
			else //plays hitFx once but doesn't despawn...
            {
				if (!enemy.hasDied && PathologicalGames.PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
                {
					shouldSplitUponDespawn = true; //need to get exit so won't register multiple "shouldSplitUponDespawn"

					if (this.showHitFXOnPenetrate && enemyHitFX)
					{
						if (transform.rotation == Quaternion.identity)
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point,
								shouldRotateEnemyHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection)) : Quaternion.identity);
						else
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point, shouldRotateEnemyHit ? transform.rotation : Quaternion.identity);
					}
				}
			}

			// Damage is dealt in both branches, including right after the despawn call above.
			enemy.ReceiveDirectDamage(this.damage, point, transform.rotation, travelDirection, knockbackPower, knockbackDuration, true, playerId);

			if (shouldSplitUponDespawn)
            {
				float buffPercentCount = yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.Split);

				// The shot splits only if perks are allowed and the Split bonus is present.
				// Otherwise it keeps piercing at half damage, for example 10 then 5 for the next
				// enemy.
				if ((this.shouldUsePerks || (this.isSuperProjectile && yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0)) && buffPercentCount >= 0)
                {
					this.splitAfterExit = true;
                }
                else
                {
					this.damage = this.damage / 2;
				}
			}
		}
	}

	/// <summary>
	/// Covers an enemy that is still overlapping but is not enemyLastHit. It counts and records the
	/// enemy only when no enemy has been recorded yet; the rest matches OnTriggerEnter2D.
	/// </summary>
	private void OnTriggerStay2D(Collider2D collision)
	{
		Enemy enemy = collision.gameObject.GetComponent<Enemy>();

		if (enemy && !enemy.hasDied && enemyLastHit != enemy && enemy.health > 0)
		{
			Vector3 point = collision.bounds.ClosestPoint(transform.position);

			if (enemyLastHit == null) //sometimes triggers before OnTriggerEnter2D
            {
				enemyLastHit = enemy;
				targetsHit++;
            }

			bool shouldSplitUponDespawn = false;

			if (targetsHit > this.maxPenetrations || !enemy.isPierceable)
			{
				if (!enemy.hasDied && PathologicalGames.PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
				{
					if (enemyHitFX)
					{
						if (transform.rotation == Quaternion.identity)
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point,
								shouldRotateEnemyHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection)) : Quaternion.identity);
						else
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point, shouldRotateEnemyHit ? transform.rotation : Quaternion.identity);
					}

					PathologicalGames.PoolManager.Pools["Projectile"].Despawn(this.gameObject.transform);
				}
			}
			else //plays hitFx once but doesn't despawn...
			{
				if (!enemy.hasDied && PathologicalGames.PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
				{
					shouldSplitUponDespawn = true;

					if (this.showHitFXOnPenetrate && enemyHitFX)
					{
						if (transform.rotation == Quaternion.identity)
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point,
								shouldRotateEnemyHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection)) : Quaternion.identity);
						else
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(enemyHitFX.transform, point, shouldRotateEnemyHit ? transform.rotation : Quaternion.identity);
					}
				}
			}

			enemy.ReceiveDirectDamage(this.damage, point, transform.rotation, travelDirection, knockbackPower, knockbackDuration, true, playerId);

			if (shouldSplitUponDespawn)
			{
				float buffPercentCount = yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.Split);

				if ((this.shouldUsePerks || (this.isSuperProjectile && yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0)) && buffPercentCount >= 0)
				{
					this.splitAfterExit = true;
				}
				else
				{
					this.damage = this.damage / 2;
				}
			}
		}
	}

	/// <summary>
	/// Fires on leaving any collider while a split is pending. It never fires for split copies, so
	/// a shot splits at most one generation deep. Each copy gets its id, flag and prefab before
	/// SetPerks, so SetPerks sees isASplit and halves the copy's damage.
	/// </summary>
	private void OnTriggerExit2D(Collider2D collision)
	{
		if (this.splitAfterExit && !isASplit)
        {
			if (this.shouldRotate)
			{
				PlayerProjectile split1 = PathologicalGames.PoolManager.Pools["Projectile"].Spawn(prefab.transform, this.transform.position, transform.rotation * Quaternion.Euler(0, 0, 45f)).GetComponent<PlayerProjectile>();
				split1.playerId = this.playerId;
				split1.isASplit = true;
				split1.prefab = prefab;
				split1.SetPerks();

				PlayerProjectile split2 = PathologicalGames.PoolManager.Pools["Projectile"].Spawn(prefab.transform, this.transform.position, transform.rotation * Quaternion.Euler(0, 0, -45f)).GetComponent<PlayerProjectile>();
				split2.playerId = this.playerId;
				split2.isASplit = true;
				split2.prefab = prefab;
				split2.SetPerks();
			} 
			else
            {
				// For a shot at identity rotation, the heading comes from the angle between
				// transform.right and travelDirection, offset by ±45°.
				PlayerProjectile split1 = PathologicalGames.PoolManager.Pools["Projectile"].Spawn(prefab.transform, this.transform.position,
					Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection) + 45f)).GetComponent<PlayerProjectile>();
				split1.playerId = this.playerId;
				split1.isASplit = true;
				split1.prefab = prefab;
				split1.SetPerks();

				PlayerProjectile split2 = PathologicalGames.PoolManager.Pools["Projectile"].Spawn(prefab.transform, this.transform.position,
					Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection) - 45f)).GetComponent<PlayerProjectile>();
				split2.playerId = this.playerId;
				split2.isASplit = true;
				split2.prefab = prefab;
				split2.SetPerks();
			}
			DespawnSelf();
		}
	}

	/// <summary>
	/// Extends the wait by each ProjectileRange perk. Example: lifetime 2 with one perk of 50 adds
	/// 2 × 0.5 = 1, so the wait is 3 s.
	/// </summary>
	protected override IEnumerator DespawnProjectile()
	{

		float extraLifetime = 0f;

		if (this.shouldUsePerks || (this.isSuperProjectile && yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0))
        {
			for (int i = 0; i < yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
			{
				if (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.ProjectileRange)
				{
					extraLifetime += (this.lifetime * (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f));
				}
			}
		}

		yield return new WaitForSeconds(lifetime + extraLifetime);
		

		// Any animator parameter triggers "Fade" here instead of despawning. The fade halves
		// damage, knockback power and knockback duration. Unlike the base version, it leaves
		// isFading unset, so the wall look-ahead is not shortened.
		if (animator && animator.parameterCount > 0)
		{
			this.damage = this.damage / 2;
			this.knockbackPower = this.knockbackPower / 2;
			this.knockbackDuration = this.knockbackDuration / 2;
			animator.SetTrigger("Fade");
		}
		else
		{
			if (wallHitFX)
			{
				if (transform.rotation == Quaternion.identity)
					PathologicalGames.PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, this.transform.position,
						shouldRotateWallHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, travelDirection)) : Quaternion.identity);
				else
					PathologicalGames.PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, this.transform.position, shouldRotateWallHit ? transform.rotation : Quaternion.identity);
			}

			DespawnSelf();
		}
	}

	/// <summary>
	/// Projectile.Update calls this on each bounce. Only the first bounce can add the bonus.
	/// Example: damage 10 with BounceDamage 25 gives 10 + 0.25 × 10 = 12.5.
	/// </summary>
	protected override void ProjectileBounced()
	{
		float buffPercentCount = yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.BounceDamage);

		if (!this.hasBounced && buffPercentCount >= 0)
		{
			if (this.shouldUsePerks || (this.isSuperProjectile && yaSingleton.Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.SuperPerks) >= 0))
			{
				this.damage += (buffPercentCount / 100f) * this.damage;
			}

		}

		// Set even when no bonus applied, so a later bounce can't claim it either.
		this.hasBounced = true;
	}
}
