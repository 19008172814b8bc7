/*
 * Awards a pickup to the player whose body touched it. Its points go to that player's side of the
 * score, and its currency goes to one crystal total that both sides show. A match-two bonus may
 * also advance the power bar. The pickup then returns to the "Extra" pool, and its effect and a
 * floating points label are spawned from the same pool.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using yaSingleton;

public class PlayerCrystal : MonoBehaviour
{
    #region VARIABLES AND COMPONENTS

    [SerializeField]
    private AudioClip pickupSound;
    [SerializeField]
    private float pickupSoundVolume = 0.3f;
    private int playerId;

    [SerializeField]
    private FloatUpText floatUpText;

    private PlayerSuper playerSuper;
    #endregion
    
    #region PLAYER METHODS
    void Awake()
    {
        playerId = GetComponent<PlayerController>().playerId;
        playerSuper = GetComponent<PlayerSuper>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        Pickup pickup = collision.gameObject.GetComponent<Pickup>();
        if (pickup)
        {
            // A negative id is read again from PlayerController at pickup time, so an id assigned
            // after Awake still sends points to the right side.
            if (playerId < 0)
            {
                playerId = GetComponent<PlayerController>().playerId;
            }

            if (playerId == 0)
            {
                GUIContainer.Instance.ScoreGUI.IncreaseLeftScore(pickup.pointValue);
            }
            else
            {
                GUIContainer.Instance.ScoreGUI.IncreaseRightScore(pickup.pointValue);
            }
            
            // The total is shared, so both crystal displays get the same number whichever player
            // collected it.
            CurrencyContainer.Instance.totalCrystalCount += pickup.currencyValue;
            GUIContainer.Instance.CrystalGUI.UpdateLeftCrystals(CurrencyContainer.Instance.totalCrystalCount);
            GUIContainer.Instance.CrystalGUI.UpdateRightCrystals(CurrencyContainer.Instance.totalCrystalCount);

            // A bonus value of zero or more counts as present. That value comes off the countdown
            // as non-enemy damage, so PowerBarGain perks don't scale it.
            float regenBonus = Singleton<PerkContainer>.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.PowerBarRegen);
            if (regenBonus >= 0)
            {
                playerSuper.ReduceSuperByDamage(regenBonus, false);
            }
            
            AudioHandler.Instance.PlayClipAtLocation(pickupSound, transform.position, pickupSoundVolume, 1f, false);
            PoolManager.Pools["Extra"].Despawn(pickup.transform);
            if (pickup.pickupFX)
            {
                PoolManager.Pools["Extra"].Spawn(pickup.pickupFX, pickup.transform.position, Quaternion.identity);
            }

            Transform floatingText = PoolManager.Pools["Extra"].Spawn(floatUpText.transform,
                new Vector2(pickup.transform.position.x * 16, pickup.transform.position.y * 16),
                Quaternion.identity);
            // Pooled labels are reused, so parent and settings are set again on every spawn. With
            // false, SetParent keeps the local position instead of the world one.
            if (floatingText.parent != Singleton<MenuPresenter>.Instance.SceneCanvas.transform )
            {
                floatingText.SetParent(Singleton<MenuPresenter>.Instance.SceneCanvas.transform, false);
            }
            floatingText.SetAsFirstSibling();
            floatingText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            floatingText.GetComponent<FloatUpText>().shouldUseUnscaledTime = false;
            floatingText.GetComponent<FloatUpText>().SetText("" + pickup.pointValue);
        }
    }

    #endregion
}
