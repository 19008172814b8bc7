/*
 * A pooled pickup that removes itself from the "Extra" pool after timeUntilDisappear seconds and
 * blinks its sprite from timeUntilFlashing onward. Both timers start in OnSpawned. OnDespawned
 * stops them and turns the sprite back on, so a reused instance starts visible. With the defaults,
 * it blinks from 5 s to 10 s with 0.1 s per state, giving 25 off-on cycles.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;

public class Powerup : MonoBehaviour
{
    public enum PowerupType
    {
        Spreadshot,
        MachineGun,
        Saw
    }

    public AudioClip pickupSound;
    public PowerupType type;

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
        if (PoolManager.Pools["Extra"].IsSpawned(transform))
        {
            PoolManager.Pools["Extra"].Despawn(transform);
        }
    }

    private IEnumerator StartFlash()
    {
        yield return new WaitForSeconds(timeUntilFlashing);

        StartCoroutine(Flash());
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
