/*
 * Runs a shop menu with two modes. In menu mode it shows the upgrade, talk, warp, hint and exit
 * buttons. In confirmation mode it shows yes and no buttons along with the crystal total. Upgrade,
 * hint and warp record which button was pressed, ask DialogCoordinator for confirmation text and
 * switch to confirmation mode. The yes button then uses that recorded button to decide what to
 * buy, checks the crystal total and pays through CurrencyContainer. The same field decides which
 * button is highlighted when menu mode returns, and it is reset to upgrade on exit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogChoicesMenu : GameMenu {
    public Button upgradeButton;
    public Button talkButton;
    public Button warpButton;
    public Button hintButton;

    public Button yesButton;
    public Button noButton;

    public RectTransform container;
    public RectTransform crystalContainer;
    public Text crystalText;

    [SerializeField]
    private Vector2 distanceFromEdge = new Vector2(170, 120);

    // Perk purchase
    [SerializeField]
    private AudioClip purchaseClip;
    [SerializeField]
    private float purchaseClipVolume = 1.0f;
    /// <summary>
    /// This field serves two purposes: it selects which purchase the yes button carries out, and it
    /// marks the button to reselect on returning to menu mode.
    /// </summary>
    private Button lastButtonClicked;

    private void Awake() {
        upgradeButton.onClick.AddListener(() => {
            // Both upgrade and hint are refused with the error sound once every perk is owned, and
            // confirmation mode is not entered.
            if (PerkContainer.Instance.hasAllPerks) {
                MenuPresenter.Instance.PlayMenuError();
                return;
            }
            MenuPresenter.Instance.PlayMenuClick();
            lastButtonClicked = upgradeButton;
            DialogCoordinator.Instance.ShowPerkPurchaseConfirmation();
            ShowConfirmationChoices();
        });

        hintButton.onClick.AddListener(() => {
            if (PerkContainer.Instance.hasAllPerks) {
                MenuPresenter.Instance.PlayMenuError();
                return;
            }
            MenuPresenter.Instance.PlayMenuClick();
            lastButtonClicked = hintButton;
            DialogCoordinator.Instance.ShowHintPurchaseConfirmation();
            ShowConfirmationChoices();
        });

        talkButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            lastButtonClicked = talkButton;

            // Floors 0 to 3 map to talk dialogues 1 to 4. On any other floor the click sound plays
            // but no dialogue is shown.
            if (GameCoordinator.Instance.currentFloor == 0) {
                DialogCoordinator.Instance.ShowFloor1TalkDialogue();
            }
            else if (GameCoordinator.Instance.currentFloor == 1) {
                DialogCoordinator.Instance.ShowFloor2TalkDialogue();
            }
            else if (GameCoordinator.Instance.currentFloor == 2) {
                DialogCoordinator.Instance.ShowFloor3TalkDialogue();
            }
            else if (GameCoordinator.Instance.currentFloor == 3) {
                DialogCoordinator.Instance.ShowFloor4TalkDialogue();
            }
        });

        warpButton.onClick.AddListener(() => {
            // Warping is refused on the last floor listed in floorSceneNames. For example, with
            // four names, floor 3 is refused.
            if (GameCoordinator.Instance.currentFloor >= GameCoordinator.Instance.floorSceneNames.Length - 1) {
                MenuPresenter.Instance.PlayMenuError();
                return;
            }

            MenuPresenter.Instance.PlayMenuClick();
            lastButtonClicked = warpButton;
            DialogCoordinator.Instance.ShowWarpConfirmation();
            ShowConfirmationChoices();
        });

        exitMenuButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuBack();
            // Resetting to upgrade means the next opening highlights the upgrade button.
            lastButtonClicked = upgradeButton;
            Dismiss();
        });

        yesButton.onClick.AddListener(() => {
            if (lastButtonClicked == upgradeButton) {
                // The cost grows with every perk bought. With a base of 10, an extra cost of 5 and
                // 2 perks already purchased, the cost is 10 + 2 * 5 = 20.
                int currentPerkCost = GameCoordinator.Instance.perkCrystalCost + (PerkContainer.Instance.perksPurchased * GameCoordinator.Instance.extraPerkCrystalCost);
                // Crystals are spent only when the total covers the cost. Otherwise the error
                // sound plays and the menu stays in confirmation mode.
                if (CurrencyContainer.Instance.totalCrystalCount >= currentPerkCost) {
                    AudioHandler.Instance.PlayClipAtLocation(purchaseClip, Vector3.zero, purchaseClipVolume, 1f, false);

                    // Remove from all crystals
                    CurrencyContainer.Instance.MakePurchase(currentPerkCost);

                    // Increment count
                    PerkContainer.Instance.perksPurchased += 1;

                    // After a purchase the choice buttons are restored, and the menu is dismissed
                    // with the flag that opens the perk menu.
                    StartCoroutine(OpenPerkMenu(0f));
                }
                else {
                    MenuPresenter.Instance.PlayMenuError();
                }
            }
            else if (lastButtonClicked == warpButton) {
                if (CurrencyContainer.Instance.totalCrystalCount >= GameCoordinator.Instance.warpCrystalCost) {
                    AudioHandler.Instance.PlayClipAtLocation(purchaseClip, Vector3.zero, purchaseClipVolume, 1f, false);
                    
                    // Remove from all crystals
                    CurrencyContainer.Instance.MakePurchase(GameCoordinator.Instance.warpCrystalCost);

                    // Reset before warping so that reopening the menu on the next floor highlights
                    // upgrade rather than warp.
                    lastButtonClicked = upgradeButton;
                    WarpToNextFloor();
                }
                else {
                    MenuPresenter.Instance.PlayMenuError();
                }
            }
            else if (lastButtonClicked == hintButton) {
                if (CurrencyContainer.Instance.totalCrystalCount >= GameCoordinator.Instance.hintCrystalCost) {
                    AudioHandler.Instance.PlayClipAtLocation(purchaseClip, Vector3.zero, purchaseClipVolume, 1f, false);

                    // Remove from all crystals
                    CurrencyContainer.Instance.MakePurchase(GameCoordinator.Instance.hintCrystalCost);

                    // A hint purchase sets the input manager's hint flag and then follows the same
                    // path as an upgrade, into the perk menu.
                    PlayerInputManager.Instance.hintInProgress = true;

                    StartCoroutine(OpenPerkMenu(0f));
                }
                else {
                    MenuPresenter.Instance.PlayMenuError();
                }
            }
        });

        noButton.onClick.AddListener(() => {
            // No leaves the dialog open. It returns to menu mode and re-shows the previous dialog
            // line.
            CancelFromConfirmationPressed();
        });
    }

    private IEnumerator OpenPerkMenu(float timeToWait)
    {
        // Waits in unscaled time, so the coroutine still completes whatever the time scale is.
        yield return new WaitForSecondsRealtime(timeToWait);

        ShowMenuChoices();
        DismissAndShowPerkMenu();
    }

    /// <summary>
    /// Dismisses the menu, copies health and super for each player that is active, and then moves
    /// to the next floor.
    /// </summary>
    private void WarpToNextFloor()
    {
        Dismiss();

        // Keep current health and super for the next floor
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy) {
            // Values are copied into GameCoordinator only for players that exist and are active.
            // Otherwise the saved fields keep whatever they held before.
            GameCoordinator.Instance.savedPlayer1Health = GameCoordinator.Instance.player1.GetComponent<PlayerHealth>().currentHealth;
            GameCoordinator.Instance.savedPlayer1Super = GameCoordinator.Instance.player1.GetComponent<PlayerSuper>().superCountdown;
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy) {
            GameCoordinator.Instance.savedPlayer2Health = GameCoordinator.Instance.player2.GetComponent<PlayerHealth>().currentHealth;
            GameCoordinator.Instance.savedPlayer2Super = GameCoordinator.Instance.player2.GetComponent<PlayerSuper>().superCountdown;
        }

        // No save because it was already done upon entering the tower
        GameCoordinator.Instance.GoToNextFloor(false);
        PlayerInputManager.Instance.ResetInteractables();
    }

    /// <summary>
    /// Runs each time the pooled menu is spawned. It defaults the highlight to upgrade on the first
    /// showing and always opens in menu mode.
    /// </summary>
    private void OnSpawned()
    {
        EventSystem.current.SetSelectedGameObject(null);

        if (lastButtonClicked == null) {
            lastButtonClicked = upgradeButton;
        }
        ShowMenuChoices();
    }

    private void ShowConfirmationChoices()
    {
        // The selection is cleared before the buttons are hidden so that no hidden button keeps
        // focus. The crystal total shown is the value at the moment confirmation opens.
        EventSystem.current.SetSelectedGameObject(null);
        upgradeButton.gameObject.SetActive(false);
        talkButton.gameObject.SetActive(false);
        warpButton.gameObject.SetActive(false);
        exitMenuButton.gameObject.SetActive(false);
        hintButton.gameObject.SetActive(false);

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
        crystalContainer.gameObject.SetActive(true);
        crystalText.text = CurrencyContainer.Instance.totalCrystalCount.ToString();

        yesButton.GetComponent<MenuButton>().InitialSelect();
    }

    private void ShowMenuChoices()
    {
        upgradeButton.gameObject.SetActive(true);
        talkButton.gameObject.SetActive(true);
        // Warp is only offered when the current floor is below the furthest floor reached.
        warpButton.gameObject.SetActive(GameCoordinator.Instance.currentFloor < GameCoordinator.Instance.furthestFloorReached);
        exitMenuButton.gameObject.SetActive(true);
        hintButton.gameObject.SetActive(true);

        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        crystalContainer.gameObject.SetActive(false);

        // Selection happens after the buttons above have been activated, following a short
        // realtime wait in HighlightLastButtonClicked.
        StartCoroutine(HighlightLastButtonClicked());
    }

    public void SetTopRightPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        // The box is anchored to the top centre. A positive x offset moves it right of centre, and
        // a negative y offset moves it down from the top.
        container.anchoredPosition = new Vector2(distanceFromEdge.x, -distanceFromEdge.y);
    }

    public void SetBottomRightPosition()
    {
        container.anchorMin = new Vector2(0.5f, 0);
        container.anchorMax = new Vector2(0.5f, 0);
        container.anchoredPosition = new Vector2(distanceFromEdge.x, distanceFromEdge.y);
    }

    public void SetTopLeftPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        container.anchoredPosition = new Vector2(-distanceFromEdge.x, -distanceFromEdge.y);
    }

    public void SetBottomLeftPosition()
    {
        container.anchorMin = new Vector2(0.5f, 0);
        container.anchorMax = new Vector2(0.5f, 0);
        container.anchoredPosition = new Vector2(-distanceFromEdge.x, distanceFromEdge.y);
    }

    public void Dismiss()
    {
        // Passing false tells DialogCoordinator to close the choices without opening the perk
        // menu. DismissAndShowPerkMenu passes true.
        DialogCoordinator.Instance.DismissDialogChoices(false);
    }

    private void DismissAndShowPerkMenu()
    {
        DialogCoordinator.Instance.DismissDialogChoices(true);
    }

    public void CancelPressed() {
        MenuPresenter.Instance.PlayMenuBack();
        lastButtonClicked = upgradeButton;
        Dismiss();
    }


    public void CancelFromConfirmationPressed()
    {
        MenuPresenter.Instance.PlayMenuBack();
        // The recorded button is left unchanged, so the button that opened confirmation is
        // highlighted again.
        ShowMenuChoices();
        DialogCoordinator.Instance.ShowLastDialog();
    }

    private IEnumerator HighlightLastButtonClicked()
    {
        yield return new WaitForSecondsRealtime(0.01f);
        lastButtonClicked.GetComponent<MenuButton>().InitialSelect();
    }
}
