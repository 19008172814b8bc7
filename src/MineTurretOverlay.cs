/*
 * Shows a mine-turret prompt that freezes the game until the tracked player presses the Ability
 * button. On spawn it sets timeScale to 0, pauses each active player, saves the shown flag once,
 * and starts a one-second real-time delay before input is read. Dismissal unpauses each active
 * player, makes each one lay a turret, restores timeScale to 1 and returns the overlay to the menu
 * pool. SetRightPosition or SetLeftPosition places the prompt and chooses the keyboard or
 * controller button image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using yaSingleton;

public class MineTurretOverlay : GameMenu
{
    [SerializeField] RectTransform container;
    [SerializeField] Image mouseMineTurretButtonImage;
    [SerializeField] Image controllerMineTurretButtonImage;
    [SerializeField] Vector2 distanceFromEdge = new Vector2(170.0f, 120.0f);
    /// <summary>
    /// Reset on every spawn because pooled instances are reused; Update reads no input until the
    /// delay sets it.
    /// </summary>
    bool isDismissable;
    /// <summary>
    /// Rewired player id read by CheckForAnyButton; it is assigned only through SetPlayer.
    /// </summary>
    int player;

    void OnSpawned()
    {
        isDismissable = false;

        Time.timeScale = 0.0f;

        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GamePaused();
        }

        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GamePaused();
        }

        // The flag and its saved copy are written only the first time the overlay appears.
        if (!GameCoordinator.Instance.hasShownMineTurretOverlay)
        {
            GameCoordinator.Instance.hasShownMineTurretOverlay = true;
            ES3.Save("HasShownMineTurretOverlay", true);
        }

        StartCoroutine(WaitBeforeDismissable());
    }

    void Update()
    {
        if (isDismissable)
        {
            CheckForAnyButton();
        }
    }

    void CheckForAnyButton()
    {
        Player p = ReInput.players.GetPlayer(player);
        if (p.GetButtonDown("Ability"))
        {
            CancelPressed();
        }
    }

    public void CancelPressed()
    {
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GameUnpaused();
            GameCoordinator.Instance.player1.LayTurret();
        }

        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GameUnpaused();
            GameCoordinator.Instance.player2.LayTurret();
        }

        Time.timeScale = 1.0f;

        MenuPresenter.Instance.PlayMenuBack();

        MenuPresenter.Instance.DestroyMenu(this);
    }

    IEnumerator WaitBeforeDismissable()
    {
        // A real-time wait is needed because timeScale is 0 here, and a scaled WaitForSeconds
        // would never finish.
        yield return new WaitForSecondsRealtime(1.0f);
        isDismissable = true;
    }

    public void SetRightPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        // With the default distanceFromEdge of (170, 120), the container sits 170 right of and 120
        // below the top-centre anchor; SetLeftPosition mirrors x to -170.
        container.anchoredPosition = new Vector2(distanceFromEdge.x, -distanceFromEdge.y);

        SetPlayer(0);
    }

    public void SetLeftPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        container.anchoredPosition = new Vector2(-distanceFromEdge.x, -distanceFromEdge.y);

        SetPlayer(0);
    }

    void SetPlayer(int playerId)
    {
        player = playerId;

        //check that the player was using a keyboard, otherwise assume they were using a controller
        if (ReInput.players.GetPlayer(playerId).controllers.hasKeyboard)
        {
            mouseMineTurretButtonImage.gameObject.SetActive(true);
            controllerMineTurretButtonImage.gameObject.SetActive(false);
        }
        else
        {
            mouseMineTurretButtonImage.gameObject.SetActive(false);
            controllerMineTurretButtonImage.gameObject.SetActive(true);
        }
    }
}
