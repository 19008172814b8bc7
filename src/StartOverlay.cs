/*
 * A start overlay that any Fire, UISubmit or UICancel press dismisses, replacing it with the
 * controls overlay.
 */
using UnityEngine;
using Rewired;

public class StartOverlay : GameMenu
{
    private void Update() {
        CheckForSubmitButton();
    }

    void CheckForSubmitButton() {
        Player player1 = ReInput.players.GetPlayer(0);
        if (player1.GetButtonDown("Fire") || player1.GetButtonDown("UISubmit") || player1.GetButtonDown("UICancel")) {
            CancelPressed();
        } else if (GameCoordinator.Instance.isTwoPlayer) {
            Player player2 = ReInput.players.GetPlayer(1);
            if (player2.GetButtonDown("Fire") || player2.GetButtonDown("UISubmit") || player2.GetButtonDown("UICancel")) {
                CancelPressed();
            }
        }
    }

    void CancelPressed() {
        MenuPresenter.Instance.PlayMenuBack();
        MenuPresenter.Instance.DestroyMenu(this);
        MenuPresenter.Instance.OpenControlsOverlay();
    }

}
