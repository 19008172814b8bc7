/*
 * Overlay with begin text, controller status and a countdown; the countdown starts hidden on every
 * spawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class TempOverlay : GameMenu
{
    public Image beginTextBackground;
    public Text player1ControllerStatus;
    public Text player2ControllerStatus;
    public Text countdownText;

    void OnSpawned() {
        countdownText.gameObject.SetActive(false);
    }
}
