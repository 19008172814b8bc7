/*
 * Types dialogue into a box one character at a time. ShowText loads the name and text with nothing
 * visible and starts ShowDialogue, which reveals characters with punctuation pauses and a typing
 * sound. FinishText jumps straight to the full text instead. Both paths set finishedShowingText
 * and, if continue was requested, start the looping dots animation.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : GameMenu
{
    [HideInInspector]
    public bool finishedShowingText;

    [SerializeField]
    private float distanceFromEdge = 80;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private TextMeshProUGUI dialogueText;
    [SerializeField]
    private TextMeshProUGUI dotDotDotText;
    [SerializeField]
    private RectTransform container;

    // Dialogue audio
    [SerializeField]
    private AudioClip dialogueAudioClip;
    [SerializeField]
    private float dialogueAudioVolume = 1.0f;

    // Text show speed
    [SerializeField]
    private float timePerCharacter = 0.01f;
    [SerializeField]
    private float timePerPeriod = 0.5f;
    [SerializeField]
    private float timePerComma = 0.25f;
    [SerializeField]
    private float timePerQuestionMark = 0.25f;

    // For continue draw ability
    private bool shouldShowContinue;
    private Coroutine continueCoroutine;

    public void ShowText(string name, string dialogue, Color nameColor, bool showContinue)
    {
        finishedShowingText = false;

        // This also stops the dots coroutine from the previous line of dialogue, which is why
        // continueCoroutine is set back to null below.
        StopAllCoroutines();

        dotDotDotText.maxVisibleCharacters = 0;

        nameText.text = name;
        nameText.color = nameColor;
        dialogueText.text = dialogue;
        dialogueText.maxVisibleCharacters = 0;
        StartCoroutine(ShowDialogue());

        shouldShowContinue = showContinue;
        // The old handle refers to a coroutine that was stopped above, so it is cleared to let the
        // dots start again once this text finishes.
        continueCoroutine = null;
    }

    public void FinishText()
    {
        // This also stops the dots when typing had already completed, so they are started again
        // below.
        StopAllCoroutines();

        // The raw string length is at least the number of rendered characters, so every character
        // becomes visible.
        dialogueText.maxVisibleCharacters = dialogueText.text.Length;
        finishedShowingText = true;
        if (shouldShowContinue) {
            continueCoroutine = StartCoroutine(ShowContinue());
        }
    }

    public void SetTopPosition()
    {
        container.anchorMin = new Vector2(0.5f, 1);
        container.anchorMax = new Vector2(0.5f, 1);
        // Keeps the current x position. The y offset is negative because the box is anchored to
        // the top edge and moves down into the screen.
        container.anchoredPosition = new Vector2(container.anchoredPosition.x, -distanceFromEdge);
    }

    public void SetBottomPosition()
    {
        container.anchorMin = new Vector2(0.5f, 0);
        container.anchorMax = new Vector2(0.5f, 0);
        container.anchoredPosition = new Vector2(container.anchoredPosition.x, distanceFromEdge);
    }

    private IEnumerator ShowDialogue()
    {
        // Gives TextMesh Pro a moment to rebuild textInfo for the new string before characterCount
        // and characterInfo are read in the loop.
        yield return new WaitForSecondsRealtime(0.01f);

        // Show one letter at a time
        for (int i = 0; i < dialogueText.textInfo.characterCount; ) {
            dialogueText.maxVisibleCharacters = i + 1;
            // The index is advanced before the checks, so i - 1 always refers to the character
            // that was just revealed.
            ++i;

            float waitTime = timePerCharacter;
            bool shouldPlaySound = true;
            // Periods, question marks and exclamation marks pause longer and stay silent. Commas
            // pause but still play the sound, and spaces are silent at normal speed.
            if (dialogueText.textInfo.characterInfo[i-1].character == '.')
            {
                waitTime = timePerPeriod;
                shouldPlaySound = false;
            }
            else if (dialogueText.textInfo.characterInfo[i-1].character == ',')
            {
                waitTime = timePerComma;
            }
            else if (dialogueText.textInfo.characterInfo[i-1].character == '?')
            {
                waitTime = timePerQuestionMark;
                shouldPlaySound = false;
            }
            else if (dialogueText.textInfo.characterInfo[i-1].character == '!')
            {
                waitTime = timePerPeriod;
                shouldPlaySound = false;
            }
            else if (dialogueText.textInfo.characterInfo[i - 1].character == ' ')
            {
                shouldPlaySound = false;
            }

            // Is last character
            if (i >= dialogueText.textInfo.characterCount)
            {
                // Skips the pause after the final character, so finishedShowingText is set as soon
                // as the last one appears.
                waitTime = 0f;
            }

            if (shouldPlaySound) {
                AudioHandler.Instance.PlayClipAtLocation(dialogueAudioClip, Vector3.zero, dialogueAudioVolume);
            }

            yield return new WaitForSecondsRealtime(waitTime);
        }

        dialogueText.maxVisibleCharacters = dialogueText.text.Length;
        finishedShowingText = true;
        if (shouldShowContinue && continueCoroutine == null) {
            continueCoroutine = StartCoroutine(ShowContinue());
        }
    }

    private IEnumerator ShowContinue()
    {
        int i = 1;
        while (true) {
            // Shows 1, 2, 3 and then 0 dots, repeating every 0.5 s. The counter wraps from 4 to 0,
            // so the next pass shows no dots before starting over at 1.
            dotDotDotText.maxVisibleCharacters = i;
            ++i;
            if (i > 3)
            {
                i = 0;
            }

            yield return new WaitForSecondsRealtime(0.5f);
        }
    }
}
