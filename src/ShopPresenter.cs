/*
 * Turns the shop object on in Normal game mode when the player holds crystals or the shop is
 * flagged to show, recording that it was shown; otherwise hides it.
 */
using UnityEngine;

public class ShopPresenter : MonoBehaviour
{
    [SerializeField]
    private GameObject shop;

    void Start()
    {
        if (GameCoordinator.Instance.gameMode == GameCoordinator.GameMode.Normal)
        {
            if (CurrencyContainer.Instance.totalCrystalCount > 0 || CurrencyContainer.Instance.shouldShowShop)
            {
                shop.SetActive(true);
                CurrencyContainer.Instance.FirstTimeShopShown();
                return;
            }
        }
        shop.SetActive(false);

    }
}
