/*
 * Fruit enemy that can set a left/right facing animation parameter from its move direction. When
 * allowed, it destroys itself on touching the cake and damages the cake.
 */
using UnityEngine;

public class Fruit : Enemy
{
	[Header("Fruit")]
	[SerializeField]
	private bool canCollideWithCake;

	[SerializeField]
	private bool onlyHasLeftAndRightMoveAnimation = true;

	protected override void Update()
	{
		base.Update();
		if (onlyHasLeftAndRightMoveAnimation)
		{
			UpdateAnimation();
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (canCollideWithCake && collision.gameObject.GetComponent<Cake>())
		{
			collision.gameObject.GetComponent<Cake>().receiveFruitDamage();
			// Zeroing health and disabling the XP drop before CheckForDeath makes the collision
			// kill the fruit without dropping XP.
			health = 0f;
			shouldDropXp = false;
			CheckForDeath(-1, Vector2.zero, 0f, true);
		}
	}

	protected virtual void UpdateAnimation()
	{
		// Zero horizontal movement counts as facing right.
		animator.SetBool("FacingRight", moveDirection.x >= 0f);
	}
}
