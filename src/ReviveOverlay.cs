/*
 * Shows a revive overlay placed on the left or right and keeps the game frozen until the chosen
 * player resumes. Spawning sets Time.timeScale to 0, pauses each active player and saves that the
 * overlay has been shown. After one real-time second, a UISubmit press from that player calls
 * CancelPressed, which unpauses everyone. SetLeftPosition and SetRightPosition pick player 0 or 1
 * and the matching prompt image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class ReviveOverlay : GameMenu
{
    /// <summary>
    /// With the default offset, left sits at (-170, -120) and right at (170, -120) from the
    /// parent's top centre.
    /// </summary>
    [SerializeField] private Vector2 distanceFromEdge = new Vector2(170, 120);
    [SerializeField] private RectTransform container;
    [SerializeField] private Image controllerResumeImage;
    [SerializeField] private Image kbmResumeImage;
    private bool isDismissable;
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

        // Set and saved only on the first spawn while the flag is still false.
        if (!GameCoordinator.Instance.hasShownReviveOverlay)
        {
            GameCoordinator.Instance.hasShownReviveOverlay = true;
            ES3.Save("HasShownReviveOverlay", true);
        }

        StartCoroutine(WaitBeforeDismissable());
    }

    private void Update()
    {
        if (isDismissable)
        {
            CheckForPlayerResume();
        }
    }

    private void CheckForPlayerResume()
    {
        // Only the player chosen by SetPlayer can dismiss the overlay; other players' presses are
        // ignored. If neither position method was called, this is player 0.
        Player currentPlayer = ReInput.players.GetPlayer(player);
        if (currentPlayer.GetButtonDown("UISubmit"))
        {
            CancelPressed();
        }
    }

    public void CancelPressed()
    {

        // Each player is unpaused only if present and active in the hierarchy, matching the checks
        // made when pausing.
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GameUnpaused();
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GameUnpaused();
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

        // Shows the keyboard-and-mouse image when the player has a keyboard, otherwise the
        // controller image.
        if (ReInput.players.GetPlayer(playerId).controllers.hasKeyboard)
        {
            kbmResumeImage.gameObject.SetActive(true);
            controllerResumeImage.gameObject.SetActive(false);
        }
        else
        {
            kbmResumeImage.gameObject.SetActive(false);
            controllerResumeImage.gameObject.SetActive(true);
        }
    }
}
