/*
 * A crystal dropped by an enemy into the "Extra" pool. PlayerCrystal reads pointValue (score for
 * the player who touches it) and currencyValue (shared crystals), despawns it and spawns pickupFX
 * in its place. The dropping enemy sets shouldDespawn right after Spawn returns, so after OnSpawned:
 * a boss drop stays until collected, any other drop blinks from timeUntilFlashing and removes
 * itself at timeUntilDisappear, as a Powerup does. Both timers start in OnSpawned and read
 * shouldDespawn only once they run out; OnDespawned stops them and turns the sprite back on.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;

public class Pickup : MonoBehaviour
{
    public int pointValue;
    public int currencyValue;
    public Transform pickupFX;
    [HideInInspector]
    public bool shouldDespawn;

    [SerializeField] private float timeUntilDisappear = 10f;
    [SerializeField] private float timeUntilFlashing = 5f;
    [SerializeField] private float flashSpeed = 0.1f;

    private void OnSpawned()
    {
        StartCoroutine(DespawnSelf());
        StartCoroutine(StartFlash());
    }

    private void OnDespawned()
    {
        StopAllCoroutines();
        ToggleFlash(true);
    }

    private IEnumerator DespawnSelf()
    {
        yield return new WaitForSeconds(timeUntilDisappear);

        // The IsSpawned check skips despawning an instance that has already gone back to the pool.
        if (shouldDespawn && PoolManager.Pools["Extra"].IsSpawned(transform))
        {
            PoolManager.Pools["Extra"].Despawn(transform);
        }
    }

    private IEnumerator StartFlash()
    {
        yield return new WaitForSeconds(timeUntilFlashing);

        if (shouldDespawn)
        {
            StartCoroutine(Flash());
        }
    }

    private IEnumerator Flash()
    {
        while (true)
        {
            // Each loop hides and then shows the sprite, so one cycle lasts twice flashSpeed.
            ToggleFlash(false);

            yield return new WaitForSeconds(flashSpeed);

            ToggleFlash(true);

            yield return new WaitForSeconds(flashSpeed);
        }
    }

    private void ToggleFlash(bool on)
    {
        GetComponent<SpriteRenderer>().enabled = on;
    }
}
