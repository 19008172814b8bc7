/*
 * Animates four screen-edge letterbox bars. PresentBarsForDuration records each bar's current size
 * and a size change, Update grows the bars linearly over changeTime, and after duration seconds
 * ResetToZero shrinks them back to zero over the same time. The top and bottom bars change height
 * (sizeDelta.y), while the left and right bars change width (sizeDelta.x). DonePresenting clears
 * inProgress once the shrink has had time to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CinematicBars : MonoBehaviour
{
    [SerializeField]
    private Image topBar;
    [SerializeField]
    private Image bottomBar;
    [SerializeField]
    private Image leftBar;
    [SerializeField]
    private Image rightBar;

    /// <summary>
    /// Cleared by DonePresenting once the bars have shrunk back.
    /// </summary>
    [HideInInspector]
    public bool inProgress = false;

    /// <summary>
    /// Update animates only while this is set. The start sizes and changes below are shared by the
    /// grow phase and the shrink phase.
    /// </summary>
    private bool shouldChangeSize = false;
    private float currentChangeSizeTime = 0f;
    private float changeInTopSize;
    private float changeInBottomSize;
    private float changeInLeftSize;
    private float changeInRightSize;
    private float startingTopSize;
    private float startingBottomSize;
    private float startingLeftSize;
    private float startingRightSize;

    private float changeSizeTime = 0.5f;

    /// <summary>
    /// The size arguments are added to the bars' current sizes rather than set as absolute sizes.
    /// duration is counted in scaled time from this call, so it includes the grow time.
    /// </summary>
    public void PresentBarsForDuration(float duration, float topSize, float bottomSize, float leftSize, float rightSize, float changeTime = 0.5f) {
        changeInTopSize = topSize;
        changeInBottomSize = bottomSize;
        changeInLeftSize = leftSize;
        changeInRightSize = rightSize;
        startingTopSize = topBar.rectTransform.sizeDelta.y;
        startingBottomSize = bottomBar.rectTransform.sizeDelta.y;
        startingLeftSize = leftBar.rectTransform.sizeDelta.x;
        startingRightSize = rightBar.rectTransform.sizeDelta.x;
        changeSizeTime = changeTime;
        currentChangeSizeTime = 0f;
        shouldChangeSize = true;

        StartCoroutine(ResetToZero(duration));
    }

    private void Update() {
        // Example: topSize 100, changeTime 0.5 and a top bar starting at 0 give a top bar 50 high
        // after 0.25 seconds of frames.
        if (shouldChangeSize) {
            // Once the elapsed time passes changeSizeTime, the bars are set to exactly start plus
            // change, since the per-frame steps rarely land on the end value.
            if (currentChangeSizeTime > changeSizeTime) {
                shouldChangeSize = false;
                topBar.rectTransform.sizeDelta = new Vector2(topBar.rectTransform.sizeDelta.x, startingTopSize + changeInTopSize);
                bottomBar.rectTransform.sizeDelta = new Vector2(bottomBar.rectTransform.sizeDelta.x, startingBottomSize + changeInBottomSize);
                leftBar.rectTransform.sizeDelta = new Vector2(startingLeftSize + changeInLeftSize, leftBar.rectTransform.sizeDelta.y);
                rightBar.rectTransform.sizeDelta = new Vector2(startingRightSize + changeInRightSize, rightBar.rectTransform.sizeDelta.y);
            } else {
                topBar.rectTransform.sizeDelta = new Vector2(topBar.rectTransform.sizeDelta.x, startingTopSize + (changeInTopSize * (currentChangeSizeTime / changeSizeTime)));
                bottomBar.rectTransform.sizeDelta = new Vector2(bottomBar.rectTransform.sizeDelta.x, startingBottomSize + (changeInBottomSize * (currentChangeSizeTime / changeSizeTime)));
                leftBar.rectTransform.sizeDelta = new Vector2(startingLeftSize + (changeInLeftSize * (currentChangeSizeTime / changeSizeTime)), leftBar.rectTransform.sizeDelta.y);
                rightBar.rectTransform.sizeDelta = new Vector2(startingRightSize + (changeInRightSize * (currentChangeSizeTime / changeSizeTime)), rightBar.rectTransform.sizeDelta.y);
                // Advanced after the sizes are applied, so the first frame shows the start size.
                // Time.deltaTime is scaled, so the bars stop moving while Time.timeScale is zero.
                currentChangeSizeTime += Time.deltaTime;
            }
        }
    }

    private IEnumerator ResetToZero(float duration) {
        yield return new WaitForSeconds(duration);

        // Each change is the negative of the bar's current size, so the same Update interpolation
        // ends every bar at zero.
        changeInTopSize = -topBar.rectTransform.sizeDelta.y;
        changeInBottomSize = -bottomBar.rectTransform.sizeDelta.y;
        changeInLeftSize = -leftBar.rectTransform.sizeDelta.x;
        changeInRightSize = -rightBar.rectTransform.sizeDelta.x;
        startingTopSize = topBar.rectTransform.sizeDelta.y;
        startingBottomSize = bottomBar.rectTransform.sizeDelta.y;
        startingLeftSize = leftBar.rectTransform.sizeDelta.x;
        startingRightSize = rightBar.rectTransform.sizeDelta.x;
        currentChangeSizeTime = 0f;
        shouldChangeSize = true;

        StartCoroutine(DonePresenting());
    }

    private IEnumerator DonePresenting() {
        // Waits the same changeSizeTime that the shrink uses, in scaled time.
        yield return new WaitForSeconds(changeSizeTime);
        inProgress = false;
    }
}
