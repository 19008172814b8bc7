/*
 * Enemy projectile that stretches along its local y axis while alive and ignores trigger contacts.
 * Awake records the starting scale and growth rate, and OnSpawned restores both and zeroes the
 * timer so each pooled reuse starts at its original size. Update adds timePassed ×
 * growthMultiplier to y, so 0.5 s at 10 adds 5 units.
 */
using UnityEngine;
using PathologicalGames;

public class KingProjectile : EnemyProjectile
{
    private Vector3 originalLocalScale;
    private float timePassed;
    private float originalGrowthMultiplier;

    [Header("KingProjectile")]
    [SerializeField] public float growthMultiplier = 10f;
    
    protected override void Awake()
    {
        originalLocalScale = transform.localScale;

        originalGrowthMultiplier = growthMultiplier;
        
        base.Awake();
    }

    protected override void OnSpawned()
    {
        growthMultiplier = originalGrowthMultiplier;
        transform.localScale = originalLocalScale;
        
        timePassed = 0.0f;

        base.OnSpawned();
    }

    protected override void Update()
    {
        base.Update();

        timePassed += Time.deltaTime;

        transform.localScale = new Vector3(originalLocalScale.x,
            originalLocalScale.y + (timePassed * growthMultiplier), originalLocalScale.z);
    }

    /// <summary>
    /// An empty override replaces the base contact handling, so contacts neither spawn a hit effect
    /// nor despawn this projectile.
    /// </summary>
    protected override void OnTriggerEnter2D(Collider2D collision)
    {
        // NOOP
    }
}
