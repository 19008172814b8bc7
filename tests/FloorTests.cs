/*
 * Runs xUnit tests against a simulated Unity scene to check how floors are generated and how a run
 * moves through their rooms. The generation tests build floors from template rooms with
 * TestFloor.Floor and step the game. Path then walks the navigator's grid from its current cell
 * along each room's single exit, and AssertJoined checks every step against the templates. The run
 * tests start a game through Play, move players with the P1 and P2 axes, and check doorways, enemy
 * waves, music, lights and the change to the next floor scene. The last region checks the spawn,
 * heal and save rules directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Dir = HallwayTrigger.HallwayTriggerDirection;

public class FloorTests : GameTest
{
    /// <summary>
    /// Every middle room in the generation tests enters from the left or below and leaves to the
    /// right or up. A Right exit needs a Left entry and a Top exit needs a Bottom entry, so any
    /// exit of one such room matches an entry of any other.
    /// </summary>
    const Dir In = Dir.Left | Dir.Bottom;
    const Dir Out = Dir.Right | Dir.Top;

    #region Generate a floor
    [Fact]
    public void AFloorIsAPathOfDistinctRoomsOfRisingDifficultyEachEnteredWhereTheLastOneLeaves()
    {
        // Every room enters from the left or below and leaves to the right or up, so each pick fits.
        var others = new List<RoomSpawnCoordinator>();
        // Two templates for each difficulty from 0 to 3 give eight candidates, and each floor
        // draws four of them.
        for (int difficulty = 0; difficulty <= 3; difficulty++)
        {
            others.Add(TestFloor.Room("Room" + difficulty + "a", In, Out, difficulty));
            others.Add(TestFloor.Room("Room" + difficulty + "b", In, Out, difficulty));
        }
        RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Out);
        RoomSpawnCoordinator preBoss = TestFloor.Room("PreBoss", In, Out);
        RoomSpawnCoordinator boss = TestFloor.Room("Boss", In, Dir.None);
        // Placed rooms are Unity clones named after their template plus "(Clone)". Keying by that
        // name lets each placed room be traced back to its template.
        var templates = others.Append(start).Append(preBoss).Append(boss).ToDictionary(r => r.name + "(Clone)");

        // Five floors are built one after another, so the checks run over five separate layouts.
        for (int floor = 0; floor < 5; floor++)
        {
            RoomNavigator navigator = TestFloor.Floor(start, preBoss, boss, 4, others.ToArray());
            Run(Step);

            List<RoomSpawnCoordinator> path = Path(navigator);
            // Index 0 is the start, indices 1 to 4 are the four middle rooms, and 5 and 6 are the
            // pre-boss and boss rooms, seven rooms in all.
            Assert.Equal(new[] { "Start" }, path.Take(1).Select(r => templates[r.name].name));
            Assert.Equal(new[] { "PreBoss", "Boss" }, path.Skip(5).Select(r => templates[r.name].name));
            // Seven distinct clone names mean no template was placed twice on one floor.
            Assert.Equal(7, path.Select(r => r.name).Distinct().Count());
            // The generation tests never enter a room, so every placed room stays inactive.
            Assert.All(path, r => Assert.False(r.gameObject.activeSelf));
            // The target climbs round(i / 4 * 3) for the i-th middle room: 0, 1, 2, 2.
            int[] targets = { 0, 1, 2, 2 };
            for (int i = 0; i < 4; i++)
            {
                // Each middle room may be within one of its target. For example, i = 2 gives 2 / 4
                // * 3 = 1.5, which rounds to 2, so difficulties 1 to 3 pass.
                Assert.InRange(path[i + 1].roomDifficulty, targets[i] - 1, targets[i] + 1);
            }
            AssertJoined(path, templates);
        }
        // The templates end inactive as well, in contrast to the refused floor below, whose
        // templates stay active.
        Assert.All(templates.Values, r => Assert.False(r.gameObject.activeSelf));
    }

    [Fact]
    public void ARoomMayLeaveStraightOnAndOnlyTheWayBackIsBarred()
    {
        // Each room enters from the left or below and leaves to the right or up.
        RoomSpawnCoordinator[] others = Enumerable.Range(0, 4).Select(i => TestFloor.Room("Room" + i, In, Out)).ToArray();
        // The start leaves only to the right, so the first middle room is entered from the left.
        RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
        RoomSpawnCoordinator preBoss = TestFloor.Room("PreBoss", In, Out);
        RoomSpawnCoordinator boss = TestFloor.Room("Boss", In, Dir.None);

        var straight = new List<string>();
        for (int floor = 0; floor < 3; floor++)
        {
            RoomNavigator navigator = TestFloor.Floor(start, preBoss, boss, 4, others);
            Run(Step);
            List<RoomSpawnCoordinator> path = Path(navigator);
            // Index i counts as going straight when room i leaves by the same side as room i − 1.
            // The names are collected over all three floors.
            straight.AddRange(Enumerable.Range(1, 5).Where(i => path[i].exitHallways == path[i - 1].exitHallways).Select(i => path[i].name));
        }

        // Both the pre-boss room and at least one middle room must have continued straight at
        // least once, so repeating a direction is allowed.
        Assert.Contains("PreBoss(Clone)", straight);
        Assert.Contains(straight, name => name.StartsWith("Room"));
    }

    [Fact]
    public void ThePreBossAndTheBossAreEnteredOnTheSideTheRoomBeforeLeadsTo()
    {
        // Of each one's two entries only the later one in the order tried faces the room before.
        RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
        RoomSpawnCoordinator preBoss = TestFloor.Room("PreBoss", Dir.Right | Dir.Left, Dir.Top);
        RoomSpawnCoordinator boss = TestFloor.Room("Boss", Dir.Top | Dir.Bottom, Dir.None);

        // A middle count of 0 and no other rooms give the floor Start, PreBoss, Boss.
        RoomNavigator navigator = TestFloor.Floor(start, preBoss, boss, 0);
        Run(Step);

        List<RoomSpawnCoordinator> path = Path(navigator);
        // Start leaves Right, so PreBoss must take its Left entry; PreBoss leaves Top, so Boss
        // must take its Bottom entry.
        Assert.Equal(new[] { Dir.Right, Dir.Top, Dir.None }, path.Select(r => r.exitHallways));
        AssertJoined(path, new[] { start, preBoss, boss }.ToDictionary(r => r.name + "(Clone)"));
    }

    [Fact]
    public void ALayoutThatRunsIntoADeadEndStartsOver()
    {
        // A room leaving downwards leads nowhere: no room enters from above. Only the path
        // right, up, right fits; each floor is rebuilt until it is found.
        RoomSpawnCoordinator[] others =
        {
            TestFloor.Room("A", Dir.Left, Dir.Top), TestFloor.Room("DeadEnd", Dir.Left, Dir.Bottom), TestFloor.Room("B", Dir.Bottom, Dir.Right),
        };
        // With two middle rooms, the only chain is Start right into A, A up into B, and B right
        // into Boss. DeadEnd leaves downward and nothing enters from above.
        RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
        RoomSpawnCoordinator boss = TestFloor.Room("Boss", Dir.Left, Dir.None);
        var templates = others.Append(start).Append(boss).ToDictionary(r => r.name + "(Clone)");

        string log = Logged(() =>
        {
            for (int floor = 0; floor < 4; floor++)
            {
                // No navigator is kept here. The four floors are found afterwards by searching the
                // scene.
                TestFloor.Floor(start, null, boss, 2, others);
                Run(Step);
            }
        });

        // At least one of the four builds must have been logged as restarting.
        Assert.Contains("Reconstructing", log);
        foreach (RoomNavigator navigator in UnityEngine.Object.FindObjectsOfType<RoomNavigator>())
        {
            List<RoomSpawnCoordinator> path = Path(navigator);
            // Start, A, B and Boss make four rooms.
            Assert.Equal(4, path.Count);
            Assert.DoesNotContain("DeadEnd(Clone)", path.Select(r => r.name));
            AssertJoined(path, templates);
        }
    }

    [Fact]
    public void ThousandsOfFailedLayoutsInARowStartOverOneAfterAnother()
    {
        // Nine rooms lead on and seven lead down to nowhere, so one layout in C(16, 9) = 11440 fits.
        RoomSpawnCoordinator[] others = Enumerable.Range(0, 16).Select(i => TestFloor.Room("Room" + i, In, i < 9 ? Out : Dir.Bottom)).ToArray();
        RoomNavigator navigator = null;

        string log = Logged(() =>
        {
            navigator = TestFloor.Floor(TestFloor.Room("Start", Dir.None, Dir.Right), null, TestFloor.Room("Boss", In, Dir.None), 9, others);
            Run(Step);
        });

        // Split returns one more piece than there are matches, so this requires at least 4999
        // logged restarts for a single floor.
        Assert.InRange(log.Split("Reconstructing").Length, 5000, int.MaxValue);
        // The start, the nine middle rooms and the boss make 11 rooms, since no pre-boss room was
        // given.
        Assert.Equal(11, Path(navigator).Count);
    }

    [Fact]
    public void TooFewRoomsForTheMiddleOfTheFloorIsRefused()
    {
        RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
        RoomSpawnCoordinator other = TestFloor.Room("Other", Dir.Left, Dir.Right);

        // Two middle rooms are asked for while only one other template exists.
        string log = Logged(() => TestFloor.Floor(start, null, TestFloor.Room("Boss", Dir.Left, Dir.None), 2, other));
        // A fixed short run is used here instead of stepping until a floor is built.
        Run(0.1f);

        Assert.Contains("Middle room count desired greater than number of available rooms.", log);
        // Both templates are left active, which shows no floor was built from them.
        Assert.True(start.gameObject.activeSelf);
        Assert.True(other.gameObject.activeSelf);
    }

    /// The rooms from the navigator's current room, following each room's one exit.
    static List<RoomSpawnCoordinator> Path(RoomNavigator navigator)
    {
        // Collects the placed rooms in the order the player walks through them.
        var path = new List<RoomSpawnCoordinator>();
        Vector2Int cell = navigator.currentRoom;
        while (true)
        {
            RoomSpawnCoordinator room = navigator.rooms[cell.x, cell.y];
            // Every placed room must be parented under the navigator.
            Assert.Same(navigator.transform, room.transform.parent);
            path.Add(room);
            // The walk ends only at a room with no exit, which is the boss room on these floors.
            if (room.exitHallways == Dir.None)
            {
                return path;
            }
            // Top raises y and Bottom lowers it. For example, a Right exit from cell (2, 3) moves
            // to (3, 3).
            Vector2Int step = Offset(room.exitHallways);
            cell = new Vector2Int(cell.x + step.x, cell.y + step.y);
        }
    }

    /// Each room leaves by a side its template has and the next room's template enters opposite it.
    static void AssertJoined(List<RoomSpawnCoordinator> path, Dictionary<string, RoomSpawnCoordinator> templates)
    {
        // Checks each adjacent pair in the path. The last room has no exit, so it is only checked
        // as the one entered.
        for (int i = 0; i + 1 < path.Count; i++)
        {
            Dir exit = path[i].exitHallways;
            // The placed exit must be one of the template's exit sides and not None. For example,
            // template exits Right|Top with a placed exit of Top pass.
            Assert.True((templates[path[i].name].exitHallways & exit) == exit && exit != Dir.None, path[i].name + " leaves by " + exit);
            // The next room's template must list the side facing back as one of its entries, for
            // example Left after a Right exit.
            Assert.True((templates[path[i + 1].name].entryWays & Opposite(exit)) != 0, path[i + 1].name + " entered from " + Opposite(exit));
        }
    }

    static Vector2Int Offset(Dir side)
    {
        // Only a single side maps to a step, so a combined or empty exit fails the walk with an
        // exception.
        return side switch
        {
            Dir.Left => new Vector2Int(-1, 0),
            Dir.Right => new Vector2Int(1, 0),
            Dir.Top => new Vector2Int(0, 1),
            Dir.Bottom => new Vector2Int(0, -1),
            _ => throw new InvalidOperationException("a room leaves by " + side),
        };
    }

    static Dir Opposite(Dir side)
    {
        // Every value other than Left, Right and Top maps to Top, which covers Bottom.
        return side switch { Dir.Left => Dir.Right, Dir.Right => Dir.Left, Dir.Top => Dir.Bottom, _ => Dir.Top };
    }

    static string Logged(Action act)
    {
        // The game's log output is read from Console.Error, which is swapped for a string writer
        // while the action runs.
        TextWriter error = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            act();
        }
        finally
        {
            // The original writer is put back even when the action throws, so later tests don't
            // write into this capture.
            Console.SetError(error);
        }
        return log.ToString();
    }
    #endregion

    #region Rooms of a run
    [Fact]
    public void StartingTheFloorActivatesTheStartRoomAndTellsTheCoordinator()
    {
        RoomNavigator navigator = null;
        // The floor has only the start room and the boss room.
        Play(() => navigator = Floor());

        RoomSpawnCoordinator start = navigator.rooms[navigator.currentRoom.x, navigator.currentRoom.y];
        Assert.True(start.gameObject.activeInHierarchy);
        // FindObjectsOfType returns only active objects, so this shows that the start room is the
        // only room switched on.
        Assert.Same(start, Assert.Single(UnityEngine.Object.FindObjectsOfType<RoomSpawnCoordinator>()));
        Assert.Same(navigator, GameCoordinator.Instance.roomNavigator);
        Assert.Same(start, GameCoordinator.Instance.activeRoom);
    }

    [Fact]
    public void EnemiesComeFromTheHallwaysAndClearingThemBanksCrystalsHealsAndOpensTheExit()
    {
        // Three enemies, as many at once as the difficulty, which climbs from 1 to 3 over 4 s.
        PlayerController groom = Play(() =>
        {
            RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
            TestFloor.Enemies(start, TestEnemies.Enemy<Enemy>("Enemy"), 3, 1, new Vector2Int(4, 3));
            Floor(start);
        });
        // An auto-heal bonus of 1 heals after every room that had enemies, which gives the rise
        // from 4 to 5 checked below.
        TestWorld.AddBonus(MatchTwo.MatchTwoType.AutoHeal, 1);
        groom.GetComponent<PlayerHealth>().currentHealth = 4;
        CurrencyContainer.Instance.totalCrystalCount = 7;
        RoomSpawnCoordinator room = GameCoordinator.Instance.activeRoom;
        Assert.All(room.GetComponentsInChildren<HallwayTrigger>(), d => Assert.False(d.isOpen));
        // The collider on the exit side blocks the way out while the doorway is closed.
        Assert.True(TestFloor.Wall(room, Dir.Right).enabled);

        // The attack starts after 1 s; a hallway sends its share within 1.5 s more.
        Run(2.9f);
        // At 2.9 s exactly one enemy has appeared, and it stands at one of the room's hallway
        // positions.
        Transform first = Assert.Single(PoolManager.Pools["Enemy"]);
        Assert.Contains(first.position, room.GetComponentsInChildren<Hallway>().Select(h => h.transform.position));
        Run(4f);
        Assert.Equal(3, PoolManager.Pools["Enemy"].Count);
        // The exit stays shut while any enemy is alive.
        Assert.False(Doorway(room, Dir.Right).isOpen);

        foreach (Transform enemy in PoolManager.Pools["Enemy"])
        {
            enemy.GetComponent<Enemy>().AutoDeath();
        }
        // A short step lets the room-cleared handling run.
        Run(0.05f);
        // The in-memory count of 7 is now the saved value.
        Assert.Equal(7, ES3.Load<int>("Crystals"));
        Assert.Equal(5f, groom.GetComponent<PlayerHealth>().currentHealth);
        Assert.Contains(AudioHandler.Instance.GetComponentsInChildren<AudioSource>(), s => s.clip.name == "roomClearAudio");
        Assert.True(Doorway(room, Dir.Right).isOpen);
        // Only the exit side opens. The side the players came in by stays closed and walled.
        Assert.False(Doorway(room, Dir.Left).isOpen);
        Assert.False(TestFloor.Wall(room, Dir.Right).enabled);
        Assert.True(TestFloor.Wall(room, Dir.Left).enabled);
        Assert.Equal(new Vector3(14, 0), TestFloor.ShownArrow().position);
    }

    [Fact]
    public void OnceEveryPlayerTouchesTheOpenDoorwayTheyStandAtTheFarSideOfTheNextRoom()
    {
        PlayerController groom = Play(() => Floor(middle: 1), "Bride");
        PlayerController bride = GameCoordinator.Instance.player2;
        RoomSpawnCoordinator start = GameCoordinator.Instance.activeRoom;
        Run(0.1f); // an empty room ends at once
        // This enemy is spawned after the room has ended, to show that leaving clears what is left
        // over.
        Enemy leftOver = TestWorld.SpawnEnemy(new Vector3(0, 5));

        groom.transform.position = new Vector3(14.4f, 1);
        P1.SetAxis("Move Horizontal", 1);
        // The groom pushes into the open doorway alone, and the room does not change.
        Run(0.5f);
        Assert.Same(start, GameCoordinator.Instance.activeRoom);

        bride.transform.position = new Vector3(14.4f, -1);
        P2.SetAxis("Move Horizontal", 1);
        RunUntil(() => GameCoordinator.Instance.activeRoom != start);

        RoomNavigator navigator = GameCoordinator.Instance.roomNavigator;
        RoomSpawnCoordinator next = navigator.rooms[navigator.currentRoom.x, navigator.currentRoom.y];
        Assert.Equal("Hall0(Clone)", next.name);
        Assert.Same(next, GameCoordinator.Instance.activeRoom);
        Assert.True(next.gameObject.activeSelf);
        Assert.False(start.gameObject.activeSelf);
        // Both players reappear at x −14 on the far side of the next room, each keeping their own
        // y.
        AssertAt(groom, -14, 1);
        AssertAt(bride, -14, -1);
        Assert.False(leftOver.gameObject.activeSelf);
        // Leaving empties the enemy pool and deactivates the stray enemy.
        Assert.Empty(PoolManager.Pools["Enemy"]);
    }

    [Fact]
    public void APlayerWhoLeftTheDoorwayWhileALevelUpLockedItNoLongerCountsAsThere()
    {
        PlayerController groom = Play(() => Floor(middle: 1), "Bride");
        RoomSpawnCoordinator start = GameCoordinator.Instance.activeRoom;
        Run(0.1f); // an empty room ends at once
        groom.transform.position = new Vector3(14.4f, 1);
        P1.SetAxis("Move Horizontal", 1);
        Run(0.5f);

        // A kill fills the bar: the doors lock and the groom walks back before the perk menu.
        Enemy enemy = TestWorld.SpawnEnemy(new Vector3(0, 5));
        enemy.experienceValue = 250;
        Hit(enemy, 100);
        // The groom walks off the doorway for 0.3 s while the doors are locked for the level-up.
        P1.SetAxis("Move Horizontal", -1);
        Run(0.3f);
        P1.SetAxis("Move Horizontal", 0);
        // These flips and presses step through the perk menu until it closes.
        PerkShopTests.Flip(PerkShopTests.Cards[0]); // reveal one
        FrontEndTests.Press(P1, "UISubmit", 0.6f);
        PerkShopTests.Flip(PerkShopTests.Cards[0]); // and awaken it
        Run(0.6f);
        FrontEndTests.Press(P1, "Fire", 0.15f);
        // The doorway is open again once the menu is gone.
        Assert.True(Doorway(start, Dir.Right).isOpen);

        GameCoordinator.Instance.player2.transform.position = new Vector3(14.4f, -1);
        P2.SetAxis("Move Horizontal", 1);
        // Only the bride now touches the doorway. Because the groom left it, the room stays the
        // same.
        Run(0.5f);
        Assert.Same(start, GameCoordinator.Instance.activeRoom);
    }

    [Fact]
    public void TheFloorOnePreBossRoomFadesTheMusicAndLightsUpBeforeItsDoorsOpen()
    {
        Play(() => Floor(preBoss: LitRoom()));
        // Moves straight into the pre-boss room, since the start room leaves right.
        GameCoordinator.Instance.roomNavigator.GoToNextRoom(Dir.Right);
        RoomSpawnCoordinator room = GameCoordinator.Instance.activeRoom;
        Animator[] lights = room.GetComponentsInChildren<Animator>();
        AudioSource music = AudioHandler.Instance.GetComponent<AudioSource>();

        Run(0.2f);
        // Entering the lit room starts a cutscene, which takes control away from the players.
        Assert.True(PlayerInputManager.Instance.cutsceneInProgress);
        Assert.True(music.isPlaying);
        Run(1f); // the music fades from 0.5 s for 0.5 s; the first light comes 0.5 s later
        Assert.False(music.isPlaying);
        Assert.All(lights, light => Assert.False(light.enabled));
        Run(0.5f);
        // The first light's animator and its glow child come on together, while the second light
        // is still off.
        Assert.True(lights[0].enabled);
        Assert.True(lights[0].transform.GetChild(0).gameObject.activeSelf);
        Assert.False(lights[1].enabled);
        // The second light follows one second after the first.
        Run(1f);
        Assert.True(lights[1].enabled);
        Run(1.5f); // control comes back 1 s after the last light's second
        Assert.False(Doorway(room, Dir.Top).isOpen);
        Assert.True(PlayerInputManager.Instance.cutsceneInProgress);
        // The cutscene ends and the doorway opens at about 4.7 s after entering.
        Run(0.5f);
        Assert.False(PlayerInputManager.Instance.cutsceneInProgress);
        Assert.True(Doorway(room, Dir.Top).isOpen);
    }

    [Fact]
    public void MusicTheFloorOnePreBossRoomFadedPlaysAgainWhenTheNextRoomAsksForTheSameTrack()
    {
        Play(() => Floor(preBoss: LitRoom()));
        RoomNavigator navigator = GameCoordinator.Instance.roomNavigator;
        navigator.GoToNextRoom(Dir.Right);
        RoomSpawnCoordinator preBoss = GameCoordinator.Instance.activeRoom;
        AudioSource music = AudioHandler.Instance.GetComponent<AudioSource>();
        Run(1.2f);
        Assert.False(music.isPlaying);

        // The boss room is one cell above the pre-boss room, whose exit is Top.
        RoomSpawnCoordinator boss = navigator.rooms[navigator.currentRoom.x, navigator.currentRoom.y + 1];
        // Giving the boss room the pre-boss room's clips means the next room asks for the same
        // track that was faded out.
        Set(boss, "startMusic", Get<AudioClip>(preBoss, "startMusic"));
        Set(boss, "loopingMusic", Get<AudioClip>(preBoss, "loopingMusic"));
        navigator.GoToNextRoom(Dir.Top);
        Run(0.2f);
        Assert.True(music.isPlaying);
        Assert.Same(Get<AudioClip>(preBoss, "loopingMusic"), music.clip);
    }

    [Fact]
    public void ARoomEnabledAgainWhileItsPerkMenuIsDueEndsAgainWithThePerkMenu()
    {
        Enemy bug = PerkShopTests.RunWithOneEnemy(250);
        RoomSpawnCoordinator room = GameCoordinator.Instance.activeRoom;
        Hit(bug, 100);
        // The room has ended, and its perk menu is still waiting on its delay.
        Run(1f); // the full bar's menu is due 2 s after the room ends
        room.gameObject.SetActive(false);
        // Turning the room off and on restarts it, and the enemies come again.
        room.gameObject.SetActive(true);

        RunUntil(() => PoolManager.Pools["Enemy"].Count > 0, 5f);
        Hit(PoolManager.Pools["Enemy"][0].GetComponent<Enemy>(), 100);
        // Waiting 2.1 s passes the 2 s delay after this second ending.
        Run(2.1f);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PerkMenu>());
    }

    [Fact]
    public void OnceEveryPlayerTouchesTheFloorExitTheNextFloorLoadsWithTheirHealthAndPower()
    {
        PlayerController groom = Play(() => Floor(), "Bride");
        PlayerController bride = GameCoordinator.Instance.player2;
        GameCoordinator.Instance.roomNavigator.GoToNextRoom(Dir.Right);
        // Waits 2.2 s so the boss room's intro can finish.
        Run(2.2f); // the intro
        // Kills the boss through the room's private field.
        Get<EnemyBoss>(GameCoordinator.Instance.activeRoom, "boss").AutoDeath();
        Run(8.2f); // the exit opens
        // These values differ from the defaults, so they can be checked after the new floor loads.
        groom.GetComponent<PlayerHealth>().currentHealth = 3;
        groom.GetComponent<PlayerSuper>().superCountdown = 7;
        bride.GetComponent<PlayerHealth>().currentHealth = 2.5f;
        bride.GetComponent<PlayerSuper>().superCountdown = 4;

        // Standing at y 9.5 and pushing up puts the groom in the top exit. Alone, this does not
        // load the next floor.
        groom.transform.position = new Vector3(-1, 9.5f);
        P1.SetAxis("Move Vertical", 1);
        Run(0.5f);
        Assert.Equal("Floor1", SceneManager.loadedSceneName);
        bride.transform.position = new Vector3(1, 9.5f);
        P2.SetAxis("Move Vertical", 1);
        var scenes = new List<string>();
        // Records the scene name on every step until player one exists in Floor2.
        RunUntil(() =>
        {
            scenes.Add(SceneManager.loadedSceneName);
            return GameCoordinator.Instance.player1 && SceneManager.loadedSceneName == "Floor2";
        });

        // The move goes through the Loading scene, and each scene name is listed once, in this
        // order.
        Assert.Equal(new[] { "Floor1", "Loading", "Floor2" }, scenes.Distinct());
        Assert.Equal(3f, GameCoordinator.Instance.player1.GetComponent<PlayerHealth>().currentHealth);
        Assert.Equal(7f, GameCoordinator.Instance.player1.GetComponent<PlayerSuper>().superCountdown);
        Assert.Equal(2.5f, GameCoordinator.Instance.player2.GetComponent<PlayerHealth>().currentHealth);
        Assert.Equal(4f, GameCoordinator.Instance.player2.GetComponent<PlayerSuper>().superCountdown);
        // currentFloor is 1 while Floor2 is loaded, so floors are counted from zero here.
        Assert.Equal(1, GameCoordinator.Instance.currentFloor);
        Assert.Equal(1, GameCoordinator.Instance.floorsBeatenThisRun);
        Assert.Equal(1, ES3.Load<int>("FurthestFloorReached"));
    }

    #endregion

    #region Rules the rooms rest on
    [Fact]
    public void AnEnemyTypeComesOnceTheDifficultyReachesItsStartAsManyAtOnceAsTheDifficultyOverItsRatioUpToItsCount()
    {
        // Difficulty 4 throughout: the first type (start 0, one per 2 difficulty) five in all; the
        // second only from difficulty 5.
        Enemy common = TestEnemies.Enemy<Enemy>("Common");
        Enemy rare = TestEnemies.Enemy<Enemy>("Rare");
        Play(() =>
        {
            RoomSpawnCoordinator start = TestFloor.Room("Start", Dir.None, Dir.Right);
            GameAssets.Set(start, "enemyPrefabs", new[] { common, rare });
            // Each pair is the start difficulty and the ratio. The common type starts at 0 with
            // one at once per 2 difficulty; the rare type starts at 5.
            GameAssets.Set(start, "startDifficultyAndSimultaneousSpawnCount", new[] { new Vector2Int(0, 2), new Vector2Int(5, 1) });
            GameAssets.Set(start, "numberOfEnemiesToSpawn", new[] { 5, 1 });
            GameAssets.Set(start, "difficultyCurveStartValue", 4);
            GameAssets.Set(start, "difficultyCurveValues", new[] { new Vector2Int(1, 4) });
            Floor(start);
        });

        // At difficulty 4 the common type comes 4 / 2 = 2 at a time. Its five are split 2, 2 and
        // 1, then none remain. The rare type never reaches its start of 5.
        int[] expected = { 2, 2, 1, 0 };
        foreach (int count in expected)
        {
            // Each wave is killed and despawned before the next check, so each count covers only
            // one wave.
            Run(2.6f);
            Assert.Equal(count, TestEnemies.Count("Enemy", common));
            Assert.Equal(0, TestEnemies.Count("Enemy", rare));
            foreach (Transform enemy in PoolManager.Pools["Enemy"])
            {
                enemy.GetComponent<Enemy>().AutoDeath();
                PoolManager.Pools["Enemy"].Despawn(enemy);
            }
        }
    }

    [Fact]
    public void AHallwaySendsThreeAtATimeAtItsMiddleAndOneEitherSideAcrossItAndReportsThem()
    {
        Play(() => Floor());
        Enemy enemy = TestEnemies.Enemy<Enemy>("Enemy");
        RoomSpawnCoordinator room = GameCoordinator.Instance.activeRoom;
        Set(room, "enemyPrefabs", new[] { enemy });
        // Six enemies are queued, matching the four plus two sent below.
        Set(room, "queuedCount", new[] { 6 });
        Hallway[] hallways = room.GetComponentsInChildren<Hallway>();

        hallways[2].SpawnEnemyInHallway(enemy, 4, 0.5f); // top, two units past the doorway at y 10
        hallways[0].SpawnEnemyInHallway(enemy, 2, 0.5f); // left, at x -17
        hallways[1].SpawnEnemyInHallway(enemy, 0, 0f); // none
        // Nothing appears before the 0.5 s delay has passed.
        Run(0.45f);
        Assert.Empty(PoolManager.Pools["Enemy"]);
        Run(0.1f);
        // The top hallway places three at once across y 12 (the middle, then one on either side),
        // and the left hallway places two at x −17.
        Vector2[] first = { new(0, 12), new(1, 12), new(-1, 12), new(-17, 0), new(-17, 1) };
        Assert.Equal(first, Positions());
        Run(0.1f); // the fourth 0.1 s later, in the middle (where it shoves the first aside)
        Assert.Equal(6, Positions().Length);
        Assert.Equal(0f, Positions()[5].x);
        // Each enemy sent lowers the queued count, from 6 down to 0.
        Assert.Equal(new[] { 0 }, Get<int[]>(room, "queuedCount"));
    }

    [Fact]
    public void AutoHealHealsEveryNthRoomThatHadEnemiesOnceARoom()
    {
        PlayerController groom = Play(() => Floor());
        TestWorld.AddBonus(MatchTwo.MatchTwoType.AutoHeal, 2);
        PlayerHealth health = groom.GetComponent<PlayerHealth>();
        health.currentHealth = 3;
        GameCoordinator game = GameCoordinator.Instance;

        // roomActive is set again before each ending. The second call without it is the same room
        // finishing twice and is not counted.
        game.roomActive = true;
        game.RoomFinished(true);
        game.RoomFinished(true); // the same room again
        game.roomActive = true;
        // A room with no enemies does not count toward the heal.
        game.RoomFinished(false); // a room without enemies
        Assert.Equal(3f, health.currentHealth);
        game.roomActive = true;
        game.RoomFinished(true);
        // The second room that had enemies is the second in the count, so health goes from 3 to 4.
        Assert.Equal(4f, health.currentHealth);
        game.roomActive = true;
        game.RoomFinished(true);
        // The third room that had enemies does not heal, since only every second one does.
        Assert.Equal(4f, health.currentHealth);
    }

    [Fact]
    public void TheFurthestFloorIsSavedOnlyWhenPassedAndTheLastFloorLeadsNowhere()
    {
        Play(() => Floor());
        GameCoordinator game = GameCoordinator.Instance;
        game.furthestFloorReached = 2;

        // Moving from floor 0 to Floor2 does not pass the recorded 2, so the field stays at 2 and
        // the saved key stays 0.
        game.GoToNextFloor(true);
        RunUntil(() => SceneManager.loadedSceneName == "Floor2");
        Assert.Equal(2, game.furthestFloorReached);
        Assert.Equal(0, ES3.Load<int>("FurthestFloorReached", -1));

        game.currentFloor = 3;
        // From floor 3, asking for the next floor changes nothing: the floor number, the beaten
        // count and the loaded scene all stay the same.
        game.GoToNextFloor(true);
        Run(0.1f);
        Assert.Equal(3, game.currentFloor);
        Assert.Equal(1, game.floorsBeatenThisRun);
        Assert.Equal("Floor2", SceneManager.loadedSceneName);
    }
    #endregion

    #region Helpers
    /// A returning player's run on floors `floor` builds.
    static PlayerController Play(Action floor, string player2 = "") => TestWorld.StartRun("Groom", player2, floor, returning: true);

    /// <summary>
    /// A floor of the start room (leaving right), then one of a plain room or the pre-boss room
    /// (entered from the left, leaving up) if asked, then the boss room.
    /// </summary>
    static RoomNavigator Floor(RoomSpawnCoordinator start = null, RoomSpawnCoordinator preBoss = null, int middle = 0)
    {
        // The plain middle rooms enter from the left and leave upward, just as the pre-boss room
        // does.
        RoomSpawnCoordinator[] halls = Enumerable.Range(0, middle).Select(i => TestFloor.Room("Hall" + i, Dir.Left, Dir.Top)).ToArray();
        // A Unity object converts to bool here, so any given pre-boss room, like any middle room,
        // means the boss room is entered from below. With neither, it follows the start room's
        // right exit and is entered from the left.
        RoomSpawnCoordinator boss = TestFloor.BossRoom(middle > 0 || preBoss ? Dir.Bottom : Dir.Left);
        return TestFloor.Floor(start ?? TestFloor.Room("Start", Dir.None, Dir.Right), preBoss, boss, middle, halls);
    }

    /// The floor-one pre-boss room: two lights (animator off, glow hidden) that come on after the music fades.
    static RoomSpawnCoordinator LitRoom()
    {
        RoomSpawnCoordinator room = TestFloor.Room("PreBoss", Dir.Left, Dir.Top);
        var lights = new GameObject[2];
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i] = new GameObject("Light");
            lights[i].transform.SetParent(room.transform, false);
            // Each light starts with its animator off and its glow child hidden, which the
            // pre-boss test relies on to see them come on.
            lights[i].AddComponent<Animator>().enabled = false;
            GameObject glow = new GameObject("Glow");
            glow.transform.SetParent(lights[i].transform, false);
            glow.SetActive(false);
        }
        FloorOnePrebossBehavior behaviour = room.gameObject.AddComponent<FloorOnePrebossBehavior>();
        GameAssets.Set(behaviour, "lights", lights);
        // A 0.5 s wait, a 0.5 s fade and a further 0.5 s wait set the timings checked in the
        // pre-boss tests.
        GameAssets.Set(behaviour, "musicFadeWaitTime", 0.5f);
        GameAssets.Set(behaviour, "musicFadeDuration", 0.5f);
        GameAssets.Set(behaviour, "lightTurnOnWaitTime", 0.5f);
        GameAssets.FillBlanks(behaviour);
        return room;
    }

    static HallwayTrigger Doorway(RoomSpawnCoordinator room, Dir side)
    {
        // Single throws unless exactly one doorway faces the given side.
        return room.GetComponentsInChildren<HallwayTrigger>().Single(d => d.direction == side);
    }

    static Vector2[] Positions()
    {
        // The cast to Vector2 drops z, so positions are compared in the plane.
        return PoolManager.Pools["Enemy"].Select(t => (Vector2)t.position).ToArray();
    }

    static void AssertAt(Component player, float x, float y)
    {
        // Positions are compared to three decimal places.
        Assert.Equal(x, player.transform.position.x, 3);
        Assert.Equal(y, player.transform.position.y, 3);
    }
    #endregion
}
