/*
 * Drives an enemy's pathfinding movement from its Enemy stats. Awake caches the AIPath and Enemy
 * components. Start (for pre-placed pool items) and OnSpawned (for pooled spawns) switch the
 * navigator on and set its speed. Update re-applies the stun state every frame. Each place here
 * that sets max speed uses the movement speed reduced by the slow percentage. Subclasses can use
 * OutsideOfPlayingArea and MoveTowardsPlayingArea to send strays back toward the centre of the
 * fixed play bounds.
 */
using Pathfinding;
using PathologicalGames;
using UnityEngine;

public class EnemyBehavior : MonoBehaviour
{
	protected AIPath pathNavigator;

	protected Enemy enemy;

	/// <summary>
	/// Recomputes max speed from the current slow, but only while the navigator is moving, so a
	/// navigator at zero speed stays stopped. For example, movementSpeed 4 and slowPercentage 25
	/// give 4 - 4 * 25 / 100 = 3.
	/// </summary>
	public virtual void UpdateMovementSpeed()
	{
		if (pathNavigator.maxSpeed > 0f)
		{
			pathNavigator.maxSpeed = enemy.movementSpeed - enemy.movementSpeed * enemy.slowPercentage / 100f;
		}
	}

	protected virtual void Awake()
	{
		pathNavigator = GetComponent<AIPath>();
		enemy = GetComponent<Enemy>();
	}

	protected virtual void Start()
	{
		// Objects carrying PreRuntimePoolItem get here the same navigator setup that OnSpawned
		// gives pooled spawns. canSearch is off, so paths are only computed on explicit SearchPath
		// calls.
		if (GetComponent<PreRuntimePoolItem>())
		{
			pathNavigator.enabled = true;
			pathNavigator.canMove = true;
			pathNavigator.canSearch = false;
			pathNavigator.maxSpeed = enemy.movementSpeed - enemy.movementSpeed * enemy.slowPercentage / 100f;
		}
	}

	protected virtual void Update()
	{
		CheckStatus();
	}

	protected virtual void OnSpawned()
	{
		GetComponent<Seeker>().enabled = true;
		pathNavigator.enabled = true;
		pathNavigator.canMove = true;
		pathNavigator.canSearch = false;
		pathNavigator.maxSpeed = enemy.movementSpeed - enemy.movementSpeed * enemy.slowPercentage / 100f;
	}

	protected virtual void OnDespawned()
	{
		// Ends any coroutines a subclass left running, so a reused pooled instance starts clean.
		StopAllCoroutines();
	}

	/// <summary>
	/// Runs every frame from Update, so stun changes apply within one frame. When the enemy is not
	/// stunned, it switches canMove and both components back on, overriding anything else that
	/// disabled them.
	/// </summary>
	protected virtual void CheckStatus()
	{
		if (enemy.isStunned)
		{
			pathNavigator.canMove = false;
			pathNavigator.enabled = false;
			GetComponent<Seeker>().enabled = false;
		}
		else
		{
			pathNavigator.canMove = true;
			pathNavigator.enabled = true;
			GetComponent<Seeker>().enabled = true;
		}
	}

	protected virtual void MoveTowardsPlayingArea()
	{
		// Targets the nearest point on a centre line. Past either x bound it heads to x = 0 and
		// keeps y; past either y bound it heads to y = 0 and keeps x. For example, at (-15, 3) the
		// target is (0, 3). Inside all bounds the target stays at the origin.
		Vector2 target = Vector2.zero;
		if (transform.position.x < -13.75f)
		{
			target = new Vector2(0f, transform.position.y);
		}
		else if (transform.position.x > 13.75f)
		{
			target = new Vector2(0f, transform.position.y);
		}
		else if (transform.position.y > 8.24f)
		{
			target = new Vector2(transform.position.x, 0f);
		}
		else if (transform.position.y < -10.25f)
		{
			target = new Vector2(transform.position.x, 0f);
		}
		// Sets the facing direction as well as the path destination, so animation code reading
		// moveDirection matches the route.
		enemy.moveDirection = (new Vector3(target.x, target.y, 0f) - transform.position).normalized;
		pathNavigator.destination = target;
		pathNavigator.SearchPath();
	}

	protected virtual bool OutsideOfPlayingArea()
	{
		if (transform.position.x < -13.75f || transform.position.x > 13.75f || transform.position.y > 8.75f || transform.position.y < -10.5f)
		{
			return true;
		}
		return false;
	}
}
