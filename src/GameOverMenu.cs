/*
 * Shown at the end of the credits after a finished run. It offers the same three ways on as the
 * death screen: restart from the first floor, quit to the main menu, or quit the game. The restart
 * button gets focus each time the pooled menu is spawned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameOverMenu : GameMenu
{
    // Buttons
    public Button quitGameButton;
    public Button restartLevelButton;
    public Button quitToMainMenuButton;

    /// <summary>
    /// Button listeners are added once here, because the pooled menu object is reused.
    /// </summary>
    private void Awake()
    {
        quitGameButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            Application.Quit();
        } );

        quitToMainMenuButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            MenuPresenter.Instance.LoadMainMenuScene();
        } );

        restartLevelButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            MenuPresenter.Instance.RestartFromBeginning();
        } );
    }

    private void OnSpawned()
    {
        // Clearing the selection first lets InitialSelect give the restart button a fresh
        // selection rather than keeping focus from the previous screen.
        EventSystem.current.SetSelectedGameObject(null);
        restartLevelButton.GetComponent<MenuButton>().InitialSelect();
    }
}
