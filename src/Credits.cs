/*
 * Plays looping credits music, waits, and then scrolls the credits container upward to a set
 * height. There it either opens the game over menu or loads the main menu scene. When no game has
 * been started, the music fades out as the end draws near.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class Credits : MonoBehaviour {
    [Header("Test")]
    [SerializeField]
    private bool testGameOver;

    [Header("Music")]
    [SerializeField]
    private AudioClip creditsMusic;

    [SerializeField]
    private float creditsMusicVolume;

    [Header("Text")]
    [SerializeField]
    private RectTransform creditsContainer;

    [SerializeField]
    private float scrollSpeed = 10f;

    [SerializeField]
    private float timeToWaitBeforeStarting = 3f;

    private AudioSource audioSource;

    private bool shouldScroll;
    private bool fadingCreditsMusic;

    private bool gameOverMenuOpened;

    private void Awake() {
        audioSource = GetComponent<AudioSource>();
    }

    private void Start() {
        audioSource.clip = creditsMusic;
        audioSource.loop = true;
        audioSource.volume = creditsMusicVolume;
        audioSource.Play();

        shouldScroll = false;
        fadingCreditsMusic = false;

        StartCoroutine(WaitAndStartScroll());
    }

    private void Update() {
        if (shouldScroll) {
            // Holding any button on any controller scrolls ten times faster. For example,
            // scrollSpeed 10 moves 10 units per real second, or 100 while a button is held.
            float speedToUse = scrollSpeed;

            if (ReInput.controllers.GetAnyButton()) {
                speedToUse = scrollSpeed * 10;
            }

            creditsContainer.anchoredPosition = new Vector2(creditsContainer.anchoredPosition.x, creditsContainer.anchoredPosition.y + Time.unscaledDeltaTime * speedToUse);
        }

        // Fading starts at y -500, 200 units before the end check at -300, and only when the
        // credits were reached with no game started.
        if (creditsContainer.anchoredPosition.y >= -500f && !PlayerInputManager.Instance.gameStarted && !fadingCreditsMusic) {
            StartCoroutine(FadeCreditsMusic());
            fadingCreditsMusic = true;
        }

        if (creditsContainer.anchoredPosition.y >= -300f && !gameOverMenuOpened) {
            // testGameOver forces the game over path, and gameOverMenuOpened keeps that menu from
            // opening more than once.
            if (PlayerInputManager.Instance.gameStarted || testGameOver) {
                if (!gameOverMenuOpened) {
                    MenuPresenter.Instance.OpenGameOverMenu();
                    gameOverMenuOpened = true;
                }
            } else {
                MenuPresenter.Instance.LoadMainMenuScene();
            }
            shouldScroll = false;
        }
    }

    private IEnumerator WaitAndStartScroll() {
        yield return new WaitForSecondsRealtime(timeToWaitBeforeStarting);
        shouldScroll = true;
    }

    private IEnumerator FadeCreditsMusic() {
        while (shouldScroll) {
            // Volume drops by 1/12 per scaled second, so a volume of 1 would take 12 seconds to
            // reach silence. The loop ends when scrolling stops.
            audioSource.volume -= Time.deltaTime / 12;
            yield return null;
        }
    }
}
