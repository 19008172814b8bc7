// Plain slips in src that gave wrong results: each case failed (or threw) before its mend.
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Dir = HallwayTrigger.HallwayTriggerDirection;

public class SlipTests : GameTest
{
    #region Score HUD
    [Theory]
    [InlineData(5, 6)]
    [InlineData(6, 5)]
    public void BothScoreRowsHideOnSpawnAndShowWhenEnabledWhateverTheirLengths(int left, int right)
    {
        GameWithMenus();
        ScoreGUIHandler score = Get<GamePanel>(MenuPresenter.Instance, "gamePanelPrefab").GetComponentInChildren<ScoreGUIHandler>();
        Set(score, "leftScoreSprites", Get<Image[]>(score, "leftScoreSprites").Take(left).ToArray());
        Set(score, "rightScoreSprites", Get<Image[]>(score, "rightScoreSprites").Take(right).ToArray());

        MenuPresenter.Instance.OpenGamePanel();
        Run(0.1f);
        score = Object.FindObjectOfType<ScoreGUIHandler>();
        Image[] rows = Get<Image[]>(score, "leftScoreSprites").Concat(Get<Image[]>(score, "rightScoreSprites")).ToArray();
        Assert.Equal(left + right, rows.Length);
        Assert.All(rows, image => Assert.False(image.enabled));

        score.EnableLeftScore();
        score.EnableRightScore();
        Assert.All(rows, image => Assert.True(image.enabled));
    }
    #endregion

    #region Crystals saved before anything made the currency container
    [Fact]
    public void OpeningThePauseMenuFirstInAProgramSavesTheCrystalsAndSelectsResume()
    {
        ProgramStartedOnASave();
        GameWithMenus();

        MenuPresenter.Instance.OpenPauseMenu();
        Run(0.1f);

        PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
        Assert.Same(pause.exitMenuButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.True(ES3.KeyExists("Crystals"));
    }

    [Fact]
    public void ClearingARoomFirstInAProgramSavesTheCrystals()
    {
        ProgramStartedOnASave();
        new GameObject("Enemy").AddComponent<SpawnPool>();
        new GameObject("Spawner").AddComponent<SpawnPool>();
        new GameObject("Pathfinding").AddComponent<AstarPath>();
        GameObject room = Inactive("Room");
        RoomSpawnCoordinator coordinator = room.AddComponent<RoomSpawnCoordinator>();
        Set(coordinator, "enemyPrefabs", new Enemy[0]);
        Set(coordinator, "numberOfEnemiesToSpawn", new int[0]);
        Set(coordinator, "shouldPlayMusicAtStart", false);
        room.SetActive(true);

        Run(0.1f);
        Assert.True(ES3.KeyExists("Crystals"));
    }

    /// A save of this version (so GameCoordinator does not reset it, which would make the container)
    /// and no currency container yet, as when the program has just started.
    static void ProgramStartedOnASave()
    {
        ES3.Save<string>("VersionNumber", Application.version);
        CurrencyContainer.instance = null;
    }
    #endregion

    #region Perk without a match-two bonus
    [Fact]
    public void APerkWithoutAMatchTwoBonusIsCollectedAndShownAgainInTheStatusView()
    {
        GameWithMenus();
        Perk plain = GameAssets.PerkCards[0];
        plain.matchTwoBonus = null;

        MenuPresenter.Instance.OpenPerkMenu();
        Run(0.1f);
        PerkMenu menu = Object.FindObjectOfType<PerkMenu>();
        CardButton card = menu.GetComponentsInChildren<CardButton>().First(c => c.perk == plain);
        card.GetComponent<Button>().onClick.Invoke();
        Run(1.1f); // the flip clip the click starts, then the other cards go
        Assert.Contains(plain, PerkContainer.Instance.collectedPerkList);
        Assert.Equal(plain.perkName, Get<Text>(menu, "perkNameText").text);

        menu.CancelPressed();
        PlayerInputManager.Instance.statusInProgress = true;
        MenuPresenter.Instance.OpenPerkMenu();
        Run(0.1f);
        Assert.Same(plain, card.perk);
        Assert.Same(plain.perkIconSprite, card.GetComponent<Image>().sprite);
        Assert.False(Get<Image>(card, "goldBorderImage").gameObject.activeSelf);
    }
    #endregion

    #region Floor layout
    [Fact]
    public void ThePreBossAndBossRoomsAttachThroughDoorsTheRoomBeforeThemHas()
    {
        // Start (2,2) has only a right door; the pre-boss can be entered from either side and
        // leaves by its top; the boss can be entered from above or below.
        RoomNavigator navigator = TestFloor.Floor(TestFloor.Room("Start", Dir.None, Dir.Right), TestFloor.Room("PreBoss", Dir.Left | Dir.Right, Dir.Top),
            TestFloor.Room("Boss", Dir.Top | Dir.Bottom, Dir.None), 0);

        Run(0.1f);
        Assert.Equal(Dir.Right, navigator.rooms[2, 2].exitHallways);
        Assert.Equal("PreBoss(Clone)", navigator.rooms[3, 2]?.name);
        Assert.Equal(Dir.Top, navigator.rooms[3, 2].exitHallways);
        Assert.Equal("Boss(Clone)", navigator.rooms[3, 3]?.name);
    }
    #endregion

    #region Revive
    [Fact]
    public void ARevivedPlayerComesBackWithTwoHealthHoweverHardTheKillingBlow()
    {
        GameWithMenus();
        MenuPresenter.Instance.OpenGamePanel();
        PlayerController player = Object.Instantiate(GameAssets.GroomPrefab);
        player.playerId = 0;
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        Run(0.1f);

        health.PlayerWasHit(8); // 6 health, so the blow leaves -2
        Run(0.6f); // the death clip puts the body away
        Assert.False(player.gameObject.activeSelf);
        player.gameObject.SetActive(true); // the partner's revive
        player.Respawn(Vector3.zero);
        Run(0.1f);

        Assert.Equal(2f, health.GetHealth());
        Assert.Equal(2f / 6f, Get<Image>(Object.FindObjectOfType<HealthGUIHandler>(), "leftHealthBar").fillAmount, 4);
    }
    #endregion

    #region Builders
    /// The game's assets as the host makes them, what every scene holds for the menus (camera,
    /// event system) and the "Menu" pool.
    static void GameWithMenus()
    {
        GameAssets.Build();
        GameAssets.BuildSceneBasics();
        new GameObject("MenuPool").AddComponent<SpawnPool>();
    }

    static GameObject Inactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    #endregion
}
