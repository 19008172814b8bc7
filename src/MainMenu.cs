/*
 * The title menu. Start opens character select, options opens the options menu, credits loads the
 * credits scene and quit closes the application. The menu is destroyed before whatever it opens,
 * so returning from options or character select spawns it again; lastButtonClicked then picks the
 * button that gets focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu : GameMenu
{
    // Buttons
    public Button startGameButton;
    public Button optionsButton;
    public Button creditsButton;
    public Button quitGameButton;

    private Button lastButtonClicked;

    /// <summary>
    /// Button listeners are added once here. The per-showing focus is given in OnSpawned, because
    /// the pooled menu object is reused.
    /// </summary>
    private void Awake()
    {
        startGameButton.onClick.AddListener(() => {
            lastButtonClicked = startGameButton;
            MenuPresenter.Instance.PlayMenuClick();
            // Character select has no menu buttons, so nothing else would hide the highlight left
            // on this one.
            MenuPresenter.Instance.SelectionImage.SetActive(false);
            MenuPresenter.Instance.DestroyMenu(this);
            MenuPresenter.Instance.OpenCharacterSelectMenu();
        } );

        optionsButton.onClick.AddListener(() => {
            lastButtonClicked = optionsButton;
            MenuPresenter.Instance.DestroyMenu(this);
            MenuPresenter.Instance.OpenOptionsMenu();
            MenuPresenter.Instance.PlayMenuClick();
        } );

        creditsButton.onClick.AddListener(() => {
            lastButtonClicked = creditsButton;
            MenuPresenter.Instance.PlayMenuClick();
            // Removed first so the scene change leaves no main menu recorded as open.
            MenuPresenter.Instance.DestroyMenu(this);
            MenuPresenter.Instance.ShowCredits();
        } );

        quitGameButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            Application.Quit();
        } );

        // Default focus target for the first time the menu is shown.
        lastButtonClicked = startGameButton;
    }

    private void OnSpawned()
    {
        // Clearing the selection first lets InitialSelect give the button a fresh selection
        // rather than keeping focus from the previous screen.
        EventSystem.current.SetSelectedGameObject(null);
        lastButtonClicked.GetComponent<MenuButton>().InitialSelect();
    }
}
