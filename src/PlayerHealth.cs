/*
 * Tracks one player's health and reacts to harm. Enemy contact and enemy projectiles call
 * PlayerWasHit, which lowers health, updates the health GUI, and either kills the player or opens
 * a timed invincibility window. The window is the isInvincible flag together with the
 * "PlayerInvincible" layer, and InvincibilityCooldown clears both, which also ends the Flash blink
 * loop that reads the flag. Below 2 health a RedFlash loop tints the sprites until healing lifts
 * it. Death saves health and super countdown to GameCoordinator, and UpdateForCurrentFloor reads
 * them back on later floors.
 */
using System.Collections;
using PathologicalGames;
using UnityEngine;
using yaSingleton;

public class PlayerHealth : MonoBehaviour
{
    #region VARIABLES AND COMPONENTS
    [SerializeField]
    private GameObject explosionFX;

    [SerializeField]
    private AudioClip hitSound;

    [SerializeField]
    private AudioClip deathSound;

    [SerializeField]
    private Material flashMaterialPrefab;
    
    /// <summary>
    /// Used after a hit and after Respawn; dash invincibility passes its own length instead.
    /// </summary>
    [Tooltip("Player invincibility time in seconds")]
    [SerializeField]
    private float invincibilityDurationAfterDamage = 1.0f;

    /// <summary>
    /// Starts at the GameCoordinator default. IncrementMaxHealth caps it at playerHealthMax, but
    /// UpdateForCurrentFloor recomputes it without that cap.
    /// </summary>
    [HideInInspector]
    public float maximumHealth;

    [HideInInspector]
    public float currentHealth;

    [SerializeField]
    private float flashSpeed = 0.1f;

    [SerializeField]
    private float redFlashSpeed = 2.0f;

    [SerializeField]
    private float hitVolume = 0.75f;

    [SerializeField]
    private float deathVolume = 0.75f;

    /// <summary>
    /// Blocks all damage in PlayerWasHit and keeps Flash looping; only InvincibilityCooldown sets
    /// it back to false.
    /// </summary>
    private bool isInvincible = false;
    private SpriteRenderer[] spriteRenderers;
    private Material flashMaterial;
    private Coroutine redFlashCoroutine;
    private Coroutine invincibleFlashCoroutine;
    private Coroutine flashCoroutine;
    /// <summary>
    /// Taken from the first child renderer and put back on every non-DontFlash renderer after a red
    /// flash or death.
    /// </summary>
    private Material originalMaterial;
    private PlayerSuper playerSuper;
    #endregion
    
    #region PLAYER METHODS
    public float GetHealth()
    {
        return currentHealth;
    }

    /// <summary>
    /// The amount may be negative, since Respawn uses it to reach an exact value. The result is
    /// capped at maximum but has no lower bound.
    /// </summary>
    public void IncrementHealth(float amount, bool showFX, bool playSound)
    {
        currentHealth += amount;
        if (currentHealth > maximumHealth)
        {
            currentHealth = maximumHealth;
        }
        GUIContainer.Instance.HealthGUI.PlayerHealthChanged(GetComponent<PlayerController>().playerId, currentHealth, maximumHealth);
        
        if (showFX)
        {
            playerSuper.SpawnHealFX(playSound);
        }
    }

    /// <summary>
    /// Current health is not raised along with it. Example: maximum 6, cap 10 and amount 6 give 12,
    /// clamped to 10.
    /// </summary>
    public void IncrementMaxHealth(float amount)
    {
        maximumHealth += amount;
        if (maximumHealth > Singleton<GameCoordinator>.Instance.playerHealthMax)
        {
            maximumHealth = Singleton<GameCoordinator>.Instance.playerHealthMax;
        }
        GUIContainer.Instance.HealthGUI.PlayerHealthChanged(GetComponent<PlayerController>().playerId, currentHealth, maximumHealth);
    }

    /// <summary>
    /// Does nothing while already invincible, so a dash can't cut short a longer window from a hit
    /// or respawn.
    /// </summary>
    public void TriggerDashInvincibilty(float cooldown)
    {
        if (isInvincible)
        {
            return;
        }

        isInvincible = true;
        gameObject.layer = LayerMask.NameToLayer("PlayerInvincible");

        invincibleFlashCoroutine = StartCoroutine(InvincibilityCooldown(cooldown));
        // A blink loop from the window just ended may still be waiting; two would blink out of step.
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
        }
        flashCoroutine = StartCoroutine(Flash());
    }

    public void Respawn()
    {
        // A revived player comes back with 2 health, however far below zero the killing blow
        // left it, enough to stop the red low-health flash, and with heal FX but no sound.
        IncrementHealth(2f - currentHealth, true, false);
        isInvincible = true;
        
        // KillPlayer turned the collider off, so it has to come back before the player can touch
        // anything again.
        GetComponent<Collider2D>().enabled = true;
        gameObject.layer = LayerMask.NameToLayer("PlayerInvincible");
        
        // Loops from any earlier window are stopped first, leaving exactly one blink loop and one
        // timer running.
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
        }
        if (invincibleFlashCoroutine != null)
        {
            StopCoroutine(invincibleFlashCoroutine);
        }
        flashCoroutine = StartCoroutine(Flash());
        invincibleFlashCoroutine = StartCoroutine(InvincibilityCooldown(invincibilityDurationAfterDamage));
    }

    void Awake()
    {
        maximumHealth = Singleton<GameCoordinator>.Instance.playerHealthDefault;
        currentHealth = maximumHealth;
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        // Needs at least one SpriteRenderer among the children, or indexing the empty array
        // throws.
        originalMaterial = spriteRenderers[0].sharedMaterial;
        playerSuper = GetComponent<PlayerSuper>();
    }

    /// <summary>
    /// On floor 0 the values set in Awake stand. Later floors rebuild the maximum as the default
    /// plus every HeartContainer perk's value, so default 6 with two perks of 2 gives 10, then
    /// restore the health this player had saved.
    /// </summary>
    public void UpdateForCurrentFloor(int playerId)
    {
        if (Singleton<GameCoordinator>.Instance.currentFloor > 0)
        {
            var maxHealth = Singleton<GameCoordinator>.Instance.playerHealthDefault;
            for (int i = 0; i <Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
            {
                if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType ==
                    Perk.PerkType.HeartContainer)
                {
                    maxHealth += Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue;
                }
            }
            maximumHealth = maxHealth;

            
            if (playerId == 0)
            {
                currentHealth = Singleton<GameCoordinator>.Instance.savedPlayer1Health;
            }
            else
            {
                currentHealth = Singleton<GameCoordinator>.Instance.savedPlayer2Health;
            }

            // A player saved at zero or below, such as one who died on the previous floor, returns
            // with 2. Only this branch pushes the new value to the GUI.
            if (currentHealth <= Mathf.Epsilon)
            {
                currentHealth = 2;
                GUIContainer.Instance.HealthGUI.PlayerHealthChanged(playerId, currentHealth, maximumHealth);
            }

            if (currentHealth < 2.0f)
            {
                if (redFlashCoroutine != null)
                {
                    StopCoroutine(redFlashCoroutine);
                }
                redFlashCoroutine = StartCoroutine(RedFlash());
            }
        }

    }

    /// <summary>
    /// Enemies on a layer named "spawner", in any letter case, never hurt on contact.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.GetComponent<Enemy>()
            && LayerMask.LayerToName(collision.gameObject.layer).ToLower() != "spawner")
        {
            PlayerWasHit(1);
        }

        if (collision.gameObject.GetComponent<Powerup>())
        {
            AudioHandler.Instance.PlayClipAtLocation(collision.gameObject.GetComponent<Powerup>().pickupSound,
                transform.position, 0.5f, 1f, true);
            PoolManager.Pools["Extra"].Despawn(
                collision.gameObject.transform);
        }
    }

    /// <summary>
    /// Continued contact calls PlayerWasHit again, and since hits during the window return early,
    /// damage lands once invincibility ends.
    /// </summary>
    void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.GetComponent<Enemy>()
            && LayerMask.LayerToName(collision.gameObject.layer).ToLower() != "spawner")
        {
            PlayerWasHit(1);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.GetComponent<EnemyProjectile>())
        {
            PlayerWasHit(collision.gameObject.GetComponent<EnemyProjectile>().damage);
        }
    }

    /// <summary>
    /// Ignored during invincibility or while a super is in progress. Damage above 1 is halved when
    /// the DamageReduction bonus is present, so a projectile for 3 costs 1.5; contact damage of 1
    /// is never halved.
    /// </summary>
    public void PlayerWasHit(float damage)
    {
        if (isInvincible || playerSuper.superInProgress)
        {
            return;
        }

        if (damage > 1)
        {
            float damageBonus = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.DamageReduction);
            if (damageBonus >= 0)
            {
                damage = damage / 2f;
            }
        }
        
        currentHealth -= damage;
        GUIContainer.Instance.HealthGUI.PlayerHealthChanged(GetComponent<PlayerController>().playerId, currentHealth, maximumHealth);
        // Renderers are gathered again on each hit, so ones added since Awake also blink and tint.
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        if (currentHealth <= 0)
        {
            KillPlayer();
        }
        else
        {
            if (currentHealth < 2.0f)
            {
                if (redFlashCoroutine != null)
                {
                    StopCoroutine(redFlashCoroutine);
                }
                redFlashCoroutine = StartCoroutine(RedFlash());
            }
            AudioHandler.Instance.PlayClipAtLocation(hitSound, transform.position, hitVolume, 1f, true);

            isInvincible = true;
            gameObject.layer = LayerMask.NameToLayer("PlayerInvincible");
            
            if (flashCoroutine != null)
            {
                StopCoroutine(flashCoroutine);
            }
            if (invincibleFlashCoroutine != null)
            {
                StopCoroutine(invincibleFlashCoroutine);
            }
            flashCoroutine = StartCoroutine(Flash());
            invincibleFlashCoroutine = StartCoroutine(InvincibilityCooldown(invincibilityDurationAfterDamage));
        }
    }

    /// <summary>
    /// StopAllCoroutines ends blink, red flash and invincibility timer together, so isInvincible
    /// stays true until Respawn. The sprites are then shown and their materials reset in case a
    /// loop stopped midway.
    /// </summary>
    void KillPlayer()
    {
        isInvincible = true;
        StopAllCoroutines();
        ToggleFlash(true);
        
        foreach (var sr in spriteRenderers)
        {
            if (sr && !sr.CompareTag("DontFlash"))
            {
                sr.material = originalMaterial;
            }
        }
            
        AudioHandler.Instance.PlayClipAtLocation(deathSound, transform.position, deathVolume, 1f, true);
        GetComponent<Collider2D>().enabled = false;

        // BroadcastMessage calls a PlayerDead method on every component of this object and its
        // children.
        BroadcastMessage("PlayerDead");

        // The saved health is zero or below here; UpdateForCurrentFloor turns that into 2 on the
        // next floor.
        if (GetComponent<PlayerController>().playerId == 0)
        {
            Singleton<GameCoordinator>.Instance.savedPlayer1Health = currentHealth;
            Singleton<GameCoordinator>.Instance.savedPlayer1Super = GetComponent<PlayerSuper>().superCountdown;
        }
        else
        {
            Singleton<GameCoordinator>.Instance.savedPlayer2Health = currentHealth;
            Singleton<GameCoordinator>.Instance.savedPlayer2Super = GetComponent<PlayerSuper>().superCountdown;
        }
    }
    
    /// <summary>
    /// Deactivating the object is what RevivePartner in PlayerSuper detects through
    /// activeInHierarchy to find a partner it can bring back.
    /// </summary>
    void RemoveSelf()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits the given seconds, then ends the window by clearing the flag and returning the object
    /// to the "Player" layer.
    /// </summary>
    private IEnumerator InvincibilityCooldown(float cooldown)
    {
        yield return new WaitForSeconds(cooldown);
        isInvincible = false;
        gameObject.layer = LayerMask.NameToLayer("Player");
    }

    float CalculateHealth()
    {
        return currentHealth / maximumHealth;
    }

    /// <summary>
    /// Each pass hides the sprites for flashSpeed, then shows them. The check after showing makes
    /// the loop end visible, and the final toggle covers a window that had already ended.
    /// </summary>
    private IEnumerator Flash()
    {
        while (isInvincible)
        {
            ToggleFlash(false);
            yield return new WaitForSeconds(flashSpeed);
            ToggleFlash(true);
            if (!isInvincible)
            {
                yield break;
            }
            yield return new WaitForSeconds(flashSpeed);
        }
        ToggleFlash(true);
    }
    
    private void ToggleFlash(bool on)
    {
        foreach (var sr in spriteRenderers)
        {
            if (sr)
            {
                sr.enabled = on;
            }
        }

        // Needs a LightingSpriteRenderer2D on this object, which is switched together with the
        // sprites.
        GetComponent<LightingSpriteRenderer2D>().enabled = on;
    }
    
    /// <summary>
    /// Tints red for 0.1 seconds, then waits redFlashSpeed, so with the default 2 one red blink
    /// comes every 2.1 seconds. The red material is made once and reused, and the loop stops as
    /// soon as health reaches 2.
    /// </summary>
    private IEnumerator RedFlash()
    {
        while (currentHealth < 2.0f)
        {
            if (!flashMaterial)
            {
                flashMaterial = new Material(flashMaterialPrefab);
                flashMaterial.SetColor("_Color", Color.red);
            }

            foreach (var sr in spriteRenderers)
            {
                if (sr && !sr.CompareTag("DontFlash"))
                {
                    sr.material = flashMaterial;
                }
            }

            yield return new WaitForSeconds(0.1f);
            
            foreach (var sr in spriteRenderers)
            {
                if (sr && !sr.CompareTag("DontFlash"))
                {
                    sr.material = originalMaterial;
                }
            }

            if (currentHealth >= 2.0f)
            {
                break;
            }
            yield return new WaitForSeconds(redFlashSpeed);
        }
        
        foreach (var sr in spriteRenderers)
        {
            if (sr && !sr.CompareTag("DontFlash"))
            {
                sr.material = originalMaterial;
            }
        }
    }
    #endregion
}
