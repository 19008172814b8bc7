/*
 * Runs one player's power bar and its two uses. Dealt damage and pickups lower superCountdown from
 * defaultSuperDamageRequirement; at zero the bar is ready, the sprite blinks and a ready sound
 * plays. TriggerSuper or TriggerSelfHeal sets superInProgress. PlayerHealth reads that flag to
 * ignore hits, and Update uses it to drain the bar over the run's length until ResetSuperAfterTime
 * refills the countdown. PlayerHealth saves the countdown on death, and UpdateForCurrentFloor
 * restores it per floor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using yaSingleton;

public abstract class PlayerSuper : MonoBehaviour
{
    #region VARIABLES AND COMPONENTS
    /// <summary>
    /// Damage needed to fill the bar; the countdown starts here and the displayed fraction divides
    /// by it.
    /// </summary>
    [SerializeField]
    private float defaultSuperDamageRequirement = 500f;

    [Header("Prefabs")]
    [SerializeField]
    private Material flashMaterialPrefab;
    [SerializeField]
    private float flashSpeed = 0.75f;

    [SerializeField]
    private Color flashColor;

    [Header("Super")]
    public float superDuration = 5f;
    [SerializeField]
    private GameObject superFXPrefab;
    [SerializeField]
    private Vector2 superFXOffset = new Vector2(0, 0);
    [SerializeField]
    private float superFXDuration = 1.5f;
    [SerializeField]
    private AudioClip startSuperAudioClip;
    [SerializeField]
    private float startSuperAudioVolume = 0.5f;
    [SerializeField]
    private AudioClip superReadyAudioClip;
    [SerializeField]
    private float superReadyAudioVolume = 0.5f;

    [Header("Heal")]
    [SerializeField]
    private GameObject healFXPrefab;
    [SerializeField]
    private Vector2 healFXOffset = new Vector2(0, 1.5f);
    [SerializeField]
    private float healFXDuration = 1.5f;
    [SerializeField]
    private int selfHealAmount = 2;
    [SerializeField]
    private AudioClip healAudioClip;
    [SerializeField]
    private float healAudioVolume = 0.5f;
    /// <summary>
    /// Set by each trigger to record whether the running super is the heal.
    /// </summary>
    [HideInInspector]
    public bool superTypeIsHeal = true;

    //bars
    [HideInInspector]
    public bool superIsReady = false;
    [HideInInspector]
    public bool superInProgress = false;
    /// <summary>
    /// Damage still needed before the bar is ready; zero or below means ready.
    /// </summary>
    [HideInInspector]
    public float superCountdown = 0f;
    /// <summary>
    /// Time left in the running super and its starting length; their ratio is the draining bar.
    /// </summary>
    private float superInProgressTime = 0f;
    private float superInProgressOriginalTime;

    //objects
    private PlayerController player;
    /// <summary>
    /// Most recent effect spawned by TriggerSuper or SpawnHealFX.
    /// </summary>
    private GameObject fxGameObject;
    private Coroutine blueFlashCoroutine;
    private Material originalMaterial;
    private Material flashMaterial;
    private SpriteRenderer spriteRenderer;
    #endregion
    
    #region PLAYER METHODS
    /// <summary>
    /// Runs from Awake and whenever a run ends. It calls SuperDone on the PlayerController found in
    /// Awake, so that component must be on this object.
    /// </summary>
    public void ResetSuper()
    {
        superIsReady = false;
        superInProgress = false;
        superCountdown = defaultSuperDamageRequirement;
        player.SuperDone();
        UpdateSuperGUI(0);
    }

    /// <summary>
    /// Returns at once while ready, so the bar never overfills. Each PowerBarGain perk adds its
    /// percentage, but only for enemy damage: 10 damage with perks of 20 and 30 lowers the
    /// countdown by 15. With 250 of 500 left the bar shows (1 - 0.5) * 0.97 = 0.485.
    /// </summary>
    public void ReduceSuperByDamage(float damage, bool fromEnemy)
    {
        if (superIsReady)
        {
            return;
        }

        float newSpBonus = damage;
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (fromEnemy && Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType ==
                Perk.PerkType.PowerBarGain)
            {
                newSpBonus += damage * (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f);
            }
        }

        superCountdown -= newSpBonus;
        if (superCountdown <= Mathf.Epsilon)
        {
            superIsReady = true;
            if (blueFlashCoroutine != null)
            {
                StopCoroutine(blueFlashCoroutine);
            }

            blueFlashCoroutine = StartCoroutine(LightBlueFlash());

            if (superReadyAudioClip)
            {
                AudioHandler.Instance.PlayClipAtLocation(superReadyAudioClip, transform.position,
                    superReadyAudioVolume, 1f, false);
            }

            UpdateSuperGUI(1f);
        }
        else
        {
            // Never show 100% until the super is actually ready to be used
            UpdateSuperGUI(Mathf.Min((1f - superCountdown / defaultSuperDamageRequirement) * 0.97f, 0.97f));
        }
    }

    /// <summary>
    /// The break means only the first SelfHeal perk counts: base 2 with a perk of 1 heals 3. The
    /// heal run lasts healFXDuration and, unlike TriggerSuper, revives no partner.
    /// </summary>
    public void TriggerSelfHeal()
    {
        float healAmount = selfHealAmount;
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType ==
                Perk.PerkType.SelfHeal)
            {
                healAmount += Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue;
                break;
            }
        }
        
        GetComponent<PlayerHealth>().IncrementHealth(healAmount, true, true);
        superTypeIsHeal = true;
        // This flag makes PlayerHealth ignore damage for the whole heal run.
        superInProgress = true;
        superInProgressTime = healFXDuration;
        superInProgressOriginalTime = healFXDuration;
        StartCoroutine(ResetSuperAfterTime(healFXDuration));
    }

    /// <summary>
    /// Run length is superDuration plus each SuperDuration perk's percentage of it: 5 seconds with
    /// perks of 20 and 10 gives 6.5.
    /// </summary>
    public void TriggerSuper()
    {
        superTypeIsHeal = false;
        if (superFXPrefab)
        {
            fxGameObject = Instantiate(superFXPrefab,
                new Vector3(transform.position.x + superFXOffset.x, transform.position.y + superFXOffset.y, transform.position.z),
                Quaternion.identity, transform);
            StartCoroutine(HideFX(superFXDuration));
        }

        if (startSuperAudioClip)
        {
            AudioHandler.Instance.PlayClipAtLocation(startSuperAudioClip, transform.position,
                startSuperAudioVolume, 1f, false);
        }

        superInProgress = true;

        float newSuperTime = superDuration;
        for (int i = 0; i < Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType ==
                Perk.PerkType.SuperDuration)
            {
                newSuperTime += superDuration * (Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue / 100f);
            }
        }

        superInProgressTime = newSuperTime;
        superInProgressOriginalTime = newSuperTime;

        // A partner whose object is inactive is brought back at this player's position when the
        // super starts.
        RevivePartner();
        
        StartCoroutine(ResetSuperAfterTime(newSuperTime));
    }

    /// <summary>
    /// Spawns the heal effect as a child at healFXOffset and removes it after healFXDuration. Sound
    /// is optional because Respawn heals silently.
    /// </summary>
    public void SpawnHealFX(bool withSound)
    {
        if (healFXPrefab)
        {
            fxGameObject = Instantiate(healFXPrefab,
                new Vector3(transform.position.x + healFXOffset.x, transform.position.y + healFXOffset.y, transform.position.z),
                Quaternion.identity, transform);
            StartCoroutine(HideFX(healFXDuration));
        }
        if (withSound)
        {
            if (healAudioClip)
            {
                AudioHandler.Instance.PlayClipAtLocation(healAudioClip, transform.position, healAudioVolume, 1f, false);
            }
        }
    }

    void Awake()
    {
        player = GetComponent<PlayerController>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // .material gives this renderer its own copy, which the blue flash swaps out and back in;
        // a SpriteRenderer on this object is required.
        originalMaterial = spriteRenderer.material;
        ResetSuper();
    }

    public void UpdateForCurrentFloor(int playerId)
    {
        // On later floors the saved countdown is restored and shown, and a bar that was already
        // full comes back ready.
        if (Singleton<GameCoordinator>.Instance.currentFloor > 0)
        {
            if (playerId == 0)
            {
                superCountdown = Singleton<GameCoordinator>.Instance.savedPlayer1Super;
            }
            else if (playerId == 1)
            {
                superCountdown = Singleton<GameCoordinator>.Instance.savedPlayer2Super;
            }

            if (superCountdown <= Mathf.Epsilon)
            {
                superIsReady = true;
                if (blueFlashCoroutine != null)
                {
                    StopCoroutine(blueFlashCoroutine);
                }
                blueFlashCoroutine = StartCoroutine(LightBlueFlash());

                UpdateSuperGUI(1f);
            }
            else
            {
                UpdateSuperGUI(Mathf.Min((1f - superCountdown / defaultSuperDamageRequirement) * 0.97f, 0.97f));
            }
        }
    }
    /// <summary>
    /// Drains the bar while a run is in progress: 3.25 seconds into a 6.5-second super it shows
    /// 0.5.
    /// </summary>
    void Update()
    {
        if (!superInProgress)
        {
            return;
        }
        superInProgressTime -= Time.deltaTime;
        UpdateSuperGUI(superInProgressTime / superInProgressOriginalTime);
    }

    /// <summary>
    /// Player 0 drives the left bar, and every other id drives the right.
    /// </summary>
    void UpdateSuperGUI(float value)
    {
        if (player.playerId == 0)
        {
            GUIContainer.Instance.SuperGUI.UpdateLeftSuperBar(value);
        }
        else
        {
            GUIContainer.Instance.SuperGUI.UpdateRightSuperBar(value);
        }
    }

    /// <summary>
    /// The partner is reactivated before Respawn is called on it, and its portrait is set again on
    /// its own side.
    /// </summary>
    void RevivePartner()
    {
        if (player.playerId == 0)
        {
            if (Singleton<GameCoordinator>.Instance.player2 &&
                !Singleton<GameCoordinator>.Instance.player2.gameObject.activeInHierarchy)
            {
                Singleton<GameCoordinator>.Instance.player2.gameObject.SetActive(true);
                Singleton<GameCoordinator>.Instance.player2.Respawn(transform.position);
                GUIContainer.Instance.PortraitGUI.SetRightPortrait(Singleton<GameCoordinator>.Instance.player2.characterName);
            }
        }
        else
        {
            if (Singleton<GameCoordinator>.Instance.player1 &&
                !Singleton<GameCoordinator>.Instance.player1.gameObject.activeInHierarchy)
            {
                Singleton<GameCoordinator>.Instance.player1.gameObject.SetActive(true);
                Singleton<GameCoordinator>.Instance.player1.Respawn(transform.position);
                GUIContainer.Instance.PortraitGUI.SetLeftPortrait(Singleton<GameCoordinator>.Instance.player1.characterName);
            }
                
        }
    }
    
    private IEnumerator HideFX(float timeToWaitUntilHide)
    {
        // The FX object just spawned is kept before the wait, as a newer spawn replaces the
        // reference.
        GameObject fx = fxGameObject;
        yield return new WaitForSeconds(timeToWaitUntilHide);
        Destroy(fx);
    }

    /// <summary>
    /// Ends the run after its full length by refilling the countdown and emptying the bar.
    /// </summary>
    private IEnumerator ResetSuperAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        ResetSuper();
    }

    /// <summary>
    /// Tints the sprite for 0.1 seconds every flashSpeed plus 0.1 while the bar is ready and
    /// unused, and stops once a super starts. The tinted material is made once and reused.
    /// </summary>
    private IEnumerator LightBlueFlash()
    {        
        while (superIsReady && !superInProgress)
        {
            if (!flashMaterial)
            {
                flashMaterial = new Material(flashMaterialPrefab);
                flashMaterial.SetColor("_Color", flashColor);
            }

            if (spriteRenderer && !spriteRenderer.CompareTag("DontFlash"))
            {
                spriteRenderer.material = flashMaterial;
            }

            yield return new WaitForSeconds(0.1f);

            if (spriteRenderer && !spriteRenderer.CompareTag("DontFlash"))
            {
                spriteRenderer.material = originalMaterial;
            }

            if (!superIsReady || superInProgress)
            {
                break;
            }
            
            yield return new WaitForSeconds(flashSpeed);
        }
        
        if (spriteRenderer && !spriteRenderer.CompareTag("DontFlash"))
        {
            spriteRenderer.material = originalMaterial;
        }
    }
    #endregion
}
