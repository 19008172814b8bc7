/*
 * Opens, tracks and closes game menus as pooled instances on a shared scene canvas, and runs the
 * run-reset and scene-change flows that go with them. Each Open method scans activeMenus for a
 * menu of its exact type and, only if none is listed, passes its serialized prefab through
 * ValidateAndCreateMenuPrefab to CreateMenu. CreateMenu spawns the prefab from the "Menu" pool
 * under SceneCanvas, sets its draw order and records it. DestroyMenu and HideMenus remove entries
 * and despawn them back to the pool. Reset clears menus, perks, currency and floor counters and
 * freezes time before a loading screen takes over.
 */
using System.Collections.Generic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using yaSingleton;
using Rewired;

/// <summary>
/// Manages creating and destroying the various game menus
/// </summary>
[CreateAssetMenu(fileName = "MenuPresenter", menuName = "Systems/MenuPresenter")]
public class MenuPresenter : Singleton<MenuPresenter>
{
    /// <summary>
    /// Spawned by SceneCanvas only when the scene has no MenuCanvas object of its own.
    /// </summary>
    [SerializeField] Canvas canvasPrefab;
    /// <summary>
    /// One prefab per Open method, each typed as its menu class; an unassigned one reaches
    /// ValidateAndCreateMenuPrefab as null and is logged instead of spawned.
    /// </summary>
    [SerializeField] MainMenu mainMenuPrefab;
    [SerializeField] OptionsMenu optionsMenuPrefab;
    [SerializeField] PauseMenu pauseMenuPrefab;
    [SerializeField] PerkMenu perkMenuPrefab;
    [SerializeField] CharacterSelectMenu characterSelectMenuPrefab;
    [SerializeField] DeathMenu deathMenuPrefab;
    [SerializeField] GameOverMenu gameOverMenuPrefab;
    [SerializeField] ControlsOverlay controlsOverlayPrefab;
    [SerializeField] StartOverlay startOverlayPrefab;
    [SerializeField] PowerOverlay powerOverlayPrefab;
    [SerializeField] DashOverlay dashOverlayPrefab;
    [SerializeField] MineTurretOverlay mineTurretOverlayPrefab;
    [SerializeField] ReviveOverlay reviveOverlayPrefab;
    [SerializeField] DialogBox dialogBoxPrefab;
    [SerializeField] DialogChoicesMenu dialogChoicesPrefab;
    [SerializeField] GamePanel gamePanelPrefab;
    /// <summary>
    /// Instantiated once by SelectionImage, hidden, and reused on later accesses.
    /// </summary>
    [SerializeField] GameObject selectionImagePrefab;
    /// <summary>
    /// Clip and volume pairs handed to AudioHandler by the Play methods at the end of the class.
    /// </summary>
    [SerializeField] protected AudioClip menuErrorClip;
    [SerializeField] protected float menuErrorVolume = 0.5f;
    [SerializeField] protected AudioClip menuBackClip;
    [SerializeField] protected float menuBackVolume = 0.5f;
    [SerializeField] protected AudioClip menuSelectClip;
    [SerializeField] protected float menuSelectVolume = 0.3f;
    [SerializeField] protected AudioClip menuClickClip;
    [SerializeField] protected float menuClickVolume = 0.5f;

    /// <summary>
    /// Every menu spawned through CreateMenu and not yet destroyed; each Open method spawns its
    /// menu only when no entry of that exact type is listed here.
    /// </summary>
    List<GameMenu> activeMenus;

    /// <summary>
    /// Lazily filled caches; Unity's overloaded null check treats a destroyed object as null, so
    /// each is found or created again once the old one has been destroyed.
    /// </summary>
    Canvas _canvas;
    GameObject _selectionImage;

    /// <summary>
    /// Runs when the singleton initializes; the list must exist before any Open, Destroy or Reset
    /// call touches it.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        activeMenus = new List<GameMenu>();
    }

    public Canvas SceneCanvas
    {
        get
        {
            // Reuses a MenuCanvas already in the scene and spawns canvasPrefab only when none
            // exists.
            if (_canvas == null)
            {
                MenuCanvas existingCanvas = GameObject.FindObjectOfType<MenuCanvas>();
                if (existingCanvas == null)
                {
                    _canvas = Object.Instantiate(canvasPrefab).GetComponent<Canvas>();
                }
                else
                {
                    _canvas = existingCanvas.GetComponent<Canvas>();
                }
            }
            // Checked on every access, even with a cached canvas; whenever the camera is unset, a
            // PixelPerfectCamera must be in the scene, because its Camera becomes the canvas
            // camera.
            if (!_canvas.worldCamera)
            {
                _canvas.worldCamera = GameObject.FindObjectOfType<UnityEngine.U2D.PixelPerfectCamera>().GetComponent<Camera>();
            }
            return _canvas;
        }
    }

    public GameObject SelectionImage
    {
        get
        {
            if (_selectionImage == null)
            {
                // Created without a parent and left inactive; callers decide when to show it.
                _selectionImage = Instantiate(selectionImagePrefab);
                _selectionImage.SetActive(false);
            }
            return _selectionImage;
        }
    }

    /// <summary>
    /// Spawns a pooled copy of the prefab under SceneCanvas and registers it; it does not check for
    /// duplicates, which the Open methods do before calling it.
    /// </summary>
    public GameMenu CreateMenu(GameMenu menu)
    {
        GameMenu gameMenu = PoolManager.Pools["Menu"].Spawn(menu.transform, SceneCanvas.transform).GetComponent<GameMenu>();

        //hierarchy order
        if (gameMenu.GetType() == typeof(PerkMenu))
        {
            GameMenu gamePanelMenu = null;
            foreach (GameMenu currentlyActiveMenu in activeMenus)
            {
                if (currentlyActiveMenu.GetType() == typeof(GamePanel))
                {
                    gamePanelMenu = currentlyActiveMenu;
                    break;
                }
            }

            // With no GamePanel open, the perk menu keeps the position the spawn gave it.
            // Otherwise, with the panel at index 4 and the new perk menu last at 5, it moves to
            // index 3, so the panel and the menu that was at 3 both draw over it.
            if (gamePanelMenu != null)
            {
                gameMenu.transform.SetSiblingIndex(gamePanelMenu.transform.GetSiblingIndex() - 1);
            }
        }
        else
        {
            // Every other menu goes to the end of the canvas children and draws over all earlier
            // ones.
            gameMenu.transform.SetAsLastSibling();
        }

        activeMenus.Add(gameMenu);
        return gameMenu;
    }

    /// <summary>
    /// Ignores null; the menu leaves tracking before it is despawned, so a later Open call for that
    /// type spawns a fresh one.
    /// </summary>
    public void DestroyMenu(GameMenu menu)
    {
        if (menu != null)
        {
            activeMenus.Remove(menu);
            PoolManager.Pools["Menu"].Despawn(menu.transform);
        }
    }

    /// <summary>
    /// Logs an error and returns null instead of spawning when the serialized prefab field was left
    /// empty.
    /// </summary>
    GameMenu ValidateAndCreateMenuPrefab(GameMenu menu)
    {
        if (menu != null)
        {
            return CreateMenu(menu);
        }

        Debug.LogError("Menu Prefab has no GameMenu script attached to it.");
        return null;
    }

    /// <summary>
    /// Each Open method uses the same pattern: an exact-type scan of activeMenus, then a spawn only
    /// if nothing matched. An instance of a subclass of the searched type does not count as a
    /// match.
    /// </summary>
    public void OpenPauseMenu()
    {
        bool pauseMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(PauseMenu))
            {
                pauseMenuFound = true;
                break;
            }
        }

        if (!pauseMenuFound)
        {
            ValidateAndCreateMenuPrefab(pauseMenuPrefab);
        }
    }

    /// <summary>
    /// CreateMenu then places the new PerkMenu under any open GamePanel.
    /// </summary>
    public void OpenPerkMenu()
    {
        bool perkMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(PerkMenu))
            {
                perkMenuFound = true;
                break;
            }
        }

        if (!perkMenuFound)
        {
            ValidateAndCreateMenuPrefab(perkMenuPrefab);
        }
    }

    public void OpenMainMenu()
    {
        bool mainMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(MainMenu))
            {
                mainMenuFound = true;
                break;
            }
        }

        if (!mainMenuFound)
        {
            ValidateAndCreateMenuPrefab(mainMenuPrefab);
        }
    }

    public void OpenOptionsMenu()
    {
        bool optionsMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(OptionsMenu))
            {
                optionsMenuFound = true;
                break;
            }
        }

        if (!optionsMenuFound)
        {
            ValidateAndCreateMenuPrefab(optionsMenuPrefab);
        }
    }

    public void OpenCharacterSelectMenu()
    {
        bool characterSelectMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(CharacterSelectMenu))
            {
                characterSelectMenuFound = true;
                break;
            }
        }

        if (!characterSelectMenuFound)
        {
            ValidateAndCreateMenuPrefab(characterSelectMenuPrefab);
        }
    }

    public void OpenDeathMenu()
    {
        bool deathMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(DeathMenu))
            {
                deathMenuFound = true;
                break;
            }
        }

        if (!deathMenuFound)
        {
            ValidateAndCreateMenuPrefab(deathMenuPrefab);
        }
    }

    public void OpenGameOverMenu()
    {
        bool gameOverMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(GameOverMenu))
            {
                gameOverMenuFound = true;
                break;
            }
        }

        if (!gameOverMenuFound)
        {
            ValidateAndCreateMenuPrefab(gameOverMenuPrefab);
        }
    }

    public void OpenControlsOverlay()
    {
        bool controlsOverlayFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(ControlsOverlay))
            {
                controlsOverlayFound = true;
                break;
            }
        }

        if (!controlsOverlayFound)
        {
            ValidateAndCreateMenuPrefab(controlsOverlayPrefab);
        }
    }

    public void OpenStartOverlay()
    {
        bool startOverlayFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(StartOverlay))
            {
                startOverlayFound = true;
                break;
            }
        }

        if (!startOverlayFound)
        {
            ValidateAndCreateMenuPrefab(startOverlayPrefab);
        }
    }
    /// <summary>
    /// Returns the new overlay so the caller can configure it; the cast applies to CreateMenu's
    /// GameMenu result and passes null through when the prefab is unassigned.
    /// </summary>
    public PowerOverlay OpenPowerOverlay()
    {
        bool powerOverlayFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(PowerOverlay))
            {
                powerOverlayFound = true;
                break;
            }
        }

        if (!powerOverlayFound)
        {
            return ((PowerOverlay)ValidateAndCreateMenuPrefab(powerOverlayPrefab));
        }

        //if there is already one open, just return null
        return null;
    }

    public DashOverlay OpenDashOverlay()
    {
        bool dashOverlayFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(DashOverlay))
            {
                dashOverlayFound = true;
                break;
            }
        }

        if (!dashOverlayFound)
        {
            return ((DashOverlay)ValidateAndCreateMenuPrefab(dashOverlayPrefab));
        }

        //if there is already one open, just return null
        return null;
    }

    public MineTurretOverlay OpenMineTurretOverlay()
    {
        bool mineTurretOverlayFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(MineTurretOverlay))
            {
                mineTurretOverlayFound = true;
                break;
            }
        }

        if (!mineTurretOverlayFound)
        {
            return ((MineTurretOverlay)ValidateAndCreateMenuPrefab(mineTurretOverlayPrefab));
        }

        //if there is already one open, just return null
        return null;
    }

    public ReviveOverlay OpenReviveOverlay()
    {
        bool reviveOverlayFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(ReviveOverlay))
            {
                reviveOverlayFound = true;
                break;
            }
        }

        if (!reviveOverlayFound)
        {
            return ((ReviveOverlay)ValidateAndCreateMenuPrefab(reviveOverlayPrefab));
        }

        //if there is already one open, just return null
        return null;
    }

    public DialogBox OpenDialogBox()
    {
        bool dialogBoxFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(DialogBox))
            {
                dialogBoxFound = true;
                break;
            }
        }

        if (!dialogBoxFound)
        {
            return ((DialogBox)ValidateAndCreateMenuPrefab(dialogBoxPrefab));
        }

        //if there is already one open, just return null
        return null;
    }

    public DialogChoicesMenu OpenDialogChoicesMenu()
    {
        bool dialogChoicesMenuFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(DialogChoicesMenu))
            {
                dialogChoicesMenuFound = true;
                break;
            }
        }

        if (!dialogChoicesMenuFound)
        {
            return ((DialogChoicesMenu)ValidateAndCreateMenuPrefab(dialogChoicesPrefab));
        }

        //if there is already one open, just return null
        return null;
    }

    /// <summary>
    /// The in-game HUD frame; PlayerInputManager opens it when a floor starts.
    /// </summary>
    public void OpenGamePanel()
    {
        // Opened after a PerkMenu, the panel is set as last sibling and so draws above it.
        bool gamePanelFound = false;
        foreach (GameMenu activeMenu in activeMenus)
        {
            if (activeMenu.GetType() == typeof(GamePanel))
            {
                gamePanelFound = true;
                break;
            }
        }

        if (!gamePanelFound)
        {
            ValidateAndCreateMenuPrefab(gamePanelPrefab);
        }
    }

    /// <summary>
    /// Clears the run through Reset, then passes the first entry of floorSceneNames to the loading
    /// screen.
    /// </summary>
    public void RestartFromBeginning()
    {
        Reset();

        LoadingScreen.Instance.Show(GameCoordinator.Instance.floorSceneNames[0]);
    }

    /// <summary>
    /// Same teardown as RestartFromBeginning, but loads the main menu scene.
    /// </summary>
    public void LoadMainMenuScene()
    {
        Reset();

        LoadingScreen.Instance.Show(GameCoordinator.Instance.mainMenuSceneName);
    }

    /// <summary>
    /// Resets only audio and loads the credits scene directly, without LoadingScreen; open menus,
    /// perks and run counters are left as they are.
    /// </summary>
    public void ShowCredits()
    {
        AudioHandler.Instance.Reset();

        SceneManager.LoadScene(GameCoordinator.Instance.creditsSceneName);
    }

    /// <summary>
    /// Shared teardown for both scene changes. Audio, perks and input are stopped first, then a
    /// PerkMenu is spawned so its own Reset runs, and it is despawned along with every other open
    /// menu.
    /// </summary>
    void Reset()
    {
        AudioHandler.Instance.Reset();

        //ALERT: this is being run in the GameMenu pause chain
        PerkContainer.Instance.Reset();

        PlayerInputManager.Instance.GameStopped();

        //ALERT: this is being run in the GameMenu pause chain
        PerkMenu perkMenu = (PerkMenu)CreateMenu(perkMenuPrefab);
        perkMenu.Reset();

        // Iterates over a copy because DestroyMenu removes entries from activeMenus, and changing
        // a List during foreach throws.
        GameMenu[] menusToDespawn = new GameMenu[activeMenus.Count];
        activeMenus.CopyTo(menusToDespawn);

        foreach (GameMenu deactivateMenu in menusToDespawn)
        {
            DestroyMenu(deactivateMenu);
        }
        CurrencyContainer.Instance.runCrystalCount = 0;
        // Tracking starts from an empty list for the next scene.
        activeMenus = new List<GameMenu>();

        // Zeroes the per-run counters kept by GameCoordinator.
        GameCoordinator.Instance.currentFloor = 0;
        GameCoordinator.Instance.floorsBeatenThisRun = 0;
        GameCoordinator.Instance.autoHealCount = 0;

        // Leaves the game frozen until other code sets timeScale again, as
        // MineTurretOverlay.CancelPressed does with 1.
        Time.timeScale = 0.0f;
    }

    /// <summary>
    /// Despawns every tracked menu with the same copy-then-destroy loop as Reset, but changes no
    /// game state or time scale.
    /// </summary>
    public void HideMenus()
    {
        GameMenu[] menusToDespawn = new GameMenu[activeMenus.Count];
        activeMenus.CopyTo(menusToDespawn);

        foreach (GameMenu deactivateMenu in menusToDespawn)
        {
            DestroyMenu(deactivateMenu);
        }
    }

    /// <summary>
    /// Error, select and click sounds play at the world origin at their fixed volumes; only
    /// PlayMenuBack takes a position.
    /// </summary>
    public void PlayMenuError()
    {
        AudioHandler.Instance.PlayClipAtLocation(menuErrorClip, Vector3.zero, menuErrorVolume);
    }
    
    /// <summary>
    /// The default new Vector3() is (0, 0, 0), so a call with no argument also plays at the origin.
    /// </summary>
    public void PlayMenuBack(Vector3 position = new Vector3())
    {
        AudioHandler.Instance.PlayClipAtLocation(menuBackClip, position, menuBackVolume);
    }

    public void PlayMenuSelect()
    {
        AudioHandler.Instance.PlayClipAtLocation(menuSelectClip, Vector3.zero, menuSelectVolume);
    }

    public void PlayMenuClick()
    {
        AudioHandler.Instance.PlayClipAtLocation(menuClickClip, Vector3.zero, menuClickVolume);
    }
}
