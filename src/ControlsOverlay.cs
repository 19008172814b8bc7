/*
 * Shows a controls diagram for each player, choosing keyboard or controller art from their Rewired
 * controllers. The overlay returns to the pause menu as soon as an active player presses Fire,
 * UISubmit or UICancel.
 */
using UnityEngine;
using Rewired;

public class ControlsOverlay : GameMenu {
    [SerializeField]
    private GameObject p1Keyboard;

    [SerializeField]
    private GameObject p2Keyboard;

    [SerializeField]
    private GameObject p1Controller;

    [SerializeField]
    private GameObject p2Controller;

    private void OnSpawned() {
        // A player with any keyboard assigned gets the keyboard diagram, even if a controller is
        // also assigned. Player 2's diagrams stay hidden outside two-player mode.
        if (ReInput.players.GetPlayer(0).controllers.hasKeyboard) {
            p1Keyboard.SetActive(true);
            p1Controller.SetActive(false);
        } else {
            p1Controller.SetActive(true);
            p1Keyboard.SetActive(false);
        }

        if (GameCoordinator.Instance.isTwoPlayer) {
            if (ReInput.players.GetPlayer(1).controllers.hasKeyboard) {
                p2Keyboard.SetActive(true);
                p2Controller.SetActive(false);
            } else {
                p2Controller.SetActive(true);
                p2Keyboard.SetActive(false);
            }
        } else {
            p2Keyboard.SetActive(false);
            p2Controller.SetActive(false);
        }
    }

    private void Update() {
        CheckForAnyButton();
    }

    private void CheckForAnyButton() {
        Player p1 = ReInput.players.GetPlayer(0);
        if (p1.GetButtonDown("Fire") || p1.GetButtonDown("UISubmit") || p1.GetButtonDown("UICancel")) {
            CancelPressed();
        } else if (GameCoordinator.Instance.isTwoPlayer) { // Only check for P2 input in two player mode
            Player p2 = ReInput.players.GetPlayer(1);
            if (p2.GetButtonDown("Fire") || p2.GetButtonDown("UISubmit") || p2.GetButtonDown("UICancel")) {
                CancelPressed();
            }
        }
    }

    /// <summary>
    /// Plays the back sound, removes this overlay and reopens the pause menu. It runs at most once
    /// per frame, because player 2 is only checked when player 1 pressed nothing.
    /// </summary>
    public void CancelPressed() {
        MenuPresenter.Instance.PlayMenuBack();
        MenuPresenter.Instance.DestroyMenu(this);
        MenuPresenter.Instance.OpenPauseMenu();
    }
}
