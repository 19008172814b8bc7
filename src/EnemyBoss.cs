/*
 * Enemy subclass for bosses that adds a shadow sprite assigned in the Inspector.
 */
using UnityEngine;

public class EnemyBoss : Enemy
{
	[SerializeField]
	protected SpriteRenderer shadow;
}
