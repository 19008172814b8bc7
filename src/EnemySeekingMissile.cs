/*
 * Steers a missile toward the nearest living Enemy and detonates it on the first trigger contact
 * that is not a dying enemy. Update searches the Enemy and Spawner pools whenever there is no live
 * target. FixedUpdate then turns the rigidbody toward that target and keeps it moving forward at
 * constant speed. The explosion damages and knocks back each Enemy inside a circle, plays its
 * effect and sound, and returns the missile to the Projectile pool. OnSpawned clears the target
 * and restores damage, so a reused pooled missile starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using UnityEngine.Tilemaps;

public class EnemySeekingMissile : MonoBehaviour 
{
    [Header("Properties")] 
    [SerializeField] private float speed = 20f;
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private float damage = 10f;
    [Tooltip("Radius to check for enemies to hit")]
    [SerializeField] private float radius = 2f;
    [Tooltip("Radius to check for enemies to hit")]
    [SerializeField] private float knockbackPower = 20f;
    [SerializeField] private float knockbackDuration = 0.25f;

    /// <summary>
    /// Sent with every explosion hit to ReceiveDirectDamage; it stays -1 unless a spawner assigns
    /// it.
    /// </summary>
    [HideInInspector] public int playerId = -1;
    
    [Header("Explosion FX")] 
    [SerializeField] private Transform explosionFX;
    [SerializeField] private AudioClip explosionSound;
    [SerializeField] private float explosionSoundVolume;
    
    [Header("Behavior")] 
    [SerializeField] private Transform explosionPoint;
    [Tooltip("Layer mask of things to affect with the explosion")]
    [SerializeField] private ContactFilter2D filter;
    
    private Enemy target;
    private Vector3 direction;
    private Quaternion rotateToTarget;
    private Rigidbody2D rb2d;

    /// <summary>
    /// Captured in Awake so OnSpawned can put damage back each time this pooled missile is reused.
    /// </summary>
    private float originalDamage;
    
    private void Awake()
    {
        originalDamage = damage;
        
        rb2d = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        if (!target || target.hasDied)
        {
            FindClosestEnemy();
        }
    }

    private void FixedUpdate()
    {
        if (target && !target.hasDied)
        {
            direction = (target.transform.position - transform.position).normalized;
        }
        else
        {
            // With no live target the desired direction equals the heading, so the cross product
            // below is zero and the missile flies straight.
            direction = transform.right;
        }

        // This z is the negated sine of the turn angle: a target straight above a right-facing
        // missile gives -1, so angular velocity becomes +rotationSpeed and it turns
        // counterclockwise toward it; the turn slows as heading and direction align.
        var rotateAmount = Vector3.Cross(direction, transform.right).z;

        rb2d.angularVelocity = -rotateAmount * rotationSpeed;
        // Velocity always follows the current heading, so the missile curves toward the target
        // instead of sliding sideways.
        rb2d.velocity = transform.right * speed;
    }

    private void OnSpawned()
    {
        target = null;
        damage = originalDamage;
    }
    
    public void SetPerks()
    {
    }

    private void FindClosestEnemy()
    {
        SpawnPool enemyPool = PoolManager.Pools["Enemy"];
        List<Transform> enemies = new List<Transform>(enemyPool);

        // One closestDist spans both loops, so a spawner wins only if it is nearer than every
        // living enemy; if nothing qualifies, target keeps its old value and Update searches again
        // next frame.
        float closestDist = Mathf.Infinity;

        foreach (var enemy in enemies)
        {
            if (enemy.GetComponent<Enemy>().hasDied)
            {
                continue;
            }
            
            float currentDist = Vector2.Distance(enemy.position, transform.position);

            if (currentDist < closestDist)
            {
                closestDist = currentDist;
                target = enemy.GetComponent<Enemy>();
            }
        }

        SpawnPool enemySpawnPool = PoolManager.Pools["Spawner"];
        List<Transform> enemySpawns = new List<Transform>(enemySpawnPool);

        foreach (var enemy in enemySpawns)
        {
            if (enemy.GetComponent<Enemy>().hasDied)
            {
                continue;
            }
            
            float currentDist = Vector2.Distance(enemy.position, transform.position);

            if (currentDist < closestDist)
            {
                closestDist = currentDist;
                target = enemy.GetComponent<Enemy>();
            }
        }
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Enemy en = collision.gameObject.GetComponent<Enemy>();

        if (en && en.hasDied)
        {
            // If we collide with an enemy as it is dying, we should not call the explosion
            return;
        }
        
        TriggerExplosion();
    }

    private void TriggerExplosion()
    {
        // A missile already back in the pool does nothing here, so a further trigger contact after
        // despawning cannot explode it a second time.
        if (!PoolManager.Pools["Projectile"].IsSpawned(transform))
        {
            return;
        }

        // OverlapCircle fills this buffer, so at most 20 colliders are damaged per explosion.
        Collider2D[] hits = new Collider2D[20];

        int hitCount = Physics2D.OverlapCircle(explosionPoint.position, radius, filter, hits);

        for (int i = 0; i < hitCount; i++)
        {
            Enemy en = hits[i].gameObject.GetComponent<Enemy>();

            if (en)
            {
                // Knockback pushes each enemy directly away from the missile's centre.
                Vector3 direction = (en.transform.position - transform.position).normalized;

                en.ReceiveDirectDamage(damage, en.transform.position, Quaternion.identity, direction,
                    knockbackPower, knockbackDuration, false, playerId);
            }
        }
        
        PoolManager.Pools["Extra"].Spawn(explosionFX, explosionPoint.position, Quaternion.identity);
       
        AudioHandler.Instance.PlayClipAtLocation(explosionSound, transform.position, explosionSoundVolume, 1.0f, true); 

        PoolManager.Pools["Projectile"].Despawn(transform);
    }
}
