/*
 * Runs the boss room's intro and its exit. On Start it shows cinematic bars after a delay, pauses
 * every active player and moves each one up, and after introDuration unpauses them. The bar time
 * is shortened by the delay, so the bars and the pause end together. Other code calls CutMusic to
 * fade the music after a real-time wait, and BossDead to open the floor exit after a given wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using yaSingleton;

public class FloorBossBehavior : MonoBehaviour
{
    [SerializeField] private Collider2D floorTransitionCollider;
    [SerializeField] private Collider2D[] turnOffColliders;

    [field: SerializeField] private float leftBarSize;
    [field: SerializeField] private float rightBarSize;

    [field: SerializeField] private float delayBeforeShowingBars;

    public float introDuration = 5f;

    [field: SerializeField] private float musicFadeWaitTime = 1f;
    [field: SerializeField] private float musicFadeDuration = 3f;

    [Header("Cinematic Bars")]
    [SerializeField] private float topBarSize = 40f;
    [SerializeField] private float bottomBarSize = 40f;
    [SerializeField] private float barChangeDuration = 0.5f;
    [SerializeField] private float moveUpAmount = 4f;
    
    public float deathDuration = 8f;

    #region Unity standard methods

    private void Start()
    {
        // for cinematic bars
        GUIContainer.Instance.BlackBars.inProgress = true;
        StartCoroutine(ShowBars());

        // A player counts only if the reference is set and its object is active in the hierarchy.
        // RestoreControls repeats the same test, so a player that goes inactive during the intro
        // is not unpaused.
        if (Singleton<GameCoordinator>.Instance.player1 && Singleton<GameCoordinator>.Instance.player1.gameObject.activeInHierarchy)
        {
            Singleton<GameCoordinator>.Instance.player1.GamePaused();
            Singleton<GameCoordinator>.Instance.player1.MoveUp(moveUpAmount);
        }

        if (Singleton<GameCoordinator>.Instance.player2 && Singleton<GameCoordinator>.Instance.player2.gameObject.activeInHierarchy)
        {
            Singleton<GameCoordinator>.Instance.player2.GamePaused();
            Singleton<GameCoordinator>.Instance.player2.MoveUp(moveUpAmount);
        }

        StartCoroutine(RestoreControls());
    }

    IEnumerator ShowBars()
    {
        yield return new WaitForSeconds(delayBeforeShowingBars);
        // The bars get what is left of the intro after the delay. With introDuration 5 and
        // delayBeforeShowingBars 1 they show for 4 seconds and finish when RestoreControls runs.
        GUIContainer.Instance.BlackBars.PresentBarsForDuration(introDuration - delayBeforeShowingBars, topBarSize, bottomBarSize, leftBarSize, rightBarSize, barChangeDuration);
    }

    IEnumerator RestoreControls()
    {
        yield return new WaitForSeconds(introDuration);
        if (Singleton<GameCoordinator>.Instance.player1 && Singleton<GameCoordinator>.Instance.player1.gameObject.activeInHierarchy)
        {
            Singleton<GameCoordinator>.Instance.player1.GameUnpaused();
        }

        if (Singleton<GameCoordinator>.Instance.player2 && Singleton<GameCoordinator>.Instance.player2.gameObject.activeInHierarchy)
        {
            Singleton<GameCoordinator>.Instance.player2.GameUnpaused();
        }
    }




    #endregion

    #region Public functions

    public void CutMusic()
    {
        StartCoroutine(FadeMusic());
    }

    public void BossDead(float waitTime)
    {
        StartCoroutine(EnableFloorExit(waitTime));
    }
    
    IEnumerator EnableFloorExit(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // The transition collider is optional, but every entry of turnOffColliders must carry a
        // RemoveableCollider, because the GetComponent result is used without a check.
        if (floorTransitionCollider)
        {
            floorTransitionCollider.gameObject.SetActive(true);
        }

        foreach (Collider2D col in turnOffColliders)
        {
            col.GetComponent<RemoveableCollider>().ToggleOpen(true);
        }
    }

    IEnumerator FadeMusic()
    {
        // This is a real-time wait, so Time.timeScale does not stretch the delay before the fade.
        yield return new WaitForSecondsRealtime(musicFadeWaitTime);
        AudioHandler.Instance.FadeMusic(musicFadeDuration);
    }
    #endregion
}
