/*
 * Shows a one-player tutorial overlay for the Super and Heal buttons while the game is frozen. On
 * spawn it sets Time.timeScale to 0, pauses each active player and saves that the overlay has been
 * shown. After one real-time second, the chosen player's Super or Heal press dismisses it, which
 * unpauses the players and clears their tutorial flags. SetLeftPosition or SetRightPosition places
 * the panel and chooses player 0 or 1, which also decides whether keyboard text or controller
 * images are shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class PowerOverlay : GameMenu
{
    /// <summary>
    /// Offset from the top centre of the parent: (170, 120) puts the panel at (-170, -120) on the
    /// left or at (170, -120) on the right.
    /// </summary>
    [SerializeField] private Vector2 distanceFromEdge = new Vector2(170, 120);
    [SerializeField] private RectTransform container;
    // keyboard text
    [SerializeField] private Text keyboardSuperButtonText;
    [SerializeField] private Text keyboardHealButtonText;
    // controller images
    [SerializeField] private Image controllerSuperButtonImage;
    [SerializeField] private Image controllerHealButtonImage;
    private bool isDismissable;
    /// <summary>
    /// Rewired player id read by CheckForAnyButton; it stays 0 unless SetRightPosition runs.
    /// </summary>
    private int player;

    private void OnSpawned()
    {
        isDismissable = false;
        Time.timeScale = 0;
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GamePaused();
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GamePaused();
        }

        // The flag is written to GameCoordinator and saved only the first time, so later spawns
        // skip the save.
        if (!GameCoordinator.Instance.hasShownPowerOverlay)
        {
            GameCoordinator.Instance.hasShownPowerOverlay = true;
            ES3.Save("HasShownPowerOverlay", true);
        }

        // The one-second delay uses real time, because Time.timeScale was just set to 0, and keeps
        // the overlay from being dismissed during its first second.
        StartCoroutine(WaitBeforeDismissable());
    }

    private void Update()
    {
        if (isDismissable)
        {
            CheckForAnyButton();
        }
    }

    private void CheckForAnyButton()
    {
        Player currentPlayer = ReInput.players.GetPlayer(player);
        if (currentPlayer.GetButtonDown("Super") || currentPlayer.GetButtonDown("Heal"))
        {
            CancelPressed();
        }
    }

    public void CancelPressed()
    {
        // Both players' tutorial flags are cleared here, though SetPlayer sets only one of them.
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GameUnpaused();
            GameCoordinator.Instance.player1.isDoingPowerTutorial = false;
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GameUnpaused();
            GameCoordinator.Instance.player2.isDoingPowerTutorial = false;
        }
        Time.timeScale = 1;

        MenuPresenter.Instance.PlayMenuBack();
        MenuPresenter.Instance.DestroyMenu(this);
    }

    private IEnumerator WaitBeforeDismissable()
    {
        yield return new WaitForSecondsRealtime(1f);
        isDismissable = true;
    }

    public void SetRightPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        container.anchoredPosition = new Vector2(distanceFromEdge.x, -distanceFromEdge.y);

        SetPlayer(1);
    }

    public void SetLeftPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        container.anchoredPosition = new Vector2(-distanceFromEdge.x, -distanceFromEdge.y);

        SetPlayer(0);
    }

    private void SetPlayer(int playerId)
    {
        player = playerId;

        if (player == 0)
		{
            if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
            {
                GameCoordinator.Instance.player1.isDoingPowerTutorial = true;
            }
		} else
		{
            if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
            {
                GameCoordinator.Instance.player2.isDoingPowerTutorial = true;
            }
        }

        // Keyboard labels and controller images are mutually exclusive, picked by whether the
        // chosen player has a keyboard assigned.
        if (ReInput.players.GetPlayer(playerId).controllers.hasKeyboard)
        {
            keyboardSuperButtonText.gameObject.SetActive(true);
            keyboardHealButtonText.gameObject.SetActive(true);
            controllerSuperButtonImage.gameObject.SetActive(false);
            controllerHealButtonImage.gameObject.SetActive(false);
        } else
        {
            keyboardSuperButtonText.gameObject.SetActive(false);
            keyboardHealButtonText.gameObject.SetActive(false);
            controllerSuperButtonImage.gameObject.SetActive(true);
            controllerHealButtonImage.gameObject.SetActive(true);
        }
    }
}
