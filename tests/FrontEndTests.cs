/*
 * Drives the game's front end with simulated controller input: the boot-time save check, main
 * menu, character select, options, pause, the tutorial overlays, the death screen and the credits.
 * The helpers turn each player action into Rewired input followed by a fixed run of frames, so
 * menus are reached through EventSystem selection as a player would reach them. Most tests seed
 * ES3 save keys before the world is built, then assert on singletons, scene names and what ES3
 * holds afterwards. Several call EngineLoop.Reset partway through to act as a relaunch; the save
 * folder is kept, because GameTest deletes it only in Dispose.
 */
using System.Linq;
using PathologicalGames;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests run one at a time because of the assembly-wide CollectionBehavior in GameTest, which also
/// supplies the 1/60 s Step, the seeded random state and a fresh save folder per test.
/// </summary>
public class FrontEndTests : GameTest
{
    #region Helpers
    /// <summary>The host's assets and the main-menu scene, with the main menu up.</summary>
    static MainMenu StartAtMainMenu()
    {
        // Floors are registered before the scene loads, because tests that start here go on to
        // load GameAssets.FloorScenes[0] once Start is chosen.
        TestWorld.RegisterFloors();
        SceneManager.LoadScene(GameAssets.MainMenuScene);
        // 0.1 s at the 1/60 s step is six frames, enough for the scene to load and the menu to
        // open.
        Run(0.1f);
        // Returns null if no MainMenu is active by then; the callers dereference it directly.
        return Object.FindObjectOfType<MainMenu>();
    }

    /// <summary>A press for one frame, then a few frames for what it sets off.</summary>
    internal static void Press(Player player, string action, float then = 0.05f)
    {
        // The button stays down for only one frame, so the menus see a single press rather than a
        // held button.
        player.Press(action);
        // With the default then of 0.05 s this runs 1/60 + 0.05 ≈ 0.067 s, about four frames; a
        // then of 0 checks the first frame's result before a short sound can finish.
        Run(Step + then);
    }

    internal static void Push(Player player, string axis, float value)
    {
        // The axis is held for exactly one frame and then released, so a menu moves its selection
        // once instead of repeating while the axis stays deflected.
        player.SetAxis(axis, value);
        Run(Step);
        // Without this reset the value would stay on the player and keep steering every later
        // frame.
        player.SetAxis(axis, 0);
        Run(0.05f);
    }

    /// <summary>
    /// Null when nothing is selected; Choose would then throw on Selected.transform.
    /// </summary>
    internal static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    /// <summary>Moves the selection with the UI axes, as a player would, onto target and submits.</summary>
    internal static void Choose(Selectable target)
    {
        // At most 12 nudges, which limits how far apart the current selection and the target may
        // be.
        for (int i = 0; i < 12 && Selected != target.gameObject; i++)
        {
            Vector3 from = Selected.transform.position, to = target.transform.position;
            // A vertical gap of more than one unit is closed first; for example, from (0, 0) to
            // (30, -80) it pushes UIVertical -1, and only once the rows line up does it push
            // UIHorizontal +1.
            if (Mathf.Abs(to.y - from.y) > 1f)
            {
                Push(P1, "UIVertical", to.y > from.y ? 1 : -1);
            }
            else
            {
                Push(P1, "UIHorizontal", to.x > from.x ? 1 : -1);
            }
        }
        // If 12 nudges did not reach the target the test fails here rather than submitting
        // whatever happens to be selected.
        Assert.Same(target.gameObject, Selected);
        Press(P1, "UISubmit");
    }

    /// <summary>Whether a menu sound of that clip is playing.</summary>
    internal static bool Playing(string clip)
    {
        // Sources with no clip are skipped before the name is read, and only sources still playing
        // count, so a clip that has already ended reads as false.
        return Object.FindObjectsOfType<AudioSource>().Any(source => source.clip && source.clip.name == clip && source.isPlaying);
    }

    /// <summary>A child of the menu by name, shown or not.</summary>
    internal static GameObject Part(Component menu, string name)
    {
        // Searches depth first and includes inactive children, since enumerating a Transform lists
        // them too; the first match in child order wins when names repeat.
        foreach (Transform child in menu.transform)
        {
            GameObject found = child.name == name ? child.gameObject : Part(child, name);
            // Uses Unity's bool conversion on GameObject, so a destroyed object also counts as not
            // found.
            if (found)
            {
                return found;
            }
        }
        return null;
    }

    static float Mixer(string parameter)
    {
        // Fails the test if the exposed parameter does not exist on the mixer; otherwise returns
        // its current value in decibels.
        Assert.True(AudioHandler.Instance.audioMixer.GetFloat(parameter, out float value));
        return value;
    }
    #endregion

    #region Boot
    /// <summary>
    /// A save that has data but no VersionNumber key is treated as stale: progress, tutorial flags,
    /// crystals and shop dialogue are reset, while both high scores survive.
    /// </summary>
    [Fact]
    public void BootWipesSaveDataWithNoVersionButKeepsHighScores()
    {
        ES3.Save("HasSaveData", true);
        ES3.Save("FurthestFloorReached", 2);
        ES3.Save("HasShownStartOverlay", true);
        ES3.Save("Crystals", 300);
        ES3.Save("ShopDialogueStep", 1);
        ES3.Save("OnePlayerLocalHighScore", 900);
        ES3.Save("TwoPlayerLocalHighScore", 700);
        // The version is set before the world is built because boot writes Application.version
        // into VersionNumber, as the last assertion checks.
        Application.version = "1.0";

        TestWorld.Build();
        GameCoordinator coordinator = GameCoordinator.Instance;

        Assert.False(coordinator.hasSaveData);
        Assert.Equal(0, coordinator.furthestFloorReached);
        Assert.False(coordinator.hasShownStartOverlay);
        Assert.Equal(0, CurrencyContainer.Instance.totalCrystalCount);
        // The shop dialogue step has no field on the coordinator, so it is read straight from the
        // save.
        Assert.Equal(0, ES3.Load<int>("ShopDialogueStep"));
        Assert.Equal(900, coordinator.onePlayerLocalHighScore);
        Assert.Equal(700, coordinator.twoPlayerLocalHighScore);
        Assert.Equal("1.0", ES3.Load<string>("VersionNumber"));
    }

    [Fact]
    public void BootWipesAnEarlyVersionsSaveBeforeTheMainMenuButLoadsACurrentOne()
    {
        // A save stamped 0.9 is wiped by the time the main menu is up under version 1.0.
        ES3.Save("VersionNumber", "0.9");
        ES3.Save("HasBeatenGame", true);
        Application.version = "1.0";
        StartAtMainMenu();
        Assert.False(ES3.Load<bool>("HasBeatenGame"));

        // Acts as a relaunch: the save written by the first boot stays, and the values saved next
        // are loaded under version 1.1, so a version change on its own does not wipe a save.
        EngineLoop.Reset();
        ES3.Save("HasBeatenGame", true);
        ES3.Save("HasShownPowerOverlay", true);
        ES3.Save("FurthestFloorReached", 2);
        Application.version = "1.1";
        TestWorld.Build();
        GameCoordinator coordinator = GameCoordinator.Instance;

        Assert.True(coordinator.hasBeatenGame);
        Assert.True(coordinator.hasShownPowerOverlay);
        Assert.Equal(2, coordinator.furthestFloorReached);
        Assert.Equal("1.1", ES3.Load<string>("VersionNumber"));
    }

    [Fact]
    public void EachLaunchDealsThePerkCardsInAnotherOrder()
    {
        // Each deal starts a fresh launch as a returning player, opens the perk menu and joins the
        // card names in their on-screen order.
        string Deal()
        {
            EngineLoop.Reset();
            TestWorld.StartRun(returning: true);
            MenuPresenter.Instance.OpenPerkMenu();
            Run(0.1f);
            return string.Join(",", Object.FindObjectOfType<PerkMenu>().GetComponentsInChildren<CardButton>().Select(card => card.perk.name));
        }
        // Both deals run within one test, so equal strings would mean the card order repeated
        // across launches.
        Assert.NotEqual(Deal(), Deal());
    }
    #endregion

    #region Main menu
    [Fact]
    public void MainMenuOpensOnceTheMenuPoolExists()
    {
        TestWorld.Build();
        // The Title scene holds only the scene basics and a ShowMainMenu object, with no SpawnPool
        // yet.
        SceneManager.Register("Title", () =>
        {
            GameAssets.BuildSceneBasics();
            new GameObject("ShowMainMenu").AddComponent<ShowMainMenu>();
        });
        SceneManager.LoadScene("Title");
        Run(0.5f);
        // Half a second with no pool is not enough: the main menu must not open.
        Assert.Null(Object.FindObjectOfType<MainMenu>());

        // Once an object with a SpawnPool exists, the menu opens within 0.1 s with Start selected,
        // and ShowMainMenu removes itself.
        GameObject pool = new GameObject("MenuPool");
        pool.AddComponent<SpawnPool>();
        Run(0.1f);

        MainMenu menu = Object.FindObjectOfType<MainMenu>();
        Assert.NotNull(menu);
        Assert.Same(menu.startGameButton.gameObject, Selected);
        Assert.Null(Object.FindObjectOfType<ShowMainMenu>());
    }

    [Fact]
    public void MainMenuEntriesLeadToCharacterSelectOptionsCreditsAndQuit()
    {
        MainMenu menu = StartAtMainMenu();

        Choose(menu.startGameButton);
        Assert.NotNull(Object.FindObjectOfType<CharacterSelectMenu>());
        // Character select replaces the main menu instead of stacking on top of it.
        Assert.Null(Object.FindObjectOfType<MainMenu>());
        // Waits as OpenCharacterSelect does before character select reads the players, so the
        // cancel below is not missed.
        Run(0.2f);
        Press(P1, "UICancel");
        Assert.Null(Object.FindObjectOfType<CharacterSelectMenu>());

        Choose(menu.optionsButton);
        OptionsMenu options = Object.FindObjectOfType<OptionsMenu>();
        Assert.NotNull(options);
        Choose(options.exitMenuButton);
        Assert.Null(Object.FindObjectOfType<OptionsMenu>());
        // Closing options returns selection to the button that opened them.
        Assert.Same(menu.optionsButton.gameObject, Selected);

        // Quitting only sets isQuitRequested in the test engine, so the same menu is still usable
        // for the credits step.
        Choose(menu.quitGameButton);
        Assert.True(Application.isQuitRequested);

        Choose(menu.creditsButton);
        // Credits load a scene of their own rather than opening over the main menu.
        Assert.Equal(GameAssets.CreditsScene, SceneManager.loadedSceneName);
        Assert.NotNull(Object.FindObjectOfType<Credits>());
    }
    #endregion

    #region Character select
    /// <summary>Main menu, Start, and the wait before character select reads the players.</summary>
    static CharacterSelectMenu OpenCharacterSelect()
    {
        // The 0.2 s wait matches the one in the main menu test before character select takes
        // input.
        Choose(StartAtMainMenu().startGameButton);
        Run(0.2f);
        return Object.FindObjectOfType<CharacterSelectMenu>();
    }

    static Sprite Portrait(CharacterSelectMenu menu, int player)
    {
        // The portrait's sprite name is what tests compare: the character's name while browsing,
        // and the name plus " (chosen)" once locked.
        return Part(menu, "P" + player + "Portrait").GetComponent<Image>().sprite;
    }

    [Fact]
    public void OnePlayerJoinsSwapsLocksAndStartsTheFirstFloor()
    {
        CharacterSelectMenu menu = OpenCharacterSelect();

        // The first submit joins player 1 showing Groom; the second submit, after one nudge right,
        // locks Bride and shows ReadyPrompt.
        Press(P1, "UISubmit");
        Assert.Equal("Groom", Portrait(menu, 1).name);
        Push(P1, "UIHorizontal", 1);
        Assert.Equal("Bride", Portrait(menu, 1).name);
        Press(P1, "UISubmit");
        Assert.Equal("Bride (chosen)", Portrait(menu, 1).name);
        Assert.True(Part(menu, "ReadyPrompt").activeSelf);

        // A further submit once every joined player is locked starts the run.
        Press(P1, "UISubmit");
        Assert.Null(Object.FindObjectOfType<CharacterSelectMenu>());
        Assert.Equal("Bride", PlayerInputManager.Instance.player1CharacterType);
        // A player who never joined is stored as an empty string, not null.
        Assert.Equal("", PlayerInputManager.Instance.player2CharacterType);
        Run(0.1f);
        // The first floor's scene is loaded within 0.1 s; the player object only exists after
        // WaitForFloorStart.
        Assert.Equal(GameAssets.FloorScenes[0], SceneManager.loadedSceneName);
        TestWorld.WaitForFloorStart();
        Assert.Equal("Bride", GameCoordinator.Instance.player1.characterName);
        Assert.False(GameCoordinator.Instance.isTwoPlayer);
    }

    [Fact]
    public void TwoPlayersCannotLockTheSameCharacter()
    {
        CharacterSelectMenu menu = OpenCharacterSelect();
        Press(P1, "UISubmit");
        // Player 2 joins on Bride, steps left to Groom, and then player 1 locks Groom, which dims
        // player 2's portrait to half alpha.
        Press(P2, "UISubmit");
        Assert.Equal("Bride", Portrait(menu, 2).name);
        Push(P2, "UIHorizontal", -1);
        Press(P1, "UISubmit");
        Assert.Equal(0.5f, Part(menu, "P2Portrait").GetComponent<Image>().color.a);

        // Player 1 alone cannot start while player 2 has joined but not locked.
        Press(P1, "UISubmit");
        Assert.NotNull(Object.FindObjectOfType<CharacterSelectMenu>());

        // A then of 0 checks the error clip on the very next frames, before the short sound can
        // end; locking a character already taken leaves player 2 unlocked on Groom.
        Press(P2, "UISubmit", 0);
        Assert.True(Playing("menuErrorClip"));
        Assert.Equal("Groom", Portrait(menu, 2).name);

        Push(P2, "UIHorizontal", 1);
        // After moving to Bride the lock succeeds, and player 2's next submit starts the game for
        // both.
        Press(P2, "UISubmit");
        Assert.Equal("Bride (chosen)", Portrait(menu, 2).name);
        Press(P2, "UISubmit");

        Assert.Equal("Groom", PlayerInputManager.Instance.player1CharacterType);
        Assert.Equal("Bride", PlayerInputManager.Instance.player2CharacterType);
        Assert.True(GameCoordinator.Instance.isTwoPlayer);
    }

    [Fact]
    public void BackUnlocksFirstThenLeavesForTheMainMenu()
    {
        CharacterSelectMenu menu = OpenCharacterSelect();
        Press(P1, "UISubmit");
        Press(P1, "UISubmit");

        // The first cancel only unlocks: the portrait returns to the plain name and ReadyPrompt
        // hides, with the menu still open.
        Press(P1, "UICancel");
        Assert.Equal("Groom", Portrait(menu, 1).name);
        Assert.False(Part(menu, "ReadyPrompt").activeSelf);
        Assert.NotNull(Object.FindObjectOfType<CharacterSelectMenu>());

        // A cancel with nothing locked leaves for the main menu and leaves gameStarted false.
        Press(P1, "UICancel");
        Assert.Null(Object.FindObjectOfType<CharacterSelectMenu>());
        Assert.NotNull(Object.FindObjectOfType<MainMenu>());
        Assert.False(PlayerInputManager.Instance.gameStarted);
    }
    #endregion

    #region Options
    [Fact]
    public void OptionsAreKeptAndShownAgainAfterARestart()
    {
        Choose(StartAtMainMenu().optionsButton);
        OptionsMenu options = Object.FindObjectOfType<OptionsMenu>();
        Slider music = Part(options, "MUSIC").GetComponent<Slider>();
        Slider effects = Part(options, "SOUND EFFECTS").GetComponent<Slider>();
        // Music is the first selected option, so a left push lowers it directly.
        Assert.Same(music.gameObject, Selected);

        // Music goes down one step, selection moves down to sound effects, and effects go down two
        // steps, which leaves effects below music and both below 0 dB.
        Push(P1, "UIHorizontal", -1);
        Push(P1, "UIVertical", -1);
        Push(P1, "UIHorizontal", -1);
        Push(P1, "UIHorizontal", -1);
        // The mixer receives 20·log10 of the slider value; a slider at 0.5 gives about -6.02 dB
        // and 1 gives 0 dB.
        Assert.Equal(Mathf.Log10(music.value) * 20, Mixer("MusicVolume"));
        Assert.Equal(Mathf.Log10(effects.value) * 20, Mixer("SFXVolume"));
        Assert.True(Mixer("SFXVolume") < Mixer("MusicVolume") && Mixer("MusicVolume") < 0);
        // Each Choose ends in a submit, so this flips fullscreen off, vsync off, moves the
        // controller setting to its next value and turns player 2's auto-fire on.
        Choose(Part(options, "FULLSCREEN").GetComponent<Toggle>());
        Choose(Part(options, "VSYNC").GetComponent<Toggle>());
        Choose(Part(options, "CONTROLLER").GetComponent<Button>());
        Choose(Part(options, "P2 AUTO-FIRE").GetComponent<Toggle>());
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Choose(options.exitMenuButton);

        float musicLevel = music.value, effectsLevel = effects.value;
        // Reset and Build act as a relaunch; the mixer already holds the saved music level before
        // any menu opens.
        EngineLoop.Reset();
        TestWorld.Build();
        Assert.Equal(Mathf.Log10(musicLevel) * 20, Mixer("MusicVolume"));
        Choose(StartAtMainMenu().optionsButton);
        options = Object.FindObjectOfType<OptionsMenu>();
        Assert.Equal(musicLevel, Part(options, "MUSIC").GetComponent<Slider>().value);
        Assert.Equal(effectsLevel, Part(options, "SOUND EFFECTS").GetComponent<Slider>().value);
        Assert.False(Part(options, "FULLSCREEN").GetComponent<Toggle>().isOn);
        Assert.False(Part(options, "VSYNC").GetComponent<Toggle>().isOn);
        // Part returns the first object named Value in depth-first order, which is taken to be the
        // controller row's label.
        Assert.Equal("PLAYSTATION", Part(options, "Value").GetComponent<Text>().text);
        Assert.True(Part(options, "P2 AUTO-FIRE").GetComponent<Toggle>().isOn);
        Assert.False(Part(options, "P1 AUTO-FIRE").GetComponent<Toggle>().isOn);
        // Erase Data is shown when options are opened from the main menu, unlike from the pause
        // menu.
        Assert.True(Part(options, "ERASE DATA").activeSelf);
    }

    [Fact]
    public void EraseDataResetsProgressAndTutorialsButKeepsHighScores()
    {
        // Stamping the current version keeps boot from wiping the save, so the erase is what
        // resets it.
        ES3.Save("VersionNumber", Application.version);
        ES3.Save("HasSaveData", true);
        ES3.Save("FurthestFloorReached", 3);
        ES3.Save("HasShownDashOverlay", true);
        ES3.Save("Crystals", 120);
        ES3.Save("TwoPlayerLocalHighScore", 4000);
        Choose(StartAtMainMenu().optionsButton);
        // Checked before erasing so the reset to 0 below is shown to come from Erase Data.
        Assert.Equal(3, GameCoordinator.Instance.furthestFloorReached);

        Choose(Part(Object.FindObjectOfType<OptionsMenu>(), "ERASE DATA").GetComponent<Button>());

        // Erasing clears progress, tutorial flags and crystals both in memory and in ES3, while
        // the two-player high score is kept in both.
        Assert.False(GameCoordinator.Instance.hasShownDashOverlay);
        Assert.False(ES3.Load<bool>("HasShownDashOverlay"));
        Assert.False(ES3.Load<bool>("HasSaveData"));
        Assert.Equal(0, ES3.Load<int>("FurthestFloorReached"));
        Assert.Equal(0, CurrencyContainer.Instance.totalCrystalCount);
        Assert.Equal(4000, GameCoordinator.Instance.twoPlayerLocalHighScore);
        Assert.Equal(4000, ES3.Load<int>("TwoPlayerLocalHighScore"));
        Assert.True(Playing("eraseDataClip"));
    }
    #endregion

    #region Pause
    static PauseMenu Pause()
    {
        // Returns null if the Pause press did not open a menu.
        Press(P1, "Pause");
        return Object.FindObjectOfType<PauseMenu>();
    }

    [Fact]
    public void PauseStopsTimeAndResumeStartsItAgain()
    {
        PlayerController groom = TestWorld.StartRun();
        PauseMenu pause = Pause();
        // Pausing sets the time scale to 0 and disables the player's controls, with the resume
        // button selected.
        Assert.Equal(0, Time.timeScale);
        Assert.False(groom.controlsEnabled);
        Assert.Same(pause.exitMenuButton.gameObject, Selected);

        Choose(pause.controlsButton);
        // While the controls overlay shows, no PauseMenu is found active; a Fire press closes the
        // overlay and brings the pause menu back with Controls selected.
        Assert.Null(Object.FindObjectOfType<PauseMenu>());
        Assert.True(Part(Object.FindObjectOfType<ControlsOverlay>(), "P1Keyboard").activeSelf);
        Press(P1, "Fire");
        Assert.Null(Object.FindObjectOfType<ControlsOverlay>());
        Assert.Same(pause.controlsButton.gameObject, Selected);

        Choose(pause.optionsButton);
        OptionsMenu options = Object.FindObjectOfType<OptionsMenu>();
        // From the pause menu Erase Data is hidden.
        Assert.False(Part(options, "ERASE DATA").activeSelf);
        Choose(Part(options, "P1 AUTO-FIRE").GetComponent<Toggle>());
        Assert.True(groom.autoFire);
        // Auto-fire applies to the live player at once and is stored in PlayerPrefs under
        // P1AutoFire, not in ES3.
        Assert.Equal(1, PlayerPrefs.GetInt("P1AutoFire"));
        Choose(options.exitMenuButton);
        Assert.NotNull(Object.FindObjectOfType<PauseMenu>());
        // Leaving options returns to the pause menu with time still stopped.
        Assert.Equal(0, Time.timeScale);

        Choose(pause.exitMenuButton);
        Assert.Null(Object.FindObjectOfType<PauseMenu>());
        Assert.Equal(1, Time.timeScale);
        Assert.True(groom.controlsEnabled);
    }

    [Fact]
    public void RestartAsksToConfirmAndYesStartsTheRunOver()
    {
        PlayerController groom = TestWorld.StartRun();
        // Run progress is set up first so the restart is seen to clear perks, floors beaten and
        // run crystals.
        PerkContainer.Instance.AddPerk(GameAssets.PerkCards[0]);
        GameCoordinator.Instance.floorsBeatenThisRun = 1;
        CurrencyContainer.Instance.runCrystalCount = 40;
        PauseMenu pause = Pause();

        Choose(pause.restartLevelButton);
        Assert.Equal("ARE YOU SURE YOU WANT TO RESTART?", pause.confirmationText.text);
        // The confirmation opens with No selected, so an accidental submit does not restart.
        Assert.Same(pause.noButton.gameObject, Selected);
        Choose(pause.noButton);
        // Choosing No puts the pause buttons back and hides Yes.
        Assert.True(pause.restartLevelButton.gameObject.activeSelf);
        Assert.False(pause.yesButton.gameObject.activeSelf);

        Choose(pause.restartLevelButton);
        Choose(pause.yesButton);
        Assert.Null(Object.FindObjectOfType<PauseMenu>());
        Assert.Empty(PerkContainer.Instance.collectedPerkList);
        Assert.Equal(0, GameCoordinator.Instance.floorsBeatenThisRun);
        Assert.Equal(0, CurrencyContainer.Instance.runCrystalCount);

        PlayerController restarted = TestWorld.WaitForFloorStart();
        // Unity's bool conversion: the old player has been destroyed and a new Groom is on the
        // first floor.
        Assert.False(groom);
        Assert.Equal("Groom", restarted.characterName);
        Assert.Equal(GameAssets.FloorScenes[0], SceneManager.loadedSceneName);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void QuitAsksToConfirmAndYesGoesToTheMainMenu()
    {
        TestWorld.StartRun();
        PauseMenu pause = Pause();
        Choose(pause.quitToMainMenuButton);
        Assert.Equal("ARE YOU SURE YOU WANT TO QUIT?", pause.confirmationText.text);
        Choose(pause.yesButton);
        // The main menu scene needs a few frames to load after Yes.
        Run(0.1f);

        Assert.Equal(GameAssets.MainMenuScene, SceneManager.loadedSceneName);
        Assert.NotNull(Object.FindObjectOfType<MainMenu>());
        Assert.Null(Object.FindObjectOfType<GamePanel>());
        // Quitting ends the game session as well: the in-run GamePanel is gone and gameStarted is
        // false.
        Assert.False(PlayerInputManager.Instance.gameStarted);
    }
    #endregion

    #region First play and tutorials
    [Fact]
    public void FirstPlayShowsStartThenControlsThenPauseOnlyOnce()
    {
        PlayerController groom = TestWorld.StartRun(firstPlay: true);
        // The start overlay appears between 1.9 and 2.1 s into a first play, freezes time and
        // writes both save flags when shown.
        Run(1.9f);
        Assert.Null(Object.FindObjectOfType<StartOverlay>());
        Run(0.2f);
        Assert.NotNull(Object.FindObjectOfType<StartOverlay>());
        Assert.Equal(0, Time.timeScale);
        Assert.False(groom.controlsEnabled);
        Assert.True(ES3.Load<bool>("HasShownStartOverlay"));
        Assert.True(ES3.Load<bool>("HasSaveData"));

        // Fire moves from the start overlay to the controls overlay; the next Fire leaves the
        // pause menu up, and resuming there gives back time and controls.
        Press(P1, "Fire");
        Assert.Null(Object.FindObjectOfType<StartOverlay>());
        Assert.NotNull(Object.FindObjectOfType<ControlsOverlay>());
        Press(P1, "Fire");
        Choose(Object.FindObjectOfType<PauseMenu>().exitMenuButton);
        Assert.Equal(1, Time.timeScale);
        Assert.True(groom.controlsEnabled);

        // A relaunch with the same first-play setup does not show the start overlay again, because
        // HasShownStartOverlay was saved.
        EngineLoop.Reset();
        TestWorld.StartRun(firstPlay: true);
        Run(2.5f);
        Assert.Null(Object.FindObjectOfType<StartOverlay>());
        Assert.Null(Object.FindObjectOfType<FadeOutOpening>());
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void PowerTutorialFreezesPlayOnceAndTheSuperEndsIt()
    {
        PlayerController groom = TestWorld.StartRun();
        PlayerSuper power = groom.GetComponent<PlayerSuper>();
        // This call makes PowerOverlay appear within 0.1 s, with time stopped and the flag saved.
        power.ReduceSuperByDamage(1000, true);
        Run(0.1f);
        Assert.NotNull(Object.FindObjectOfType<PowerOverlay>());
        Assert.Equal(0, Time.timeScale);
        Assert.True(ES3.Load<bool>("HasShownPowerOverlay"));

        // Super pressed at once does not close the overlay; after a further second the same press
        // closes it and starts the super.
        Press(P1, "Super");
        Assert.NotNull(Object.FindObjectOfType<PowerOverlay>());
        Run(1f);
        Press(P1, "Super");
        Assert.Null(Object.FindObjectOfType<PowerOverlay>());
        Assert.True(power.superInProgress);
        Assert.Equal(1, Time.timeScale);
        Assert.True(groom.controlsEnabled);

        // After the super has run out, the same trigger no longer opens the overlay, because it
        // shows only once.
        Run(power.superDuration + 1);
        power.ReduceSuperByDamage(1000, true);
        Run(0.1f);
        Assert.Null(Object.FindObjectOfType<PowerOverlay>());
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ReviveTutorialFreezesPlayWhenAPartnerFallsAndSubmitEndsIt()
    {
        PlayerController groom = TestWorld.StartRun("Groom", "Bride");
        // 100 damage drops player 1, which opens the revive overlay while player 2 is still up.
        groom.GetComponent<PlayerHealth>().PlayerWasHit(100);
        Run(0.1f);
        Assert.NotNull(Object.FindObjectOfType<ReviveOverlay>());
        Assert.Equal(0, Time.timeScale);
        Assert.True(ES3.Load<bool>("HasShownReviveOverlay"));

        Run(1f);
        // Only player 2's submit closes it; player 1's is ignored.
        Press(P1, "UISubmit");
        Assert.NotNull(Object.FindObjectOfType<ReviveOverlay>());
        Press(P2, "UISubmit");
        Assert.Null(Object.FindObjectOfType<ReviveOverlay>());
        Assert.Equal(1, Time.timeScale);
        Assert.True(GameCoordinator.Instance.player2.controlsEnabled);
    }

    static T WaitFor<T>() where T : Object
    {
        // Waits at most 400 frames, about 6.7 s, and returns null if T never appears.
        for (int i = 0; i < 400 && !Object.FindObjectOfType<T>(); i++)
        {
            Run(Step);
        }
        return Object.FindObjectOfType<T>();
    }

    [Fact]
    public void TurretThenDashTutorialsFreezePlayWhenARoomStartsAndEndOnlyByTheirAction()
    {
        // newPlayer true starts the run with the tutorials not yet seen.
        PerkShopTests.RunWithOneEnemy(1, true);
        Assert.NotNull(WaitFor<MineTurretOverlay>());
        Assert.Equal(0, Time.timeScale);
        // The turret tutorial comes first; the dash tutorial must not appear with it.
        Assert.Null(Object.FindObjectOfType<DashOverlay>());
        Run(1f);
        // Fire does not end the turret tutorial; only Ability does, and it places exactly one
        // PlayerItem.
        Press(P1, "Fire");
        Assert.NotNull(Object.FindObjectOfType<MineTurretOverlay>());
        Press(P1, "Ability");
        Assert.Null(Object.FindObjectOfType<MineTurretOverlay>());
        Assert.Single(Object.FindObjectsOfType<PlayerItem>());
        Assert.Equal(1, Time.timeScale);

        // A relaunch: the turret tutorial was recorded as shown, so this room start brings up the
        // dash tutorial instead.
        EngineLoop.Reset();
        PerkShopTests.RunWithOneEnemy(1, true);
        Assert.NotNull(WaitFor<DashOverlay>());
        Assert.Null(Object.FindObjectOfType<MineTurretOverlay>());
        Run(1f);
        // A Dash press with no move direction leaves the overlay up; with the move axis held right
        // the dash happens, the overlay closes and the player is on the PlayerInvincible layer.
        Press(P1, "Dash");
        Assert.NotNull(Object.FindObjectOfType<DashOverlay>());
        P1.SetAxis("Move Horizontal", 1);
        Press(P1, "Dash");
        Assert.Null(Object.FindObjectOfType<DashOverlay>());
        Assert.True(ES3.Load<bool>("HasShownDashOverlay"));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(LayerMask.NameToLayer("PlayerInvincible"), GameCoordinator.Instance.player1.gameObject.layer);
    }
    #endregion

    #region Death screen and credits
    /// <summary>The number a row of digit images shows (ones first, as the menu draws them).</summary>
    static int Digits(Component menu, string row)
    {
        // Each sprite name is put in front of the text built so far, which reverses the ones-first
        // order of the children; sprites 4, 3, 2, 1 become "1234".
        string digits = "";
        foreach (Transform digit in Part(menu, row).transform)
        {
            digits = digit.GetComponent<Image>().sprite.name + digits;
        }
        // Throws if any digit sprite's name is not a number.
        return int.Parse(digits);
    }

    [Fact]
    public void DeathScreenCountsTheScoreUpAndStoresAHigherHighScore()
    {
        ES3.Save("OnePlayerLocalHighScore", 1000);
        PlayerController groom = TestWorld.StartRun();
        GUIContainer.Instance.ScoreGUI.IncreaseLeftScore(1234);
        groom.GetComponent<PlayerHealth>().PlayerWasHit(100);
        Run(0.1f);
        DeathMenu menu = Object.FindObjectOfType<DeathMenu>();
        // The shown score counts up from 0, and player 2's row is hidden in a one-player run.
        Assert.Equal(0, Digits(menu, "P1Score"));
        Assert.False(Part(menu, "P2Score").activeSelf);

        Run(0.5f);
        int partWay = Digits(menu, "P1Score");
        // After half a second the count is between 50 and 1233, so it is still counting; after
        // another second it has reached 1234.
        Assert.InRange(partWay, 50, 1233);
        Run(1f);
        Assert.Equal(1234, Digits(menu, "P1Score"));
        Assert.Equal(1234, Digits(menu, "HighScore"));
        Assert.Equal(1234, ES3.Load<int>("OnePlayerLocalHighScore"));
        // The two-player key was never written, so the default of 0 is returned.
        Assert.Equal(0, ES3.Load("TwoPlayerLocalHighScore", 0));

        Choose(menu.restartLevelButton);
        // Restart from the death screen brings a new player object onto the floor.
        Assert.NotSame(groom, TestWorld.WaitForFloorStart());
        Assert.Null(Object.FindObjectOfType<DeathMenu>());
    }

    [Fact]
    public void TwoPlayerHighScoreIsKeptApartAndTakesTheBetterPlayersScore()
    {
        ES3.Save("OnePlayerLocalHighScore", 5000);
        ES3.Save("TwoPlayerLocalHighScore", 900);
        PlayerController groom = TestWorld.StartRun("Groom", "Bride", returning: true);
        GUIContainer.Instance.ScoreGUI.IncreaseLeftScore(300);
        GUIContainer.Instance.ScoreGUI.IncreaseRightScore(1000);
        groom.GetComponent<PlayerHealth>().PlayerWasHit(100);
        Run(0.1f);
        // With player 2 still standing, player 1 falling does not end the run.
        Assert.Null(Object.FindObjectOfType<DeathMenu>());
        GameCoordinator.Instance.player2.GetComponent<PlayerHealth>().PlayerWasHit(100);
        Run(2f);

        DeathMenu menu = Object.FindObjectOfType<DeathMenu>();
        Assert.Equal(300, Digits(menu, "P1Score"));
        Assert.Equal(1000, Digits(menu, "P2Score"));
        // The two-player high score takes the better of the two scores (1000 beats 900), and the
        // one-player score of 5000 is left alone.
        Assert.Equal(1000, Digits(menu, "HighScore"));
        Assert.Equal(1000, ES3.Load<int>("TwoPlayerLocalHighScore"));
        Assert.Equal(5000, ES3.Load<int>("OnePlayerLocalHighScore"));

        Choose(menu.quitGameButton);
        Assert.True(Application.isQuitRequested);
        // The quit request does not close the menu, so Quit to Main Menu can still be chosen.
        Choose(menu.quitToMainMenuButton);
        Run(0.1f);
        Assert.NotNull(Object.FindObjectOfType<MainMenu>());
    }

    [Fact]
    public void CreditsScrollFasterWhileAButtonIsHeldAndEndInTheMainMenu()
    {
        Choose(StartAtMainMenu().creditsButton);
        // The scrolling rect is found by name under the MenuCanvas.
        RectTransform credits = (RectTransform)Part(Object.FindObjectOfType<MenuCanvas>(), "CreditsContainer").transform;
        Run(3f);
        float start = credits.anchoredPosition.y;
        Run(1f);
        // slow is the distance scrolled in one second at normal speed and must be positive.
        float slow = credits.anchoredPosition.y - start;
        Assert.True(slow > 0);
        P1.SetButton("Fire", true);
        Run(0.25f);
        P1.SetButton("Fire", false);
        // Holding Fire for 0.25 s must cover 2.5 times the distance of one normal second, within
        // one decimal place, which is ten times the normal speed.
        Assert.Equal(2.5f * slow, credits.anchoredPosition.y - start - slow, 1);

        // The credits end by themselves and return to the main menu scene.
        Run(3.5f);
        Assert.Equal(GameAssets.MainMenuScene, SceneManager.loadedSceneName);
        Assert.NotNull(Object.FindObjectOfType<MainMenu>());
    }

    [Fact]
    public void CreditsAfterAFinishedRunEndInTheGameOverMenu()
    {
        PlayerController groom = TestWorld.StartRun();
        // Credits shown from inside a run end in the game-over menu instead of the main menu.
        MenuPresenter.Instance.ShowCredits();
        Run(0.1f);
        Assert.Equal(GameAssets.CreditsScene, SceneManager.loadedSceneName);
        // Fire is held to speed through the credits within four seconds.
        P1.SetButton("Fire", true);
        Run(4f);
        P1.SetButton("Fire", false);
        Run(0.1f);

        GameOverMenu menu = Object.FindObjectOfType<GameOverMenu>();
        Assert.NotNull(menu);
        // The game-over menu opens with Restart selected, and restarting keeps the character.
        Assert.Same(menu.restartLevelButton.gameObject, Selected);
        Choose(menu.restartLevelButton);
        Assert.Equal("Groom", TestWorld.WaitForFloorStart().characterName);
    }
    #endregion
}
