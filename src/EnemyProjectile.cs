/*
 * Ends an enemy projectile on trigger contact: unless it ignores walls and the contact is on the
 * ProjectileWall layer, a projectile still spawned in the Projectile pool shows its optional
 * wall-hit effect from the Extra pool and is despawned.
 */
using PathologicalGames;
using UnityEngine;

public class EnemyProjectile : Projectile
{
    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (ignoreWall && LayerMask.LayerToName(collision.gameObject.layer) == "ProjectileWall")
        {
            return;
        }

        if (PoolManager.Pools["Projectile"].IsSpawned(gameObject.transform))
        {
            if (wallHitFX)
            {
                // An unrotated projectile takes the effect's angle from travelDirection measured
                // against transform.right, while a rotated one reuses its own rotation.
                if (transform.rotation == Quaternion.identity)
                {
                    PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, transform.position,
                        shouldRotateWallHit
                            ? Quaternion.Euler(0f, 0f,
                                Vector2.SignedAngle(transform.right, travelDirection))
                            : Quaternion.identity);
                }
                else
                {
                    PoolManager.Pools["Extra"].Spawn(wallHitFX.transform, transform.position,
                        shouldRotateWallHit ? transform.rotation : Quaternion.identity);
                }
            }

            PoolManager.Pools["Projectile"].Despawn(gameObject.transform);
        }
    }
}
