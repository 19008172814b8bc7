/*
 * Reads the players' input for the parts of the game that do not read it themselves, and
 * keeps the state of a run. During character select it passes each player's join, swap, select and
 * back presses to the open CharacterSelectMenu, whose CharactersSelected call starts a run with the
 * chosen characters. Once a floor scene has loaded during a run (its PlayerControllers are there and
 * its RoomNavigator has been given its rooms) the chosen characters become GameCoordinator.player1
 * and player2, the HUD opens and the floor starts. During the run it opens the pause and status
 * menus, sends UICancel to the open menu, advances the shop dialogue, lets a player in range of an
 * InteractableObject interact with it, and opens the death menu once every player is down. The
 * InProgress flags are set by the parts that take the players over (cutscenes, the level-up and hint
 * perk menus, the status view, dialogue); while one is set, pause, status and interact presses and
 * the death check wait. A ScriptableObject gets no Update, so a hidden object that survives scene
 * loads calls Tick every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using yaSingleton;

[CreateAssetMenu(fileName = "PlayerInputManager", menuName = "Systems/PlayerInputManager")]
public class PlayerInputManager : Singleton<PlayerInputManager>
{
    #region Properties
    /// <summary>
    /// Set when characters are chosen and when a floor starts; cleared by GameStopped.
    /// </summary>
    [HideInInspector]
    public bool gameStarted;

    /// <summary>
    /// "Groom" or "Bride", matched against PlayerController.characterName. player2CharacterType is
    /// empty in a one-player run. GameStopped keeps them, so a restart plays the same characters.
    /// </summary>
    [HideInInspector]
    public string player1CharacterType = string.Empty;
    [HideInInspector]
    public string player2CharacterType = string.Empty;

    [HideInInspector]
    public bool cutsceneInProgress;
    [HideInInspector]
    public bool levelUpInProgress;
    [HideInInspector]
    public bool hintInProgress;
    [HideInInspector]
    public bool statusInProgress;
    [HideInInspector]
    public bool dialogueInProgress;

    /// <summary>
    /// Set by DialogCoordinator while the dialogue choices are open; UISubmit then belongs to the
    /// choices menu and does not advance the dialogue.
    /// </summary>
    [HideInInspector]
    public bool dialoguePaused;

    private const string kPauseAction = "Pause";
    private const string kStatusAction = "Status";
    private const string kInteractAction = "Interact";
    private const string kSubmitAction = "UISubmit";
    private const string kCancelAction = "UICancel";
    private const string kHorizontalAction = "UIHorizontal";

    /// <summary>
    /// The menu that started character select, found once then; null when no select is running.
    /// </summary>
    private CharacterSelectMenu characterSelectMenu;
    private bool[] playerJoined = new bool[2];
    private bool[] horizontalHeld = new bool[2];

    /// <summary>
    /// The controller each player joined with; a keyboard or mouse here makes that player aim with
    /// the mouse.
    /// </summary>
    private Controller[] joinedControllers = new Controller[2];

    /// <summary>
    /// Player 1's PlayerController on the floor started last. While the old floor is still loaded
    /// (after a restart or quit, before the next scene comes in) it is found again, and nothing
    /// starts.
    /// </summary>
    private PlayerController floorPlayer1;

    private Player[] playersInRun = new Player[0];
    private Player dialoguePlayer;
    private bool deathMenuOpened;

    /// <summary>
    /// Copies of the lists each InteractableObject passes in, keyed by that object.
    /// </summary>
    private Dictionary<InteractableObject, List<InteractableChecker>> checkersInRange =
        new Dictionary<InteractableObject, List<InteractableChecker>>();
    #endregion

    #region Start
    /// <summary>
    /// The per-frame tick runs on an object of its own rather than as a coroutine on the singletons'
    /// shared runner, because DialogCoordinator.Reset stops every coroutine there.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        player1CharacterType = string.Empty;
        player2CharacterType = string.Empty;

        GameObject runnerObject = new GameObject("PlayerInputManager");
        DontDestroyOnLoad(runnerObject);
        runnerObject.AddComponent<FrameRunner>().manager = this;
    }

    private class FrameRunner : MonoBehaviour
    {
        public PlayerInputManager manager;

        private void Update()
        {
            if (manager)
            {
                manager.Tick();
            }
        }
    }

    private void Tick()
    {
        if (characterSelectMenu)
        {
            CheckCharacterSelectInput();
            return;
        }

        // A floor's objects are new after every scene load, so the old player 1 is gone.
        if (!string.IsNullOrEmpty(player1CharacterType) && !GameCoordinator.Instance.player1)
        {
            CheckForFloorStart();
        }

        if (gameStarted && GameCoordinator.Instance.player1)
        {
            CheckRunInput();
        }
    }
    #endregion

    #region Character Select
    /// <summary>
    /// Called by the open CharacterSelectMenu.
    /// </summary>
    public void StartCharacterSelect()
    {
        characterSelectMenu = FindObjectOfType<CharacterSelectMenu>();
        for (int i = 0; i < playerJoined.Length; i++)
        {
            playerJoined[i] = false;
            horizontalHeld[i] = false;
            joinedControllers[i] = null;
        }
    }

    /// <summary>
    /// Empty names (backing out of the menu) start no run.
    /// </summary>
    public void CharactersSelected(string player1Type, string player2Type)
    {
        characterSelectMenu = null;
        player1CharacterType = player1Type ?? string.Empty;
        player2CharacterType = player2Type ?? string.Empty;

        gameStarted = player1CharacterType != string.Empty;
        GameCoordinator.Instance.isTwoPlayer = gameStarted && player2CharacterType != string.Empty;
    }

    /// <summary>
    /// A player's first UISubmit joins them; after that UISubmit selects and UIHorizontal swaps.
    /// UICancel goes back for any player, the system player included.
    /// </summary>
    private void CheckCharacterSelectInput()
    {
        CharacterSelectMenu menu = characterSelectMenu;
        if (!menu.gameObject.activeInHierarchy)
        {
            characterSelectMenu = null;
            return;
        }

        Player systemPlayer = ReInput.players.GetSystemPlayer();
        if (systemPlayer.GetButtonDown(kCancelAction))
        {
            menu.BackButtonPressed(systemPlayer);
            return;
        }

        foreach (Player player in ReInput.players.Players)
        {
            if (player.id < 0 || player.id >= playerJoined.Length)
            {
                continue;
            }

            bool horizontalPressed = CheckHorizontalPressed(player);

            if (player.GetButtonDown(kCancelAction))
            {
                menu.BackButtonPressed(player);
            }
            else if (!playerJoined[player.id])
            {
                if (player.GetButtonDown(kSubmitAction))
                {
                    playerJoined[player.id] = true;
                    joinedControllers[player.id] = player.controllers.GetLastActiveController();
                    menu.PlayerJoined(player, joinedControllers[player.id]);
                }
            }
            else if (player.GetButtonDown(kSubmitAction))
            {
                menu.SelectCharacter(player);
            }
            else if (horizontalPressed)
            {
                menu.SwappedCharacter(player);
            }

            // Backing out or starting the game closes the menu.
            if (!characterSelectMenu || !menu.gameObject.activeInHierarchy)
            {
                return;
            }
        }
    }

    /// <summary>
    /// True in the frame the axis is pushed past half either way, so holding it swaps only once.
    /// </summary>
    private bool CheckHorizontalPressed(Player player)
    {
        bool held = Mathf.Abs(player.GetAxis(kHorizontalAction)) > 0.5f;
        bool pressed = held && !horizontalHeld[player.id];
        horizontalHeld[player.id] = held;

        return pressed || player.GetButtonDown(kHorizontalAction);
    }
    #endregion

    #region Floor Start
    /// <summary>
    /// Waits for the chosen player 1 character among the scene's PlayerControllers and, when the
    /// scene has a RoomNavigator, for FloorGenerator to have given it its rooms.
    /// </summary>
    private void CheckForFloorStart()
    {
        PlayerController[] playerControllers = FindObjectsOfType<PlayerController>();
        PlayerController player1 = null;
        PlayerController player2 = null;
        foreach (PlayerController playerController in playerControllers)
        {
            if (!player1 && playerController.characterName == player1CharacterType)
            {
                player1 = playerController;
            }
            else if (!player2 && player2CharacterType != string.Empty && playerController.characterName == player2CharacterType)
            {
                player2 = playerController;
            }
        }

        if (!player1 || player1 == floorPlayer1)
        {
            return;
        }

        RoomNavigator roomNavigator = FindObjectOfType<RoomNavigator>();
        if (roomNavigator && roomNavigator.rooms == null)
        {
            return;
        }

        StartFloor(player1, player2, playerControllers, roomNavigator);
    }

    private void StartFloor(PlayerController player1, PlayerController player2, PlayerController[] playerControllers, RoomNavigator roomNavigator)
    {
        floorPlayer1 = player1;
        gameStarted = true;
        ClearRunFlags();

        GameCoordinator.Instance.player1 = player1;
        GameCoordinator.Instance.player2 = player2;
        GameCoordinator.Instance.isTwoPlayer = player2 != null;

        // The character nobody chose is put away.
        foreach (PlayerController playerController in playerControllers)
        {
            if (playerController != player1 && playerController != player2)
            {
                playerController.gameObject.SetActive(false);
            }
        }

        SetUpPlayer(player1, 0, "P1AutoFire");
        if (player2)
        {
            SetUpPlayer(player2, 1, "P2AutoFire");
            playersInRun = new Player[] { ReInput.players.GetPlayer(0), ReInput.players.GetPlayer(1) };
        }
        else
        {
            playersInRun = new Player[] { ReInput.players.GetPlayer(0) };
        }

        // The handlers are children of the panel and hide themselves when it spawns, so they are
        // enabled after it opens.
        MenuPresenter.Instance.OpenGamePanel();
        EnableHUD(player1, 0);
        if (player2)
        {
            EnableHUD(player2, 1);
        }

        if (roomNavigator)
        {
            roomNavigator.StartFloor();
        }

        Time.timeScale = 1f;
    }

    private void SetUpPlayer(PlayerController playerController, int playerId, string autoFireKey)
    {
        playerController.playerId = playerId;
        playerController.controlsEnabled = true;
        playerController.setLookDirectionByMousePosition = UsesKeyboardAndMouse(ReInput.players.GetPlayer(playerId));
        playerController.autoFire = PlayerPrefs.GetInt(autoFireKey, 0) == 1;
    }

    /// <summary>
    /// Uses the controller the player joined with, else the one they used last.
    /// </summary>
    private bool UsesKeyboardAndMouse(Player player)
    {
        Controller controller = joinedControllers[player.id];
        if (controller == null)
        {
            controller = player.controllers.GetLastActiveController();
        }

        if (controller == null)
        {
            return player.controllers.hasMouse;
        }

        return controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse;
    }

    /// <summary>
    /// Player 0 takes the left side of the HUD and player 1 the right. A handler the panel lacks is
    /// skipped.
    /// </summary>
    private void EnableHUD(PlayerController player, int playerId)
    {
        ScoreGUIHandler scoreGUI = GUIContainer.Instance.ScoreGUI;
        XPGUIHandler xpGUI = GUIContainer.Instance.XPGUI;
        SuperGUIHandler superGUI = GUIContainer.Instance.SuperGUI;
        CrystalGUIHandler crystalGUI = GUIContainer.Instance.CrystalGUI;
        PortraitGUIHandler portraitGUI = GUIContainer.Instance.PortraitGUI;
        HealthGUIHandler healthGUI = GUIContainer.Instance.HealthGUI;

        if (playerId == 0)
        {
            if (scoreGUI) { scoreGUI.EnableLeftScore(); }
            if (xpGUI) { xpGUI.EnableLeftXPBar(); }
            if (superGUI) { superGUI.EnableLeftSuperBar(); }
            if (crystalGUI) { crystalGUI.EnableLeftCrystals(); }
            if (healthGUI) { healthGUI.EnableLeftHealthBar(); }
            if (portraitGUI)
            {
                portraitGUI.EnableLeftPortrait();
                portraitGUI.SetLeftPortrait(player.characterName);
            }
        }
        else
        {
            if (scoreGUI) { scoreGUI.EnableRightScore(); }
            if (xpGUI) { xpGUI.EnableRightXPBar(); }
            if (superGUI) { superGUI.EnableRightSuperBar(); }
            if (crystalGUI) { crystalGUI.EnableRightCrystals(); }
            if (healthGUI) { healthGUI.EnableRightHealthBar(); }
            if (portraitGUI)
            {
                portraitGUI.EnableRightPortrait();
                portraitGUI.SetRightPortrait(player.characterName);
            }
        }

        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        playerHealth.UpdateForCurrentFloor(playerId);
        if (healthGUI)
        {
            healthGUI.PlayerHealthChanged(playerId, playerHealth.currentHealth, playerHealth.maximumHealth);
        }
    }
    #endregion

    #region During A Run
    private void CheckRunInput()
    {
        // Only the player who started the dialogue advances it.
        if (dialogueInProgress && !dialoguePaused)
        {
            bool submitPressed = dialoguePlayer != null ? dialoguePlayer.GetButtonDown(kSubmitAction) : PlayerPressing(kSubmitAction) != null;
            if (submitPressed)
            {
                DialogCoordinator.Instance.AdvanceDialogue();
                return;
            }
        }

        bool cancelPressed = PlayerPressing(kCancelAction) != null;
        bool pausePressed = PlayerPressing(kPauseAction) != null;
        if ((cancelPressed || pausePressed) && CancelOpenMenu(cancelPressed))
        {
            return;
        }

        if (AnotherPartHasPlayers())
        {
            return;
        }

        if (PlayersAllDown())
        {
            if (!deathMenuOpened)
            {
                deathMenuOpened = true;
                MenuPresenter.Instance.OpenDeathMenu();
            }
            return;
        }

        Player statusPlayer = PlayerPressing(kStatusAction);
        Player interactPlayer = PlayerPressing(kInteractAction);
        if (!pausePressed && statusPlayer == null && interactPlayer == null)
        {
            return;
        }

        // Time stopped means an overlay or menu already holds the game.
        if (Time.timeScale <= 0f || FindObjectOfType<PerkMenu>() || FindObjectOfType<PauseMenu>())
        {
            return;
        }

        if (pausePressed)
        {
            MenuPresenter.Instance.OpenPauseMenu();
            Time.timeScale = 0f;
            PausePlayers();
        }
        else if (statusPlayer != null)
        {
            // Set first: the perk menu reads it as it spawns.
            statusInProgress = true;
            Time.timeScale = 0f;
            PausePlayers();
            MenuPresenter.Instance.OpenPerkMenu();
        }
        else
        {
            Interact(interactPlayer);
        }
    }

    /// <summary>
    /// Pause also closes an open pause menu. A menu showing its yes/no step goes back to its
    /// choices, as its no button does. In the status view the perk menu reads UICancel itself.
    /// </summary>
    private bool CancelOpenMenu(bool cancelPressed)
    {
        PauseMenu pauseMenu = FindObjectOfType<PauseMenu>();
        if (pauseMenu)
        {
            if (cancelPressed && pauseMenu.yesButton.gameObject.activeSelf)
            {
                pauseMenu.CancelFromConfirmationPressed();
            }
            else
            {
                pauseMenu.CancelPressed();
            }
            return true;
        }

        if (!cancelPressed)
        {
            return false;
        }

        DialogChoicesMenu dialogChoicesMenu = FindObjectOfType<DialogChoicesMenu>();
        if (dialogChoicesMenu)
        {
            if (dialogChoicesMenu.yesButton.gameObject.activeSelf)
            {
                dialogChoicesMenu.CancelFromConfirmationPressed();
            }
            else
            {
                dialogChoicesMenu.CancelPressed();
            }
            return true;
        }

        PerkMenu perkMenu = FindObjectOfType<PerkMenu>();
        if (perkMenu && !statusInProgress)
        {
            // Only a card in a state that cancels acts; the first one that closes the menu ends it.
            foreach (CardButton cardButton in perkMenu.GetComponentsInChildren<CardButton>())
            {
                cardButton.CancelPressed();
                if (!perkMenu.gameObject.activeInHierarchy)
                {
                    break;
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// CinematicBars.inProgress covers a boss intro, which pauses the players without a flag here.
    /// </summary>
    private bool AnotherPartHasPlayers()
    {
        CinematicBars blackBars = GUIContainer.Instance.BlackBars;

        return cutsceneInProgress || levelUpInProgress || hintInProgress || statusInProgress
            || dialogueInProgress || (blackBars && blackBars.inProgress);
    }

    /// <summary>
    /// A player is down once dead (health at zero or below) or put away after dying.
    /// </summary>
    private bool PlayersAllDown()
    {
        if (!IsDown(GameCoordinator.Instance.player1))
        {
            return false;
        }

        return !GameCoordinator.Instance.isTwoPlayer || IsDown(GameCoordinator.Instance.player2);
    }

    private bool IsDown(PlayerController player)
    {
        if (!player || !player.gameObject.activeInHierarchy)
        {
            return true;
        }

        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        return playerHealth && playerHealth.currentHealth <= 0f;
    }

    private Player PlayerPressing(string action)
    {
        foreach (Player player in playersInRun)
        {
            if (player.GetButtonDown(action))
            {
                return player;
            }
        }

        return null;
    }

    private void PausePlayers()
    {
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GamePaused();
        }

        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GamePaused();
        }
    }

    private void UnpausePlayers()
    {
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GameUnpaused();
        }

        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GameUnpaused();
        }
    }

    /// <summary>
    /// Clears the run's state but keeps the chosen characters: a restart loads the first floor
    /// again after this, and the run starts over with them there.
    /// </summary>
    public void GameStopped()
    {
        gameStarted = false;
        characterSelectMenu = null;
        ClearRunFlags();
        ResetInteractables();
        playersInRun = new Player[0];

        GameCoordinator.Instance.player1 = null;
        GameCoordinator.Instance.player2 = null;
        GameCoordinator.Instance.isTwoPlayer = false;
    }

    private void ClearRunFlags()
    {
        cutsceneInProgress = false;
        levelUpInProgress = false;
        hintInProgress = false;
        statusInProgress = false;
        dialogueInProgress = false;
        dialoguePaused = false;
        dialoguePlayer = null;
        deathMenuOpened = false;
    }
    #endregion

    #region Dialogue
    /// <summary>
    /// The players are paused for the dialogue; StopDialogue gives their controls back.
    /// </summary>
    public void StartDialogue(Player player)
    {
        dialoguePlayer = player;
        dialoguePaused = false;

        if (!dialogueInProgress)
        {
            dialogueInProgress = true;
            PausePlayers();
        }
    }

    /// <summary>
    /// May be called when no dialogue is running (a boss line with nothing to show); then it does
    /// nothing to the players.
    /// </summary>
    public void StopDialogue()
    {
        dialoguePaused = false;
        dialoguePlayer = null;

        if (dialogueInProgress)
        {
            dialogueInProgress = false;
            UnpausePlayers();
        }
    }
    #endregion

    #region Interaction
    public void SetCheckersInRange(List<InteractableChecker> checkers, InteractableObject interactableObject)
    {
        checkersInRange[interactableObject] = new List<InteractableChecker>(checkers);
    }

    public void RemoveCheckersForObject(InteractableObject interactableObject)
    {
        checkersInRange.Remove(interactableObject);
    }

    public void ResetInteractables()
    {
        checkersInRange.Clear();
    }

    /// <summary>
    /// The player interacts with an object one of their own checkers is in range of.
    /// </summary>
    private void Interact(Player player)
    {
        InteractableObject target = null;
        foreach (KeyValuePair<InteractableObject, List<InteractableChecker>> entry in checkersInRange)
        {
            if (!entry.Key || !entry.Key.gameObject.activeInHierarchy)
            {
                continue;
            }

            foreach (InteractableChecker checker in entry.Value)
            {
                PlayerController playerController = checker ? checker.GetComponentInParent<PlayerController>() : null;
                if (playerController && playerController.playerId == player.id && playerController.gameObject.activeInHierarchy)
                {
                    target = entry.Key;
                }
            }
        }

        if (target)
        {
            target.Interact(player);
        }
    }
    #endregion
}
