/*
 * Fades a black sprite from opaque to transparent over fadeOutDuration, then destroys itself. At
 * the end of the fade, and only the first time, it pauses the game, opens the start overlay and
 * saves that the overlay has been shown.
 */
using UnityEngine;

public class FadeOutOpening : MonoBehaviour
{
    [SerializeField]
    private float fadeOutDuration = 2;

    private SpriteRenderer spriteRenderer;
    private float fadeOutCurrentTime;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Uses scaled time, so the fade halts while the time scale is 0.
        fadeOutCurrentTime += Time.deltaTime;
        if (fadeOutCurrentTime >= fadeOutDuration) {
            spriteRenderer.color = new Color(0f, 0f, 0f, 0f);

            // Show start overlay
            if (!GameCoordinator.Instance.hasShownStartOverlay) {
                // Pause game
                Time.timeScale = 0f;
                if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy) {
                    GameCoordinator.Instance.player1.GamePaused();
                }
                if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy) {
                    GameCoordinator.Instance.player2.GamePaused();
                }

                MenuPresenter.Instance.OpenStartOverlay();

                GameCoordinator.Instance.hasShownStartOverlay = true;
                // The flag is saved with Easy Save under its key as well as set on the
                // coordinator. The save-data flag is also written on first use.
                ES3.Save<bool>("HasShownStartOverlay", true);

                if (!GameCoordinator.Instance.hasSaveData) {
                    ES3.Save<bool>("HasSaveData", true);
                    GameCoordinator.Instance.hasSaveData = true;
                }
            }

            // Destroy
            Destroy(gameObject);
        }
        else {
            // Alpha falls linearly. With a duration of 2, alpha is 0.75 at 0.5 s and 0 at 2 s.
            spriteRenderer.color = new Color(0f, 0f, 0f, 1f - (fadeOutCurrentTime / fadeOutDuration));
        }
    }
}
