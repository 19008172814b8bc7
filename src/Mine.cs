/*
 * A pooled mine that arms itself after a delay, then blows up when anything enters its trigger.
 * OnSpawned plays the deployment sound, turns the collider and light off, and starts two timers:
 * Activate turns the collider and light on, and ActivateSound plays the armed sound.
 * TriggerExplosion is the only damage path. It damages and knocks back each Enemy inside an
 * overlap circle, spawns the explosion effect and sound, and returns the mine to the "Projectile"
 * pool. OnDespawned stops both timers, so a reused mine starts arming from scratch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class Mine : MonoBehaviour
{

    [Header("Prefabs")]
    [SerializeField] private Transform explosionFX;
    [SerializeField] private Transform activatedLight;

    [Header("Audio FX")]
    [SerializeField] private AudioClip explosionSound;
    [SerializeField] private float explosionSoundVolume;
    [SerializeField] private AudioClip deploymentSound;
    [SerializeField] private float deploymentSoundVolume;
    [SerializeField] private AudioClip activatedSound;
    [SerializeField] private float activatedSoundVolume;
    /// <summary>
    /// Added to timeUntilActivated for the armed sound. With the defaults, 1 + (-0.25) = 0.75 s, so
    /// the sound starts a quarter second before the collider turns on.
    /// </summary>
    [SerializeField] private float offsetActivatedSoundStart = -0.25f;

    [Header("Behavior")]
    [SerializeField] private float timeUntilActivated = 1f;
    [Tooltip("Radius to check for enemies to hit")]
    [SerializeField] private float radius = 2f;
    /// <summary>
    /// Replaces radius when any collected perk is MineBuffs.
    /// </summary>
    [SerializeField] private float largerRadius = 3.5f;
    [Tooltip("Radius to check for enemies to hit")]
    [SerializeField] private float damage = 10f;
    [Tooltip("Layer mask of things to affect with the explosion")]
    [SerializeField] private ContactFilter2D filter;
    [SerializeField] private float knockbackPower = 20f;
    [SerializeField] private float knockbackDuration = 0.25f;

    /// <summary>
    /// Gives the player id credited with the blast damage. It may be missing, and TriggerExplosion
    /// handles that case.
    /// </summary>
    private PlayerItem playerItem;


    private void Awake()
    {
        playerItem = GetComponent<PlayerItem>();
    }


    private void OnSpawned()
    {
        // Stays off until Activate runs. TriggerExplosion also refuses to run while it is off, so
        // even a direct call can't detonate a mine that is still arming.
        GetComponent<Collider2D>().enabled = false;

        if (deploymentSound)
            AudioHandler.Instance.PlayClipAtLocation(deploymentSound, this.transform.position, deploymentSoundVolume, 1.0f, true);

        if (activatedSound)
            StartCoroutine(ActivateSound());

        if (activatedLight)
            activatedLight.gameObject.SetActive(false);

        StartCoroutine(Activate());
    }


    private void OnDespawned()
    {
        StopAllCoroutines();
    }


    /// <summary>
    /// Any trigger contact sets the mine off, not just enemies. The guards in TriggerExplosion
    /// decide whether anything happens.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        TriggerExplosion();
    }


    public void TriggerExplosion()
    {
        // After the first detonation despawns the mine, IsSpawned is false, so later calls in the
        // same frame do nothing.
        if (!PoolManager.Pools["Projectile"].IsSpawned(this.transform)) return;
        if (!GetComponent<Collider2D>().enabled) return;

        // Get player ID to update score
        int playerId;
        if (!playerItem)
        {
            Debug.LogWarning("No PlayerItem attached to Mine. Score will not update properly.");
            // -1 is passed on to the enemies as the player id when there is no owner.
            playerId = -1;
        }
        else
            playerId = playerItem.playerId;

        // Get list of everything in radius
        Collider2D[] colliders = new Collider2D[20];

        float radiusToUse = radius;
        // The first MineBuffs perk found switches to largerRadius and stops the search. More such
        // perks do not enlarge the blast further.
        for (int i = 0; i < yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.MineBuffs)
            {
                radiusToUse = largerRadius;
                break;
            }
        }

        int numberOfColliders = Physics2D.OverlapCircle(transform.position, radiusToUse, filter, colliders);

        // Damage everything if it is an enemy
        Enemy enemy;
        for (int i = 0; i < numberOfColliders; i++)
        {
            enemy = colliders[i].gameObject.GetComponent<Enemy>();
            if (enemy)
            {
                // Points from the mine to the enemy, so the knockback pushes enemies outward from
                // the blast centre.
                Vector3 direction = (enemy.transform.position - this.transform.position).normalized;
                enemy.ReceiveDirectDamage(damage, enemy.transform.position, Quaternion.identity, direction, knockbackPower, knockbackDuration, false, playerId);
            }
        }

        PoolManager.Pools["Extra"].Spawn(explosionFX, this.transform.position, Quaternion.identity);
        AudioHandler.Instance.PlayClipAtLocation(explosionSound, this.transform.position, explosionSoundVolume, 1.0f, true);
        // Despawned last, so the effect and sound above still use the mine's position.
        PoolManager.Pools["Projectile"].Despawn(this.transform);
    }


    IEnumerator Activate()
    {
        yield return new WaitForSeconds(timeUntilActivated);

        if (activatedLight)
            activatedLight.gameObject.SetActive(true);

        GetComponent<Collider2D>().enabled = true;
    }

    IEnumerator ActivateSound()
    {
        yield return new WaitForSeconds(timeUntilActivated + offsetActivatedSoundStart);

        if (activatedSound)
            AudioHandler.Instance.PlayClipAtLocation(activatedSound, transform.position, activatedSoundVolume, 1.0f, true);
    }
}
