// The boss room intro and the four boss fights, then the rules their phases rest on.
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Get takes member names as strings, so renaming fields such as topBar, hurt or movementPositions
/// in the game code is not caught by the compiler.
/// </summary>
public class BossTests : GameTest
{
    #region Jobs
    [Fact]
    public void TheBossRoomIntroLetterboxesWalksBothPlayersUpAndHandsControlBack()
    {
        TestBosses.Fight(TestBosses.Peach, 0, "Bride");
        PlayerController[] players = { GameCoordinator.Instance.player1, GameCoordinator.Instance.player2 };
        CinematicBars bars = GUIContainer.Instance.BlackBars;
        RectTransform top = Get<Image>(bars, "topBar").rectTransform;

        Run(1.1f); // the bars come 0.5 s in and take 0.5 s
        // By 1.1 s both players are held, the bars are still in progress and the top bar is 40
        // high, checked to one decimal place.
        Assert.All(players, player => Assert.False(player.controlsEnabled));
        Assert.True(bars.inProgress);
        Assert.Equal(40f, top.sizeDelta.y, 1);
        // Another 4 s makes 5.1 s in all: control is back and both players have walked up to y =
        // -5.
        Run(4f);
        Assert.All(players, player => Assert.True(player.controlsEnabled));
        Assert.All(players, player => Assert.Equal(-5f, player.transform.position.y, 2));
        Run(0.6f); // the bars' time is the intro less their delay: gone at 5.5 s
        Assert.False(bars.inProgress);
        Assert.Equal(0f, top.sizeDelta.y, 1);
    }

    [Fact]
    public void PeachFillsItsBarShootsAtTheGroomHurtsOnACooldownAndDiesIntoAnOpenExit()
    {
        Peach peach = TestBosses.Fight(TestBosses.Peach);
        PlayerController groom = GameCoordinator.Instance.player1;
        Image bar = BossBar();
        // During the intro the bar is shown and partly filled: at 3 s it must lie between 0.45 and
        // 0.55.
        Run(3f);
        Assert.True(bar.enabled);
        Assert.InRange(bar.fillAmount, 0.45f, 0.55f);

        // Control is back at 5 s and she stands at (0, 3): the groom's burst hurts her, one cry only.
        Run(2.1f);
        // (0.6, 0.8) has length 1, and 0.9 s of held Fire must land at least 2 damage.
        Shoot(groom, new Vector2(0.6f, 0.8f), 0.9f);
        Run(0.8f);
        Assert.True(peach.health <= peach.startHealth - 2);
        Assert.Equal(1, Sounds("PeachHurt"));

        // She moves, then fires her gun at him.
        int shots = Fired.Count("PeachShot");
        // Counting first makes RunUntil wait, up to 10 s, for a new shot rather than one already
        // fired.
        RunUntil(() => Fired.Count("PeachShot") > shots, 10f);
        Transform shot = Fired.Last;
        // Fired.Last is taken as that newest shot; its right vector must point within 10 degrees
        // of the groom.
        Assert.True(Vector2.Angle(shot.right, groom.transform.position - shot.position) < 10f);
        // More than 1 unit from (0, 3) shows she has left her starting spot.
        Assert.True(Vector2.Distance(peach.transform.position, new Vector2(0, 3)) > 1f);

        // Past the cooldown she cries again; her bar shows what is left.
        Hit(peach, 1f);
        Assert.Equal(2, Sounds("PeachHurt"));
        // The fill is health over startHealth, compared to three decimal places.
        Assert.Equal(peach.health / peach.startHealth, bar.fillAmount, 3);

        // Damage equal to her remaining health kills her; her gun's fall animator must then be
        // enabled with one of its two side triggers set.
        Hit(peach, peach.health);
        Animator gunFall = Get<Animator>(peach, "gunFallAnimator");
        Assert.True(gunFall.enabled && (gunFall.GetTrigger("FallLeft") || gunFall.GetTrigger("FallRight")));
        Assert.Equal(0f, bar.fillAmount);
        // 3.2 s after death there is more than one blood pool, a single crystal, the gun drawn
        // below the player, and the exit is still hidden.
        Run(3.2f);
        Assert.True(Spawned("Extra", "BloodPool") > 1);
        Assert.Equal(1, Spawned("Extra", "Crystal"));
        Assert.Equal("BelowPlayer", peach.GetComponentInChildren<PeachGun>().GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.False(TestBosses.Exit.gameObject.activeSelf);
        // By 8.2 s after death the exit shows, ExitWall is disabled and the floor arrow points at
        // (0, 9).
        Run(5f);
        Assert.True(TestBosses.Exit.gameObject.activeSelf);
        Assert.False(TestBosses.ExitWall.enabled);
        Assert.Equal(new Vector3(0, 9), TestFloor.ShownArrow().position);
    }

    [Fact]
    public void TheQueenAttacksInHerRodsWindowWalksAndFacesAfterTheGroomAndDiesIntoAnOpenExit()
    {
        PineappleQueen queen = TestBosses.Fight(TestBosses.Queen);
        PlayerController groom = GameCoordinator.Instance.player1;
        Animator face = Part<PQFace>(queen), rod = Part<PQRod>(queen), limbs = Part<PQLimbs>(queen);

        Run(5.1f);
        // (6, 9) normalized is about (0.55, 0.83).
        Shoot(groom, new Vector2(6, 9).normalized, 0.9f);
        Run(1f);
        Assert.True(queen.health < queen.startHealth);
        // The damage must leave neither the face's nor the limbs' hurt field set.
        Assert.False(Get<bool>(face.GetComponent<PQFace>(), "hurt") || Get<bool>(limbs.GetComponent<PQLimbs>(), "hurt"));

        // At 12.5 s she picks the groom and a second later raises her rod: she fires while its
        // attack state plays, and stops in its recovery state.
        RunUntil(() => InState(rod, "Attack"), 15f);
        Assert.Same(groom.transform, queen.target);
        // 1.4 s into the attack state at least one shot is out.
        Run(1.4f);
        Assert.True(Fired.Count("QueenShot") > 0);
        Run(0.2f);
        Assert.True(InState(rod, "Recovery"));
        // Counting at the start of recovery and waiting 0.7 s shows the rod adds no shots while it
        // recovers.
        int fired = Fired.Count("QueenShot");
        Run(0.7f);
        Assert.Equal(fired, Fired.Count("QueenShot"));

        // Recovered, she walks to one of her spots, turns to face him there and raises the rod again.
        Run(1.5f);
        // 1.5 s after that her limbs report movement; 5 s later she must stand within 0.3 units of
        // one entry of movementPositions.
        Assert.True(limbs.GetBool("isMoving"));
        Run(5f);
        Assert.Contains(Get<Vector3[]>(queen, "movementPositions"), spot => Vector2.Distance(spot, queen.transform.position) < 0.3f);
        // The expected face trigger is Left when she stands at x > 0 and Right otherwise.
        Assert.True(face.GetTrigger(queen.transform.position.x > 0 ? "Left" : "Right"));
        Assert.False(InState(rod, "Idle"));

        // Killing her sets a side death trigger on the rod and Dead on the face; by 8.2 s one
        // crystal has dropped and the exit is open.
        Hit(queen, queen.health);
        Assert.True(rod.GetTrigger("DeadLeft") || rod.GetTrigger("DeadRight"));
        Assert.True(face.GetTrigger("Dead"));
        Run(8.2f);
        Assert.Equal(1, Spawned("Extra", "Crystal"));
        Assert.True(TestBosses.Exit.gameObject.activeSelf);
    }

    [Fact]
    public void TheKingChasesTheGroomFiresInHisSceptersWindowSplitsAtHalfAndBothHalvesDieTogether()
    {
        AppleKing king = TestBosses.Fight(TestBosses.King);
        PlayerController groom = GameCoordinator.Instance.player1;
        Animator scepter = Part<AKScepter>(king);

        // After his intro he walks his line until he stands over the groom, and points the scepter.
        RunUntil(() => InState(scepter, "Attack"), 25f);
        // He stops on the line y = 7.5 with x between 1.1 and 2.2 to the groom's right, that is
        // 1.65 plus or minus 0.55.
        Assert.Equal(7.5f, king.transform.position.y, 1);
        Assert.InRange(king.transform.position.x - groom.transform.position.x, 1.65f - 0.55f, 1.65f + 0.55f);
        Run(0.5f);
        // Half a second into the attack state gives at least three beams and, at full health, no
        // orb.
        Assert.True(Fired.Count("KingBeam") >= 3);
        Assert.Equal(0, Fired.Count("KingOrb"));
        Run(0.2f);
        Assert.True(InState(scepter, "Recovery"));
        // Counting at recovery and waiting 0.5 s shows no beams are added while it recovers.
        int beams = Fired.Count("KingBeam");
        Run(0.5f);
        Assert.Equal(beams, Fired.Count("KingBeam"));

        // Recovered and still over the groom he points again; below 90% a volley brings an orb along.
        Hit(king, king.startHealth * 0.15f);
        RunUntil(() => InState(scepter, "Attack"), 10f);
        Run(0.6f);
        Assert.Equal(1, Fired.Count("KingOrb"));
        Assert.False(Get<bool>(king.GetComponentInChildren<AKFace>(), "hurt"));

        // Half his health: the players are held, the bars come, and a copy with his health appears.
        Hit(king, king.health - king.startHealth / 2);
        Assert.False(groom.controlsEnabled);
        Assert.True(PlayerInputManager.Instance.cutsceneInProgress);
        RunUntil(() => king.duplicate, 10f);
        AppleKing copy = king.duplicate;
        // The copy comes from the Enemy pool, points back at the king through duplicate and starts
        // with his health.
        Assert.True(PoolManager.Pools["Enemy"].IsSpawned(copy.transform));
        Assert.Same(king, copy.duplicate);
        Assert.Equal(king.health, copy.health);
        // 5.5 s later control is back, the king stands at x of -2 or less and the copy at 2 or
        // more, and 2 s more add at least two beams.
        Run(5.5f);
        Assert.True(groom.controlsEnabled);
        Assert.False(PlayerInputManager.Instance.cutsceneInProgress);
        Assert.True(king.transform.position.x <= -2f && copy.transform.position.x >= 2f);
        beams = Fired.Count("KingBeam");
        Run(2f);
        Assert.True(Fired.Count("KingBeam") >= beams + 2);

        // A hit on either is a hit on both, and the copy's death is the king's.
        Hit(copy, 5f);
        Assert.Equal(copy.health, king.health);
        Hit(copy, copy.health);
        Assert.True(king.hasDied && copy.hasDied);
        Run(8.2f);
        Assert.True(TestBosses.Exit.gameObject.activeSelf);
    }

    [Fact]
    public void TheKingKilledBeforeHeSplitsDiesAloneIntoAnOpenExit()
    {
        AppleKing king = TestBosses.Fight(TestBosses.King);
        Run(1f);
        // 1 s in, one hit for all his health must kill him, and the exit must be open 8.2 s later.
        Hit(king, king.health);
        Assert.True(king.hasDied);
        Run(8.2f);
        Assert.True(TestBosses.Exit.gameObject.activeSelf);
    }

    [Fact]
    public void TheCakeEscalatesAsItsHealthFallsAndItsDeathWhitesOutIntoTheLastWordsTheSaveAndTheCredits()
    {
        InfestedCake cake = TestBosses.Fight(TestBosses.Cake, 3);
        Turret turret = cake.GetComponentInChildren<Turret>();
        Producer producer = cake.GetComponentInChildren<Producer>();
        Image bar = BossBar();
        // At 7 s the bar is 0.43 to 0.49 full, the turret is still off and a DialogBox exists.
        Run(7f);
        Assert.InRange(bar.fillAmount, 0.43f, 0.49f);
        Assert.False(turret.enabled);
        Assert.NotNull(Object.FindObjectOfType<DialogBox>());
        // 8.5 s more (15.5 s in all) and the turret and producer run, the bar is full and at least
        // 12 CakeShot rounds have gone out.
        Run(8.5f);
        Assert.True(turret.enabled && producer.enabled);
        Assert.Equal(1f, bar.fillAmount);
        Assert.True(Fired.Count("CakeShot") >= 12);

        // Each quarter of health lost brings a harder pair of enemies every 4 s.
        foreach (string stage in new[] { "first", "second", "third" })
        {
            // Each hit is a quarter of startHealth, so after three the cake is at a quarter; each
            // 4.1 s wait needs at least two enemies named for that stage in the Enemy pool.
            Hit(cake, cake.startHealth / 4);
            Run(4.1f);
            Assert.True(Spawned("Enemy", stage + "Stage") >= 2);
        }
        // After the third stage the producer makes the cake's producerReplacement, and no
        // first-stage enemy drops XP.
        Assert.Same(Get<Enemy>(cake, "producerReplacement"), producer.enemyPrefab);
        Assert.All(PoolManager.Pools["Enemy"].Where(e => e.name.StartsWith("first")), e => Assert.False(e.GetComponent<Enemy>().shouldDropXp));

        // The killing hit starts a cutscene; explosions are pooled by 3.5 s, and 6 s later (9.5 s
        // after death) the darkness is white, the panel frame uses whitePanelSprite, the bar is
        // off and the exit stays hidden.
        Hit(cake, cake.health);
        Assert.True(PlayerInputManager.Instance.cutsceneInProgress);
        Run(3.5f);
        Assert.True(Spawned("Extra", "ExplosionOne") > 0);
        Run(6f);
        Assert.Equal(Color.white, Object.FindObjectOfType<LightingManager2D>().darknessColor);
        Assert.Same(Get<Sprite>(cake, "whitePanelSprite"), Object.FindObjectOfType<GamePanel>().panelFrameImage.sprite);
        Assert.False(bar.enabled);
        Assert.False(TestBosses.Exit.gameObject.activeSelf);

        // The last words come once the white fades; any button goes through them into the fade out.
        SpriteRenderer blackBox = Get<SpriteRenderer>(cake, "blackBox");
        // At most 60 steps of 0.5 s, 30 s in all, pressing UISubmit on each step where a DialogBox
        // exists, until blackBox is active.
        for (int i = 0; i < 60 && !blackBox.gameObject.activeSelf; i++)
        {
            Run(0.5f);
            if (Object.FindObjectOfType<DialogBox>())
            {
                P1.Press("UISubmit");
            }
        }
        Assert.True(blackBox.gameObject.activeSelf);
        // 7.5 s after the black box the win is saved and flagged, and 3.1 s more loads the credits
        // scene.
        Run(7.5f);
        Assert.True(ES3.Load<bool>("HasBeatenGame", false));
        Assert.True(GameCoordinator.Instance.hasBeatenGame);
        Run(3.1f);
        Assert.Equal(GameAssets.CreditsScene, SceneManager.loadedSceneName);
    }
    #endregion

    #region Rules
    [Fact]
    public void ABossDyingOnAFullXPBarKillsWhatIsLeftAndOpensThePerkMenuNotTheExit()
    {
        Peach peach = TestBosses.Fight(TestBosses.Peach);
        Run(6.5f);
        // After 6.5 s, 200 experience, a leftover enemy at (8, 0) and one of Peach's projectiles
        // at (8, 5) set the scene her death must clear.
        PerkContainer.Instance.AddExperience(200);
        Enemy leftover = TestWorld.SpawnEnemy(new Vector3(8, 0, 0));
        Transform shot = PoolManager.Pools["Projectile"].Spawn(Get<Projectile>(peach.GetComponent<PeachBehavior>(), "projectile").transform, new Vector3(8, 5, 0), Quaternion.identity);

        Hit(peach, 1f);
        Hit(peach, peach.health);
        // One frame must be enough for the leftover to die, the shot to despawn and the room to
        // end.
        EngineLoop.Frame(Step);
        Assert.True(leftover.hasDied);
        Assert.False(PoolManager.Pools["Projectile"].IsSpawned(shot));
        Assert.False(GameCoordinator.Instance.roomActive);
        // By 8.2 s the perk menu is open with timeScale 0 and the exit still hidden.
        Run(8.2f);
        Assert.NotNull(Object.FindObjectOfType<PerkMenu>());
        Assert.Equal(0f, Time.timeScale);
        Assert.False(TestBosses.Exit.gameObject.activeSelf);
    }

    [Fact]
    public void PeachBelowAThirdFlashesRedAndRunsFaster()
    {
        Peach peach = TestBosses.Fight(TestBosses.Peach);
        Pathfinding.AIPath path = peach.GetComponent<Pathfinding.AIPath>();
        Run(6.5f);
        // 70% of full health off leaves 30%, under a third: 100 becomes 30.
        Hit(peach, peach.health * 0.7f);
        // She is red 0.05 s after the hit and white again 0.1 s later.
        Run(0.05f);
        Assert.Equal(Color.red, peach.spriteRenderer.color);
        Run(0.1f);
        Assert.Equal(Color.white, peach.spriteRenderer.color);
        // Within 10 s her path speed rises to exactly movementSpeed + 5.
        RunUntil(() => path.maxSpeed > peach.movementSpeed, 10f);
        Assert.Equal(peach.movementSpeed + 5f, path.maxSpeed);
    }

    [Fact]
    public void TheQueenBelowAThirdShrugsOffHitsForThreeSecondsAndRunsAtDoubleSpeed()
    {
        PineappleQueen queen = TestBosses.Fight(TestBosses.Queen);
        Run(13f);
        // Taking 70% of startHealth leaves 30%, under a third; one frame later a 1-damage hit
        // changes nothing and her path speed is double movementSpeed.
        Hit(queen, queen.startHealth * 0.7f);
        EngineLoop.Frame(Step);
        float health = queen.health;
        Hit(queen, 1f);
        Assert.Equal(health, queen.health);
        Assert.Equal(queen.movementSpeed * 2f, queen.GetComponent<Pathfinding.AIPath>().maxSpeed);
        // After 3.1 s a 1-damage hit lands again.
        Run(3.1f);
        Hit(queen, 1f);
        Assert.Equal(health - 1f, queen.health);
    }

    [Fact]
    public void AtAQuarterBothKingsGoToTheirSidesAndRainDarkOrbs()
    {
        AppleKing king = TestBosses.Fight(TestBosses.King);
        Run(1f);
        // Half of full health starts the split; the 9 s run covers it before the copy is read.
        Hit(king, king.health / 2);
        Run(9f);
        AppleKing copy = king.duplicate;
        // Hitting for health minus startHealth / 5 lands on a fifth, under a quarter: from 50 of
        // 100 the hit is 30, leaving 20.
        Hit(king, king.health - king.startHealth / 5);
        Run(5f);
        // 5 s later the king sits exactly at (-9, 7.5), the copy at (12, 7.5), and at least two
        // dark orbs have fired.
        Assert.Equal(new Vector3(-9, 7.5f, 0), king.transform.position);
        Assert.Equal(new Vector3(12, 7.5f, 0), copy.transform.position);
        Assert.True(Fired.Count("KingDarkOrb") >= 2);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// The bar is looked up by field name on HealthGUI.
    /// </summary>
    static Image BossBar() => Get<Image>(GUIContainer.Instance.HealthGUI, "bossHealthBar");

    /// <summary>
    /// The Animator on the same object as the boss's first child component of type T.
    /// </summary>
    static Animator Part<T>(Enemy boss) where T : Component => boss.GetComponentInChildren<T>().GetComponent<Animator>();

    /// <summary>Player 1 aims with the stick and holds Fire for that long.</summary>
    static void Shoot(PlayerController player, Vector2 aim, float seconds)
    {
        // This flag stays false after the call; nothing here sets it back.
        player.setLookDirectionByMousePosition = false;
        P1.SetAxis("Look Horizontal", aim.x);
        P1.SetAxis("Look Vertical", aim.y);
        P1.SetButton("Fire", true);
        Run(seconds);
        // Fire is released and both look axes zeroed so later Run calls send no aim or fire.
        P1.SetButton("Fire", false);
        P1.SetAxis("Look Horizontal", 0f);
        P1.SetAxis("Look Vertical", 0f);
    }

    /// <summary>
    /// Counts the AudioSource components whose clip has that name, so a cry is counted only while
    /// its source exists.
    /// </summary>
    static int Sounds(string clip) => Object.FindObjectsOfType<AudioSource>().Count(source => source.clip && source.clip.name == clip);

    /// <summary>
    /// Matches by name prefix, so instances whose names extend the prefab's name are counted.
    /// </summary>
    static int Spawned(string pool, string prefab) => PoolManager.Pools[pool].Count(item => item.name.StartsWith(prefab));
    #endregion
}
