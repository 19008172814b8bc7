/*
 * Waits each frame until the "Menu" pool exists, opens the main menu once, then destroys itself.
 */
using UnityEngine;
using PathologicalGames;

public class ShowMainMenu : MonoBehaviour
{
    void Update() {
        if (PoolManager.Pools.ContainsKey("Menu")) {
            MenuPresenter.Instance.OpenMainMenu();
            Destroy(gameObject);
        }
    }
}
