/*
 * Base pooled projectile that moves itself along travelDirection in Update rather than through
 * physics velocity. Each frame it raycasts ahead on wallHitLayer to bounce or despawn. Rigidbody2D
 * drag serves only as a speed decay in FixedUpdate. Awake records the original stats; OnSpawned
 * restores them, jitters speed, starts the lifetime timer and sets the heading; OnDespawned
 * restores speed and stops timers. Subclasses hook in through ProjectileBounced and
 * DespawnProjectile.
 */
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public float damage = 1f;
	/// <summary>
	/// A value at or below Mathf.Epsilon, such as the default -1, starts no lifetime timer, so the
	/// shot lasts until a wall or a hit removes it.
	/// </summary>
	[SerializeField] protected float lifetime = -1;
	[SerializeField] protected float speed = 10f;
	/// <summary>
	/// Raycast length for the wall check; it is halved while isFading is set.
	/// </summary>
	[SerializeField] private float lookAheadDistance = .75f;
	public float timeUntilGoingFacingDirection = 0.05f;
	public float timeUntilGoingFacingDirectionRange;
	/// <summary>
	/// Example: speed 10 with range 2 gives a spawn speed between 8 and 12.
	/// </summary>
	[SerializeField] protected float speedRange;
	[SerializeField] protected GameObject wallHitFX;
	/// <summary>
	/// When false, the sprite stays upright and only travelDirection turns.
	/// </summary>
	[SerializeField] protected bool shouldRotate = true;
	[SerializeField] protected bool shouldRotateWallHit;
	[SerializeField] protected int maxPenetrations;
	[SerializeField] protected int maxNumberOfBounces;
	[SerializeField] private bool shouldOverrideRotationOnBounce;
	[SerializeField] private bool bounceShouldCauseWallHitFX;
	[SerializeField] private LayerMask wallHitLayer;
	/// <summary>
	/// Direction of movement, which can differ from the facing until the
	/// CountdownToTravelingInFacingDirection timer ends.
	/// </summary>
	protected Vector3 travelDirection;
	private int bouncesMade;
	protected int targetsHit;
	protected Animator animator;
	protected float initialSpeed;
	protected int originalMaxPenetrations;
	protected int originalMaxNumberOfBounces;
	protected float originalDamage;
	protected float originalDrag;
	private bool isFading;
	/// <summary>
	/// Cached in Awake so DespawnProjectile need not search the animator parameters each time.
	/// </summary>
	private bool hasFadeTrigger;
	protected bool ignoreWall;


    /// <summary>
    /// The facing changes at once, but travelDirection follows only after the countdown, so the
    /// shot keeps its old path briefly.
    /// </summary>
    public void SetRotationToFace(Quaternion rotationToFace)
    {
		this.transform.rotation = rotationToFace;
		StartCoroutine(CountdownToTravelingInFacingDirection());
    }

	public void SetLayerAbovePlayer(float timeToBeAbovePlayer)
    {
		this.GetComponent<SpriteRenderer>().sortingLayerName = "AbovePlayer";
		StartCoroutine(SetLayerBackToPlayer(timeToBeAbovePlayer));
    }

	/// <summary>
	/// Wall checks are skipped for a fixed 0.75 s.
	/// </summary>
	public void TempIgnoreWall()
    {
		ignoreWall = true;
		StartCoroutine(StopIgnoringWalls());
    }



	protected virtual void Awake()
	{
		initialSpeed = speed;
		this.originalMaxNumberOfBounces = this.maxNumberOfBounces;
		this.originalMaxPenetrations = this.maxPenetrations;
		this.originalDamage = this.damage;
		// Awake requires a Rigidbody2D; OnSpawned and FixedUpdate read it too.
		this.originalDrag = this.GetComponent<Rigidbody2D>().drag;
		animator = GetComponent<Animator>();
		this.hasFadeTrigger = false;

		if (animator)
        {
			foreach (AnimatorControllerParameter parameter in animator.parameters)
			{
				if (parameter.name == "Fade")
				{
					hasFadeTrigger = true;
					break;
				}
			}
		}
	}


	protected virtual void OnSpawned()
	{
		this.isFading = false;

		this.maxPenetrations = this.originalMaxPenetrations;
		this.maxNumberOfBounces = this.originalMaxNumberOfBounces;
		this.damage = this.originalDamage;
		this.GetComponent<Rigidbody2D>().drag = this.originalDrag;

		this.GetComponent<Collider2D>().enabled = true;
		// Jitter is applied to the current speed, and OnDespawned restores initialSpeed, so it
		// does not build up across reuses.
		speed = speed +  Random.Range(-speedRange, speedRange);
		bouncesMade = 0;
		targetsHit = 0;
		ignoreWall = false;

		if (lifetime > Mathf.Epsilon)
			StartCoroutine(DespawnProjectile());

		if (shouldRotate)
        {
			travelDirection = transform.right;
		} else
        {
			// A non-rotating shot takes its heading from the spawn rotation, then resets the
			// rotation to identity.
			Ray2D ray = new Ray2D(transform.position, transform.right);
			travelDirection = ray.direction;
			transform.rotation = Quaternion.identity;
		}
		
	}
	protected virtual void OnDespawned()
	{
		speed = initialSpeed;
		StopAllCoroutines();
		// A shot despawned while raised by SetLayerAbovePlayer goes back to the player layer, as
		// its stopped coroutine would have set it.
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		if (spriteRenderer && spriteRenderer.sortingLayerName == "AbovePlayer")
			spriteRenderer.sortingLayerName = "Player";
	}


	protected virtual void Update()
	{
		transform.position += travelDirection * speed * Time.deltaTime;

		if (ignoreWall)
			return;

		Collider2D collider = GetComponent<Collider2D>();

		// The ray starts at the collider's centre, so the look-ahead is measured from the body
		// rather than the pivot.
		Ray2D ray = new Ray2D(collider.bounds.center, travelDirection);
		float distance = lookAheadDistance;
		
		if (isFading)
        {
			distance = distance / 2;
        } 
		
		RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, distance, wallHitLayer);

		if (shouldRotate)
		{
			if (hit.collider != null)
			{
				if (bouncesMade < maxNumberOfBounces)
				{
					ProjectileBounced();
					bouncesMade++;
					

					if (bounceShouldCauseWallHitFX)
						PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, hit.point, transform.rotation);

					Vector2 reflectedAngle = Vector2.Reflect(ray.direction, hit.normal);
					// 90 - atan2(x, y) gives the heading angle. Example: a reflection of (0, 1)
					// gives 90 - 0 = 90°, so transform.right then points up and becomes the new
					// travelDirection.
					float rotation = 90 - (Mathf.Atan2(reflectedAngle.x, reflectedAngle.y) * Mathf.Rad2Deg);
					transform.eulerAngles = new Vector3(0, 0, rotation);
					travelDirection = transform.right;
					// Snapping to the hit point puts the shot back at the wall surface before it
					// moves on.
					transform.position = hit.point;
				}
				else if (PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
				{
					if (wallHitFX)
					{
						PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, hit.point, shouldRotateWallHit ? transform.rotation : Quaternion.identity);
					}

					PoolManager.Pools["Projectile"].Despawn(this.gameObject.transform);
				}
			}
		} else
        {
			if (hit.collider != null)
			{
				// Reflects the bullet so it stays on the same Y (or X) level as it was before.
				if (bouncesMade < maxNumberOfBounces)
				{
					bouncesMade++;
					ProjectileBounced();
					Vector2 reflectedAngle = Vector2.Reflect(ray.direction, hit.normal);
					// Only the direction is reflected. The sprite keeps its rotation unless
					// shouldOverrideRotationOnBounce is set.
					travelDirection = reflectedAngle;

					if (shouldOverrideRotationOnBounce)
					{
						var rotation = 90 - (Mathf.Atan2(reflectedAngle.x, reflectedAngle.y) * Mathf.Rad2Deg);
						transform.eulerAngles = new Vector3(0f, 0f, rotation);
						transform.position = hit.point;
					}

					if (bounceShouldCauseWallHitFX && wallHitFX)
                    {
						if (transform.rotation == Quaternion.identity)
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, hit.point,
								shouldRotateWallHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, ray.direction)) : Quaternion.identity);
						else
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, hit.point, shouldRotateWallHit ? transform.rotation : Quaternion.identity);
					} 
				} else if (PathologicalGames.PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
                {
					if (wallHitFX)
					{
						if (transform.rotation == Quaternion.identity)
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, hit.point,
								shouldRotateWallHit ? Quaternion.Euler(0f, 0f, Vector2.SignedAngle(transform.right, ray.direction)) : Quaternion.identity);
						else
							PathologicalGames.PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, hit.point, shouldRotateWallHit ? transform.rotation : Quaternion.identity);
					}

					PathologicalGames.PoolManager.Pools["Projectile"].Despawn(this.gameObject.transform);
				}
			}
		}
	}

	/// <summary>
	/// Multiplies speed by 1 / (1 + dt × drag) each step. Example: a 0.02 s step with drag 5 gives
	/// a factor of 1 / 1.1 ≈ 0.909, so speed falls toward zero but never reaches it.
	/// </summary>
	private void FixedUpdate()
    {
		if (this.GetComponent<Rigidbody2D>().drag > 0 )
		speed *= (1) / (1 + Time.fixedDeltaTime * this.GetComponent<Rigidbody2D>().drag);
	}

	protected virtual void ProjectileBounced()
    {
	}

	/// <summary>
	/// Once lifetime elapses, a "Fade" parameter sets isFading and triggers the animation without
	/// despawning. Otherwise the shot spawns a wall effect and despawns.
	/// </summary>
	protected virtual IEnumerator DespawnProjectile()
	{
		yield return new WaitForSeconds(lifetime);

		if (hasFadeTrigger)
		{
			this.isFading = true;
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
	/// Checks IsSpawned first, so calling it more than once is harmless.
	/// </summary>
	protected void DespawnSelf()
    {
		if (PathologicalGames.PoolManager.Pools["Projectile"].IsSpawned(this.gameObject.transform))
		{
			PathologicalGames.PoolManager.Pools["Projectile"].Despawn(this.gameObject.transform);
		}
	}


	IEnumerator CountdownToTravelingInFacingDirection()
    {
		// Example: 0.05 with a range of 0.02 waits between 0.03 and 0.07 s.
		yield return new WaitForSeconds(this.timeUntilGoingFacingDirection + Random.Range(-this.timeUntilGoingFacingDirectionRange, this.timeUntilGoingFacingDirectionRange));

		this.travelDirection = transform.right;
    }

	IEnumerator SetLayerBackToPlayer(float timeUntilLayerChange)
    {
		yield return new WaitForSeconds(timeUntilLayerChange);

		this.GetComponent<SpriteRenderer>().sortingLayerName = "Player";
    }

	IEnumerator StopIgnoringWalls()
    {
		yield return new WaitForSeconds(0.75f);
		ignoreWall = false;
	}

}
