/*
 * Runs the in-game pause menu as a main list of choices and a yes/no confirmation step that share
 * one panel and are swapped by toggling which buttons and texts are active. Awake wires every
 * button. The private lastButtonClicked records which choice led to the confirmation step and
 * which button to highlight when the main list is shown again. Restart and quit go through
 * ShowConfirmationChoices, the Yes handler acts on whichever of the two is recorded, and No
 * returns to ShowMenuChoices. Closing restores Time.timeScale to 1, tells each PlayerController
 * the game is unpaused and hands the menu back to MenuPresenter.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using System.Collections;

public class PauseMenu : GameMenu
{
    public Button restartLevelButton;
    public Button quitToMainMenuButton;
    public Button controlsButton;
    public Button optionsButton;

    public Button yesButton;
    public Button noButton;

    public Text pausedText;
    public Text confirmationText;

    /// <summary>
    /// Starts as exitMenuButton and is set back to it after close, restart or quit. Controls and
    /// options leave their own button here, so that button is highlighted when the main list is
    /// next shown.
    /// </summary>
    private Button lastButtonClicked;

    public void CancelPressed()
    {
        Time.timeScale = 1;
        MenuPresenter.Instance.PlayMenuBack();

        // Every PlayerController found in the scene is unpaused, not only the player who opened
        // the menu.
        PlayerController[] playerControllers = FindObjectsOfType<PlayerController>();
        foreach (PlayerController player in playerControllers)
        {
            if (player)
            {
                player.GameUnpaused();
            }
        }

        // This reset also keeps a cancelled restart or quit from being remembered as the next
        // confirmation target.
        lastButtonClicked = exitMenuButton; // so that if you pause again the exit button is highlighted
        MenuPresenter.Instance.SelectionImage.SetActive(false);
        MenuPresenter.Instance.DestroyMenu(this);
    }

    /// <summary>
    /// Only leaves the confirmation step: the menu stays open, and ShowMenuChoices highlights the
    /// restart or quit button that was recorded.
    /// </summary>
    public void CancelFromConfirmationPressed()
    {
        MenuPresenter.Instance.PlayMenuBack();
        ShowMenuChoices();
    }

    private void Awake()
    {
        quitToMainMenuButton.onClick.AddListener(delegate
        {
            lastButtonClicked = quitToMainMenuButton;
            ShowConfirmationChoices();
            MenuPresenter.Instance.PlayMenuClick();
        });
        restartLevelButton.onClick.AddListener(delegate
        {
            lastButtonClicked = restartLevelButton;
            ShowConfirmationChoices();
            MenuPresenter.Instance.PlayMenuClick();
        });
        exitMenuButton.onClick.AddListener(delegate
        {
            Time.timeScale = 1;
            CancelPressed();
        });
        controlsButton.onClick.AddListener(delegate
        {
            lastButtonClicked = controlsButton;
            MenuPresenter.Instance.DestroyMenu(this);
            MenuPresenter.Instance.OpenControlsOverlay();
            MenuPresenter.Instance.PlayMenuClick();
        });
        optionsButton.onClick.AddListener(delegate
        {
            lastButtonClicked = optionsButton;
            MenuPresenter.Instance.DestroyMenu(this);
            MenuPresenter.Instance.OpenOptionsMenu();
            MenuPresenter.Instance.PlayMenuClick();
        });

        // confirmation menu buttons
        yesButton.onClick.AddListener(delegate
        {
            // Yes does nothing unless restart or quit was recorded, and those are the only two
            // handlers that open this step.
            if (lastButtonClicked == restartLevelButton)
            {
                MenuPresenter.Instance.RestartFromBeginning();
                MenuPresenter.Instance.PlayMenuClick();
                lastButtonClicked = exitMenuButton; // have to change so the pause menu restore the default selected button when spawned again
            } 
            else if (lastButtonClicked == quitToMainMenuButton)
            {
                MenuPresenter.Instance.LoadMainMenuScene();
                MenuPresenter.Instance.PlayMenuClick();
                lastButtonClicked = exitMenuButton;
            }
        });
        noButton.onClick.AddListener(delegate
        {
            CancelFromConfirmationPressed();
        });

        lastButtonClicked = exitMenuButton;
    }

    /// <summary>
    /// Clears the current selection before showing the main list, which then highlights
    /// lastButtonClicked after a short delay.
    /// </summary>
    private void OnSpawned()
    {
        EventSystem.current.SetSelectedGameObject(null);
        ShowMenuChoices();
    }

    private void ShowConfirmationChoices()
    {
        EventSystem.current.SetSelectedGameObject(null);
        exitMenuButton.gameObject.SetActive(false);
        restartLevelButton.gameObject.SetActive(false);
        optionsButton.gameObject.SetActive(false);
        controlsButton.gameObject.SetActive(false);
        quitToMainMenuButton.gameObject.SetActive(false);

        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
        pausedText.gameObject.SetActive(false);
        confirmationText.gameObject.SetActive(true);

        // The No button gets initial focus, so the default choice on this step is to cancel.
        noButton.GetComponent<MenuButton>().InitialSelect();

        // The prompt wording follows the recorded button; any other value leaves the previous text
        // in place.
        if (lastButtonClicked == restartLevelButton)
        {
            confirmationText.text = "ARE YOU SURE YOU WANT TO RESTART?";
        } 
        else if (lastButtonClicked == quitToMainMenuButton)
        {
            confirmationText.text = "ARE YOU SURE YOU WANT TO QUIT?";
        }
    }

    private void ShowMenuChoices()
    {
        exitMenuButton.gameObject.SetActive(true);
        restartLevelButton.gameObject.SetActive(true);
        optionsButton.gameObject.SetActive(true);
        controlsButton.gameObject.SetActive(true);
        quitToMainMenuButton.gameObject.SetActive(true);

        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        pausedText.gameObject.SetActive(true);
        confirmationText.gameObject.SetActive(false);

        // Called on every return to the main list, including after No on the confirmation step.
        CurrencyContainer.Instance.AddFloorCrystals();
        StartCoroutine(HighlightLastButtonClicked());
    }

    IEnumerator HighlightLastButtonClicked()
    {
        // WaitForSecondsRealtime still completes while Time.timeScale is 0, which a scaled wait
        // would not.
        yield return new WaitForSecondsRealtime(0.01f);
        lastButtonClicked.GetComponent<MenuButton>().InitialSelect();
    }
} // PauseMenu
