/*
 * Covers the perk menu that opens after a level up, the status view of collected cards and the
 * shop keeper's dialogue choices: upgrade, hint, warp and talk. It borrows FrontEndTests' input
 * helpers through using static, so every choice goes through UI navigation and a submit.
 * RunWithOneEnemy builds a floor whose start room sends one enemy, and RunWithShop seeds the save
 * and adds a keeper with an InteractableObject and a ShopPresenter. Each step is followed through
 * the perk menu's Prompt text or the dialog box's line, and its result is checked in ES3,
 * CurrencyContainer and PerkContainer.
 */
using System.Linq;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FrontEndTests;
using Dir = HallwayTrigger.HallwayTriggerDirection;

public class PerkShopTests : GameTest
{
    #region Helpers
    /// <summary>
    /// A run (a returning player's: tutorials seen, unless new) whose first room sends one enemy
    /// worth that experience and leaves to the right; returns the enemy once it is in the room.
    /// </summary>
    internal static Enemy RunWithOneEnemy(int experience, bool newPlayer = false)
    {
        // The world is built before the enemy template is made so TestEnemies has a world to
        // create it in.
        TestWorld.Build();
        Enemy bug = TestEnemies.Enemy<Enemy>("Bug", 1f);
        bug.experienceValue = experience;
        // The start room has no entrance and one exit to the right, leading to a boss room entered
        // from the left.
        RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
        TestFloor.Enemies(start, bug, 1, 1, new Vector2Int(1, 1));
        // The last argument is the returning flag, so newPlayer true leaves the tutorials unseen.
        TestWorld.StartRun("Groom", "", () => TestFloor.Floor(start, null, TestFloor.Room("Boss", Dir.Left, Dir.None), 0), !newPlayer);
        // Waits up to 300 frames, five seconds, for the Enemy pool to hold its first spawn.
        for (int i = 0; i < 300 && PoolManager.Pools["Enemy"].Count == 0; i++)
        {
            Run(Step);
        }
        return PoolManager.Pools["Enemy"][0].GetComponent<Enemy>();
    }

    /// <summary>
    /// The way right counts as open once the room's right wall has its component disabled.
    /// </summary>
    static bool RightWayOpen => !TestFloor.Wall(GameCoordinator.Instance.activeRoom, Dir.Right).enabled;

    internal static CardButton[] Cards => Object.FindObjectOfType<PerkMenu>().GetComponentsInChildren<CardButton>();

    static string Prompt => Part(Object.FindObjectOfType<PerkMenu>(), "Prompt").GetComponent<Text>().text;

    /// <summary>Picks the card (through the UI) and lets its flip clip play out.</summary>
    internal static void Flip(CardButton card)
    {
        Choose(card.GetComponent<Button>());
        // 0.6 s lets the card's flip clip finish before the next input.
        Run(0.6f);
    }
    #endregion

    #region Level up
    [Fact]
    public void ARoomEndingWithAFullBarOpensThePerkMenuToRevealThenAwakenACard()
    {
        // 250 experience is enough to fill the first bar.
        Enemy bug = RunWithOneEnemy(250);
        PerkContainer.Instance.AddPerk(GameAssets.PerkCards[4]);
        Hit(bug, 100);
        // The perk menu opens between 1.9 and 2.1 s after the kill, with time stopped and the
        // right way still closed.
        Run(1.9f);
        Assert.Null(Object.FindObjectOfType<PerkMenu>());
        Run(0.2f);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("FIRST, WHICH CARD DO YOU WANT TO REVEAL?", Prompt);
        Assert.False(RightWayOpen);

        CardButton first = Cards[0];
        Flip(first);
        Assert.Equal(first.perk.perkName, Prompt);
        // Submit confirms the revealed card; the next step asks for a card to awaken, and the card
        // added at the start is still the only one collected.
        Press(P1, "UISubmit");
        Run(0.6f);
        Assert.Equal("NOW, WHICH CARD'S POWER DO YOU WANT TO AWAKEN?", Prompt);
        Assert.Single(PerkContainer.Instance.collectedPerkList);

        CardButton heart = Cards.First(card => card.perk.perkType == Perk.PerkType.HeartContainer);
        PlayerHealth health = GameCoordinator.Instance.player1.GetComponent<PlayerHealth>();
        // Health drops by 1 first so current and maximum differ: after the heart card the maximum
        // rises by one and current ends at the old maximum.
        health.PlayerWasHit(1);
        float max = health.maximumHealth;
        Flip(heart);
        Run(0.6f);
        Assert.Contains(heart.perk, PerkContainer.Instance.collectedPerkList);
        // With the card added at the start, HasMatchTwoBonus reports 50 for BounceDamage.
        Assert.Equal(50, PerkContainer.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.BounceDamage));
        Assert.Equal(max + 1, health.maximumHealth);
        Assert.Equal(max, health.currentHealth);
        Assert.Equal("PRESS ANY BUTTON TO CONTINUE", Prompt);
        Assert.Single(Cards);

        // Any button closes the menu; 0.15 s gives it time to go before the doors and time are
        // checked.
        Press(P1, "Fire", 0.15f);
        Assert.Null(Object.FindObjectOfType<PerkMenu>());
        Assert.Equal(1, Time.timeScale);
        Assert.True(RightWayOpen);
        // The 50 left over from 250 after a 200-point first level, out of 300 for the next: 50/300
        // ≈ 0.167.
        Assert.Equal(50f / 300f, GUIContainer.Instance.XPGUI.leftXPBar.fillAmount, 3);
    }

    [Fact]
    public void ExperienceIsScaledByFloorsBeatenAndThanksABunchAndABarShortOfFullOpensTheDoors()
    {
        Enemy bug = RunWithOneEnemy(40);
        GameCoordinator.Instance.floorsBeatenThisRun = 2;
        PerkContainer.Instance.AddPerk(GameAssets.PerkCards.First(card => card.perkType == Perk.PerkType.ThanksABunch));
        Hit(bug, 100);
        Run(0.1f);

        // 40 x 1.25 (a 25% card) = 50, x 1.5 per floor beaten x 2 = 150 of 200.
        Assert.Equal(0.75f, GUIContainer.Instance.XPGUI.leftXPBar.fillAmount, 3);
        // A bar short of full opens the way at once, and no perk menu follows even 2.5 s later.
        Assert.True(RightWayOpen);
        Run(2.5f);
        Assert.Null(Object.FindObjectOfType<PerkMenu>());
    }

    [Fact]
    public void StatusShowsTheCollectedCardsAndTheirDetailsAndCancelLeavesIt()
    {
        TestWorld.StartRun();
        Perk kept = GameAssets.PerkCards[7];
        PerkContainer.Instance.AddPerk(kept);
        // Status stops time and selects the owned card, showing its name.
        Press(P1, "Status");
        Assert.Equal(0, Time.timeScale);
        CardButton card = Cards.First(c => c.perk == kept);
        Assert.Same(card.gameObject, Selected);
        Assert.Equal(kept.perkName, Prompt);

        CardButton other = Cards.First(c => c.perk != kept);
        // An unowned card shows ??? and plays the error clip.
        Choose(other.GetComponent<Button>());
        Assert.Equal("???", Prompt);
        Assert.True(Playing("menuErrorClip"));

        // Choosing the owned card shows its description alone; the first cancel goes back to every
        // perk card, still paused.
        Choose(card.GetComponent<Button>());
        Assert.Equal(kept.perkDescription, Part(Object.FindObjectOfType<PerkMenu>(), "PerkDescription").GetComponent<Text>().text);
        Assert.Single(Cards);
        Press(P1, "UICancel");
        Assert.Equal(GameAssets.PerkCards.Count, Cards.Length);
        Assert.Equal(0, Time.timeScale);

        // The second cancel closes status and gives controls back.
        Press(P1, "UICancel");
        Assert.Null(Object.FindObjectOfType<PerkMenu>());
        Assert.Equal(1, Time.timeScale);
        Assert.False(PlayerInputManager.Instance.statusInProgress);
        Assert.True(GameCoordinator.Instance.player1.controlsEnabled);
    }
    #endregion

    #region Shop
    /// <summary>
    /// A run whose floors hold the shop keeper to the right of the players, with that save: crystals
    /// banked and the furthest floor reached.
    /// </summary>
    static InteractableObject RunWithShop(int crystals, int furthestFloor = 0, bool shopSeen = false)
    {
        // Assigned inside the floor callback, so the returned value is null unless the floor has
        // been built.
        InteractableObject npc = null;
        // Stamping the current version keeps boot from wiping the seeded save.
        ES3.Save("VersionNumber", Application.version);
        ES3.Save("Crystals", crystals);
        ES3.Save("FurthestFloorReached", furthestFloor);
        ES3.Save("ShouldShowShop", shopSeen);
        TestWorld.StartRun(returning: true, floor: () =>
        {
            GameObject keeper = new GameObject("Keeper");
            // The keeper starts inactive; whether it appears is left to the game.
            keeper.SetActive(false);
            keeper.transform.position = new Vector3(4, 0, 0);
            // A trigger collider, so walking into its range shows the prompt without blocking the
            // player.
            keeper.AddComponent<BoxCollider2D>().isTrigger = true;
            GameObject prompt = new GameObject("Prompt");
            prompt.transform.SetParent(keeper.transform, false);
            prompt.AddComponent<SpriteRenderer>();
            prompt.SetActive(false);
            npc = keeper.AddComponent<InteractableObject>();
            GameAssets.Set(npc, "interactPrompt", prompt);
            GameAssets.Set(npc, "keyboardKeySprite", new Sprite { name = "E" });
            // The ShopPresenter is handed the keeper object through its shop field.
            GameAssets.Set(new GameObject("ShopPresenter").AddComponent<ShopPresenter>(), "shop", keeper);
        });
        Run(Step);
        return npc;
    }

    static DialogBox Box => Object.FindObjectOfType<DialogBox>();

    /// <summary>
    /// Joins speaker and text as "NAME: text", the form the assertions compare against.
    /// </summary>
    static string Line => Part(Box, "Name").GetComponent<Text>().text + ": " + Part(Box, "Dialogue").GetComponent<TextMeshProUGUI>().text;

    /// <summary>Walks player 1 right until the keeper's prompt shows (the keeper is 5 units away).</summary>
    static GameObject WalkToKeeper()
    {
        GameObject prompt = Part(Object.FindObjectOfType<InteractableObject>(), "Prompt");
        P1.SetAxis("Move Horizontal", 1);
        // At most 90 frames, 1.5 s of walking, before giving up.
        for (int i = 0; i < 90 && !prompt.activeSelf; i++)
        {
            Run(Step);
        }
        // The axis is released and one frame run so the player stops inside the keeper's range.
        P1.SetAxis("Move Horizontal", 0);
        Run(Step);
        return prompt;
    }

    /// <summary>Walks player 1 to the keeper, interacts and submits through the lines to the choices.</summary>
    static DialogChoicesMenu OpenShop()
    {
        WalkToKeeper();
        Press(P1, "Interact");
        // Up to ten submits skip through any lines before the choices; returns null if they never
        // appear.
        for (int i = 0; i < 10 && !Object.FindObjectOfType<DialogChoicesMenu>(); i++)
        {
            Press(P1, "UISubmit");
        }
        return Object.FindObjectOfType<DialogChoicesMenu>();
    }

    [Fact]
    public void TheKeeperShowsOnceCrystalsWereEverHeld()
    {
        // With no crystals and no saved flag the keeper stays hidden; the saved flag alone shows
        // it, and holding crystals shows it and saves the flag.
        Assert.False(RunWithShop(0).gameObject.activeSelf);
        EngineLoop.Reset();
        Assert.True(RunWithShop(0, 0, true).gameObject.activeSelf);
        EngineLoop.Reset();
        Assert.True(RunWithShop(10).gameObject.activeSelf);
        Assert.True(ES3.Load<bool>("ShouldShowShop"));
    }

    [Fact]
    public void WalkingNearTheKeeperAndInteractingTypesOutTheIntroOnlyTheFirstTime()
    {
        Assert.False(Part(RunWithShop(10), "Prompt").activeSelf);
        GameObject prompt = WalkToKeeper();
        Assert.True(prompt.activeSelf);

        Press(P1, "Interact");
        // Interacting hides the prompt and takes the player's controls while the dialogue runs.
        Assert.False(prompt.activeSelf);
        Assert.False(GameCoordinator.Instance.player1.controlsEnabled);
        Assert.Equal("NIVA: Oh! A visitor. Few climb this far.", Line);
        TextMeshProUGUI text = Part(Box, "Dialogue").GetComponent<TextMeshProUGUI>();
        // Text is typed out: only 1 to 5 characters show just after opening, and all show two
        // seconds later.
        Assert.InRange(text.maxVisibleCharacters, 1, 5);
        Run(2f);
        Assert.Equal(text.text.Length, text.maxVisibleCharacters);

        Press(P1, "UISubmit");
        Assert.Equal("GROOM: Who are you?", Line);
        // A submit while a line is still typing completes it instead of moving on; the next submit
        // reaches the choices and saves dialogue step 1.
        Press(P1, "UISubmit");
        Assert.Equal(text.text.Length, text.maxVisibleCharacters);
        Assert.Null(Object.FindObjectOfType<DialogChoicesMenu>());
        Press(P1, "UISubmit");
        Assert.NotNull(Object.FindObjectOfType<DialogChoicesMenu>());
        Assert.Equal(1, ES3.Load<int>("ShopDialogueStep"));

        // Cancel closes the dialogue; interacting again gives the shorter greeting for a returning
        // visitor.
        Press(P1, "UICancel", 0.15f);
        Assert.Null(Box);
        Assert.True(GameCoordinator.Instance.player1.controlsEnabled);
        Press(P1, "Interact");
        Assert.Equal("NIVA: Back again? Let's trade.", Line);
    }
    
    [Fact]
    public void TheKeepersPromptPlaysOnForAPlayerAimingWithTheStickWhoStaysInRange()
    {
        Animator prompt = Part(RunWithShop(10), "Prompt").AddComponent<Animator>();
        // Rise plays for 0.2 s and then hands over to Bob, which loops.
        prompt.AddState("Rise", 0.2f, null, "Bob");
        prompt.AddState("Bob", 1f, null, "Bob");
        GameCoordinator.Instance.player1.setLookDirectionByMousePosition = false;
        WalkToKeeper();
        Run(0.5f);
        // After 0.5 s in range the prompt must be in Bob, so it was not restarted while a
        // stick-aiming player stood there.
        Assert.True(InState(prompt, "Bob"));
    }

    [Fact]
    public void UpgradeCostsMoreEachTimeAndAwakensACardUntilCrystalsRunShortOrAllAreOwned()
    {
        RunWithShop(120);
        DialogChoicesMenu menu = OpenShop();
        // Warp is hidden while the furthest floor reached is 0.
        Assert.False(menu.warpButton.gameObject.activeSelf);
        Choose(menu.upgradeButton);
        // The price shows as >50< inside the line's markup, and the crystal count shows 120 before
        // paying.
        Assert.Contains(">50<", Line);
        Assert.Equal("120", menu.crystalText.text);
        Choose(menu.yesButton);
        Assert.Equal("AWAKEN A CARD TO ACQUIRE ITS POWER", Prompt);
        // 120 - 50 = 70 is saved once the purchase goes through.
        Assert.Equal(70, ES3.Load<int>("Crystals"));

        CardButton card = Cards[3];
        Flip(card);
        Run(0.6f);
        // Fire closes the perk menu after the awakening, back to the same choices menu.
        Press(P1, "Fire");
        Assert.Equal(new[] { card.perk }, PerkContainer.Instance.collectedPerkList);
        Assert.Null(Object.FindObjectOfType<PerkMenu>());
        Assert.Same(menu, Object.FindObjectOfType<DialogChoicesMenu>());

        // The next upgrade costs 100, more than the 70 left, so it plays the error clip, spends
        // nothing and opens no menu.
        Choose(menu.upgradeButton);
        Assert.Contains(">100<", Line);
        Choose(menu.yesButton);
        Assert.True(Playing("menuErrorClip"));
        Assert.Equal(70, CurrencyContainer.Instance.totalCrystalCount);
        Assert.Null(Object.FindObjectOfType<PerkMenu>());

        Choose(menu.noButton);
        // With every card owned, choosing Upgrade no longer offers Yes.
        foreach (Perk perk in GameAssets.PerkCards.Where(perk => perk != card.perk))
        {
            PerkContainer.Instance.AddPerk(perk);
        }
        Choose(menu.upgradeButton);
        Assert.False(menu.yesButton.gameObject.activeSelf);
        Assert.True(menu.upgradeButton.gameObject.activeSelf);
    }

    [Fact]
    public void AHintRevealsOneCardsNameForItsCost()
    {
        RunWithShop(30);
        DialogChoicesMenu menu = OpenShop();
        Choose(menu.hintButton);
        Assert.Contains(">25<", Line);
        Choose(menu.yesButton);
        // 30 - 25 = 5 crystals remain, and the menu asks for one card to reveal.
        Assert.Equal(5, CurrencyContainer.Instance.totalCrystalCount);
        Assert.Equal("PICK A CARD TO REVEAL ITS IDENTITY", Prompt);

        CardButton card = Cards[2];
        Flip(card);
        Assert.Equal(card.perk.perkName, Prompt);
        Press(P1, "UISubmit");
        // The reveal adds no perk, and after 1.2 s the menu is gone and hintInProgress is cleared.
        Run(1.2f);
        Assert.Null(Object.FindObjectOfType<PerkMenu>());
        Assert.Empty(PerkContainer.Instance.collectedPerkList);
        Assert.False(PlayerInputManager.Instance.hintInProgress);

        Choose(menu.hintButton);
        // A second hint with only 5 crystals fails and costs nothing.
        Choose(menu.yesButton);
        Assert.True(Playing("menuErrorClip"));
        Assert.Equal(5, CurrencyContainer.Instance.totalCrystalCount);
    }

    [Fact]
    public void WarpBelowTheFurthestFloorReachedLoadsTheNextFloor()
    {
        // With floor 1 reached, Warp is offered for 100 crystals, leaving 50.
        RunWithShop(150, 1);
        Choose(OpenShop().warpButton);
        Assert.Contains(">100<", Line);
        Choose(Object.FindObjectOfType<DialogChoicesMenu>().yesButton);
        Run(0.2f);

        // The warp loads the second floor scene without counting a floor as beaten.
        Assert.Equal(GameAssets.FloorScenes[1], UnityEngine.SceneManagement.SceneManager.loadedSceneName);
        Assert.Equal(1, GameCoordinator.Instance.currentFloor);
        Assert.Equal(0, GameCoordinator.Instance.floorsBeatenThisRun);
        Assert.Equal(50, ES3.Load<int>("Crystals"));
        Assert.True(GameCoordinator.Instance.player1.controlsEnabled);
    }

    [Fact]
    public void TalkPlaysTheFloorsLinesAndExitEndsTheDialogue()
    {
        RunWithShop(10);
        Choose(OpenShop().talkButton);
        // Talk closes the choices and plays the floor's own lines.
        Assert.Null(Object.FindObjectOfType<DialogChoicesMenu>());
        Assert.Equal("NIVA: This floor is the gentlest. Don't get used to it.", Line);
        Run(0.1f);
        // Two submits per line: the first completes the typing, the second moves on.
        Press(P1, "UISubmit");
        Press(P1, "UISubmit");
        Assert.Equal("GROOM: Noted.", Line);
        Press(P1, "UISubmit");
        Press(P1, "UISubmit");
        Assert.Null(Box);
        Assert.True(GameCoordinator.Instance.player1.controlsEnabled);

        // Interacting again goes straight back to the choices, and Exit ends the dialogue fully.
        Press(P1, "Interact");
        Choose(Object.FindObjectOfType<DialogChoicesMenu>().exitMenuButton);
        Run(0.1f);
        Assert.Null(Box);
        Assert.Null(Object.FindObjectOfType<DialogChoicesMenu>());
        Assert.False(PlayerInputManager.Instance.dialogueInProgress);
    }
    #endregion
}
