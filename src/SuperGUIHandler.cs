/*
 * Drives the two power bars: each update call sets a bar's fill, starts an endless flash when the
 * bar reaches full, and stops it when the bar drops to empty. Each side keeps its running flash in
 * a Coroutine field, which doubles as the "is flashing" flag. That field is cleared on spawn,
 * since despawning stops every coroutine. The fill sprite is captured once in Awake so every stop
 * can restore it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using UnityEngine.UI;

public class SuperGUIHandler : MonoBehaviour
{
    public Image leftSuperBar;
    public Image leftSuperBarEmpty;
    public Image rightSuperBar;
    public Image rightSuperBarEmpty;

    [SerializeField]
    Sprite flashingSprite;

    Sprite fillSprite;

    Coroutine leftFlashCoroutine;
    Coroutine rightFlashCoroutine;

    private void Awake() {
        fillSprite = leftSuperBar.sprite;
    }

    /// <summary>
    /// Fill amounts reset only on floor 0, so a charged bar keeps its charge into the next floor
    /// while still starting hidden.
    /// </summary>
    void OnSpawned() {
        leftSuperBar.enabled = false;
        rightSuperBar.enabled = false;
        leftSuperBarEmpty.enabled = false;
        rightSuperBarEmpty.enabled = false;
        leftFlashCoroutine = null;
        rightFlashCoroutine = null;

        //If this is the first floor, reset the level bars
        if (GameCoordinator.Instance.currentFloor == 0) {
            leftSuperBar.fillAmount = 0;
            rightSuperBar.fillAmount = 0;
        }

        leftSuperBar.sprite = fillSprite;
        rightSuperBar.sprite = fillSprite;
    }

    void OnDespawned() {
        StopAllCoroutines(); //Just making sure that everything stops
    }

    public void EnableLeftSuperBar() {
        leftSuperBar.enabled = true;
        leftSuperBarEmpty.enabled = true;
        GameCoordinator.Instance.player1.GetComponent<PlayerSuper>().UpdateForCurrentFloor(0);
    }

    public void EnableRightSuperBar() {
        rightSuperBar.enabled = true;
        rightSuperBarEmpty.enabled = true;
        GameCoordinator.Instance.player2.GetComponent<PlayerSuper>().UpdateForCurrentFloor(1);
    }

    public void UpdateLeftSuperBar(float percentage) {
        leftSuperBar.fillAmount = percentage;
        // The null check keeps repeated full updates from stacking flashes; the power overlay
        // opens beside the left bar while hasShownPowerOverlay is false.
        if (percentage >= 1 && leftFlashCoroutine == null) {
            leftFlashCoroutine = StartCoroutine(FlashLeftBar());
            if (!GameCoordinator.Instance.hasShownPowerOverlay) {
                MenuPresenter.Instance.OpenPowerOverlay().SetLeftPosition();
            }
        } else if (percentage < Mathf.Epsilon && leftFlashCoroutine != null) {
            StopCoroutine(leftFlashCoroutine);
            leftFlashCoroutine = null;
            leftSuperBar.sprite = fillSprite;
        }
    }

    public void UpdateRightSuperBar(float percentage) {
        rightSuperBar.fillAmount = percentage;
        if (percentage >= 1 && rightFlashCoroutine == null) {
            rightFlashCoroutine = StartCoroutine(FlashRightBar());
            if (!GameCoordinator.Instance.hasShownPowerOverlay) {
                MenuPresenter.Instance.OpenPowerOverlay().SetRightPosition();
            }
        } else if (percentage < Mathf.Epsilon && rightFlashCoroutine != null) {
            StopCoroutine(rightFlashCoroutine);
            rightFlashCoroutine = null;
            rightSuperBar.sprite = fillSprite;
        }
    }

    IEnumerator FlashLeftBar() {
        leftSuperBar.sprite = flashingSprite;
        // Realtime waits keep the 0.2 s flash cycle going while the time scale is 0.
        yield return new WaitForSecondsRealtime(0.1f);
        leftSuperBar.sprite = fillSprite;
        yield return new WaitForSecondsRealtime(0.1f);
        // Each pass starts its successor and stores the new handle, so StopCoroutine in the update
        // method always hits the live loop.
        leftFlashCoroutine = StartCoroutine(FlashLeftBar());
    }

    IEnumerator FlashRightBar() {
        rightSuperBar.sprite = flashingSprite;
        yield return new WaitForSecondsRealtime(0.1f);
        rightSuperBar.sprite = fillSprite;
        yield return new WaitForSecondsRealtime(0.1f);
        rightFlashCoroutine = StartCoroutine(FlashRightBar());
    }
}
