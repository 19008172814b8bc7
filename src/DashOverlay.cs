/*
 * Shows a dash tutorial that freezes the game. On spawn it sets Time.timeScale to zero, pauses
 * both active players and records that the overlay has been shown. After one real second, the
 * tracked player can dismiss it only by pressing Dash while holding a movement direction.
 * Dismissing unpauses the players, starts their dash and restores normal time. SetRightPosition or
 * SetLeftPosition place the panel and choose keyboard or controller hints.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class DashOverlay : GameMenu {
    [SerializeField]
    private RectTransform container;

    [SerializeField]
    private Text keyboardDashText;

    [SerializeField]
    private Text keyboardMovementText;

    [SerializeField]
    private Image controllerDashImage;

    [SerializeField]
    private Image controllerMovementImage;

    /// <summary>
    /// False for the first real second after spawn; until then Update ignores all input.
    /// </summary>
    private bool isDismissable;

    private int player;

    [SerializeField]
    private Vector2 distanceFromEdge = new Vector2(170f, 120f);

    private void OnSpawned() {
        isDismissable = false;
        Time.timeScale = 0f;

        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy) {
            GameCoordinator.Instance.player1.GamePaused();
        }

        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy) {
            GameCoordinator.Instance.player2.GamePaused();
        }

        // Sets the coordinator flag and saves it with Easy Save under HasShownDashOverlay, only
        // the first time the overlay is shown.
        if (!GameCoordinator.Instance.hasShownDashOverlay) {
            GameCoordinator.Instance.hasShownDashOverlay = true;
            ES3.Save<bool>("HasShownDashOverlay", true);
        }

        StartCoroutine(WaitBeforeDismissable());
    }

    private void Update() {
        if (isDismissable) {
            CheckForPlayerDash();
        }
    }

    private void CheckForPlayerDash() {
        Player p = ReInput.players.GetPlayer(player);

        float x = p.GetAxis("Move Horizontal");
        float y = p.GetAxis("Move Vertical");

        Vector2 dir = new Vector2(x, y);
        // Normalizing leaves a zero vector at zero, so any non-zero stick or key input passes the
        // check below.
        dir = dir.normalized;

        // Dash is only accepted while a direction is held.
        if (dir == Vector2.zero) {
            return;
        }

        if (p.GetButtonDown("Dash")) {
            CancelPressed();
        }
    }

    public void CancelPressed() {
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy) {
            GameCoordinator.Instance.player1.GameUnpaused();
            GameCoordinator.Instance.player1.StartDash();
        }

        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy) {
            GameCoordinator.Instance.player2.GameUnpaused();
            GameCoordinator.Instance.player2.StartDash();
        }

        Time.timeScale = 1f;
        MenuPresenter.Instance.PlayMenuBack();
        MenuPresenter.Instance.DestroyMenu(this);
    }

    private IEnumerator WaitBeforeDismissable() {
        // Uses a realtime wait because Time.timeScale is zero while the overlay is open.
        yield return new WaitForSecondsRealtime(1f);
        isDismissable = true;
    }

    /// <summary>
    /// Anchors the panel to the top centre and offsets it by distanceFromEdge. With the default
    /// (170, 120), it sits 170 right of centre and 120 below the top edge.
    /// </summary>
    public void SetRightPosition() {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        container.anchoredPosition = new Vector2(distanceFromEdge.x, -distanceFromEdge.y);

        SetPlayer(0);
    }

    public void SetLeftPosition() {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        // Mirrors SetRightPosition; the default puts the panel 170 left of centre.
        container.anchoredPosition = new Vector2(-distanceFromEdge.x, -distanceFromEdge.y);

        SetPlayer(0);
    }

    /// <summary>
    /// Shows the keyboard text hints if the player has a keyboard assigned, otherwise the
    /// controller images.
    /// </summary>
    private void SetPlayer(int playerId) {
        player = playerId;

        if (ReInput.players.GetPlayer(playerId).controllers.hasKeyboard) {
            keyboardDashText.gameObject.SetActive(true);
            keyboardMovementText.gameObject.SetActive(true);

            controllerDashImage.gameObject.SetActive(false);
            controllerMovementImage.gameObject.SetActive(false);
        } else {
            keyboardDashText.gameObject.SetActive(false);
            keyboardMovementText.gameObject.SetActive(false);

            controllerDashImage.gameObject.SetActive(true);
            controllerMovementImage.gameObject.SetActive(true);
        }
    }
}
