// The player's jobs: move and aim, shoot, dash, super and heal, mine or turret, pickups, hurt and death, revive.
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives a started run through scripted Rewired input and simulated time, then checks player state
/// such as position, health, layer, power bar and the pooled objects left in the scene. Each test
/// calls Begin first to start a run with the chosen characters. It then sets axes or buttons on P1
/// or P2, advances the world with Run and asserts. Shots, effects and pickups are found by their
/// clone names, so renaming a prefab breaks these lookups. Many asserted numbers rest on shared
/// baselines shown in the tests: a walking speed of 5, 6 starting health, 1 damage per pistol shot
/// and a power bar countdown that starts at 500.
/// </summary>
public class PlayerTests : GameTest
{
    static List<PlayerProjectile> Shots(string prefab)
    {
        // Instantiated prefabs carry the "(Clone)" suffix, so only shots of the named prefab are
        // counted; "Pistol" does not match "Pistol BIG" or "Pistol Super".
        return Object.FindObjectsOfType<PlayerProjectile>().Where(s => s.name == prefab + "(Clone)").ToList();
    }

    static T Named<T>(string name) where T : Component
    {
        // Returns null when nothing has that exact name, which lets callers assert on an effect's
        // presence with NotNull.
        return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
    }

    /// <summary>The z rotation in -180..180.</summary>
    static float Angle(Transform t)
    {
        float z = t.eulerAngles.z;
        // Unity reports euler angles in 0..360, so 350 becomes -10 here; without this the shotgun
        // spread check of -10..10 would fail for pellets angled below the aim line.
        return z > 180f ? z - 360f : z;
    }

    static void AimMouseAt(Vector3 world)
    {
        // Converts a world point to screen space, so the player aims at the world point on the
        // next frame.
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
    }

    static string Facing(PlayerController player)
    {
        // The sprite name of the child that has SortOrderByYPosition is how the tests read the
        // facing, e.g. "Up" or "Right".
        return player.GetComponentInChildren<SortOrderByYPosition>().GetComponent<SpriteRenderer>().sprite.name;
    }

    /// <summary>
    /// Groom alone is the default; a non-empty second name adds a player 2.
    /// </summary>
    static PlayerController Begin(string player1 = "Groom", string player2 = "") => TestWorld.StartRun(player1, player2, returning: true);

    static void FillBar(PlayerController player)
    {
        // Crediting 500 damage to the player's id uses up the whole 500 countdown, which makes the
        // super ready; the 1000 health keeps the enemy alive, and it is placed far from the
        // player.
        Hit(TestWorld.SpawnEnemy(new Vector3(0, 20, 0), 1000f), 500f, player.playerId);
    }

    /// <summary>An enemy shot resting where it is spawned.</summary>
    static void EnemyShotAt(Vector3 position, float damage)
    {
        // Spawned from the Projectile pool so it is handled like any pooled enemy shot.
        PoolManager.Pools["Projectile"].Spawn(TestEnemies.Shot<EnemyProjectile>("EnemyShot", 0f, damage).transform, position, Quaternion.identity);
    }

    #region Move and aim
    [Fact]
    public void MovingWalksAtTheSpeedAndTheMouseTurnsTheWeapon()
    {
        PlayerController groom = Begin();
        float startX = groom.transform.position.x;
        P1.SetAxis("Move Horizontal", 1f);
        Run(1f);
        // At the base speed of 5, one second of full right input covers about 5 units; the range
        // allows for the first frame of acceleration and timing slop.
        Assert.InRange(groom.transform.position.x - startX, 4.8f, 5.1f);
        Assert.True(groom.GetComponent<Animator>().GetBool("Moving"));

        P1.SetAxis("Move Horizontal", 0f);
        Run(0.1f);
        // Input is released first so the facing comes from the mouse alone.
        AimMouseAt(groom.transform.position + new Vector3(0, 3, 0));
        Run(0.1f);
        Assert.Equal("Up", Facing(groom));
        // The child's z rotation is checked to one decimal place.
        Assert.Equal(270f, groom.GetComponentInChildren<SortOrderByYPosition>().transform.eulerAngles.z, 1);
    }

    [Fact]
    public void SpeedPerksAddToTheBaseSpeedAndDiagonalsAreNoFaster()
    {
        PlayerController groom = Begin();
        TestWorld.AddPerk(Perk.PerkType.MovementSpeed, 10f);
        TestWorld.AddPerk(Perk.PerkType.MovementSpeed, 10f);
        P1.SetAxis("Move Horizontal", 1f);
        P1.SetAxis("Move Vertical", 1f);
        Run(0.1f);
        // Two 10 percent perks raise the base 5 to 6. With both axes at 1, an unnormalized input
        // would give about 8.49, so the 6 also shows that diagonal input is capped to one unit.
        Assert.Equal(6f, groom.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
    }

    [Fact]
    public void AGamepadStickPicksTheFacingKeepsItNearTheDiagonalAndFires()
    {
        // The joystick must be the only controller before Begin, so the player starts in stick
        // aiming rather than mouse aiming.
        P1.controllers.ClearControllers();
        P1.controllers.AddController(new Joystick(1));
        PlayerController groom = Begin();
        Assert.False(groom.setLookDirectionByMousePosition);

        P1.SetAxis("Look Horizontal", 0.52f);
        P1.SetAxis("Look Vertical", 0.49f);
        // A nearly diagonal stick leaning to the right picks Right. A pushed look stick also
        // fires, with Fire never pressed.
        Run(0.05f);
        Assert.Equal("Right", Facing(groom));
        Assert.NotEmpty(Shots("Pistol"));

        P1.SetAxis("Look Horizontal", 0f);
        P1.SetAxis("Look Vertical", 1f);
        Run(0.05f);
        P1.SetAxis("Look Horizontal", 0.52f);
        P1.SetAxis("Look Vertical", 0.49f);
        Run(0.05f);
        // The same near-diagonal input now keeps Up, so the facing only changes once the stick
        // clearly leaves the diagonal.
        Assert.Equal("Up", Facing(groom));

        P1.SetAxis("Look Horizontal", 0f);
        P1.SetAxis("Look Vertical", 0f);
        Run(0.05f);
        // A released stick keeps the last facing instead of resetting it.
        Assert.Equal("Up", Facing(groom));
    }
    #endregion

    #region Shoot
    [Fact]
    public void HoldingFireShootsThePistolAtItsRateAndHitsFillThePowerBar()
    {
        PlayerController groom = Begin();
        Enemy enemy = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(4, 0, 0), 100f);
        AimMouseAt(enemy.transform.position);
        P1.SetButton("Fire", true);
        // Holding Fire for one second at 1 damage per shot takes 5 health, which puts the fire
        // rate at about five shots a second.
        Run(1f);
        P1.SetButton("Fire", false);
        // The extra half second lets the shots still in flight land before the checks.
        Run(0.5f);
        Assert.Equal(95f, enemy.health);
        // Each point of damage dealt lowers the countdown by one: 500 - 5 = 495.
        Assert.Equal(495f, groom.GetComponent<PlayerSuper>().superCountdown);
    }

    [Fact]
    public void TheBridesShotgunFiresSevenPelletsInItsSpreadThenWaitsASecond()
    {
        PlayerController bride = Begin("Bride");
        AimMouseAt(bride.transform.position + new Vector3(5, 0, 0));
        P1.SetButton("Fire", true);
        Run(0.05f);
        List<PlayerProjectile> pellets = Shots("Shotgun");
        Assert.Equal(7, pellets.Count);
        // Aiming straight right puts the aim angle at 0, so every pellet must lie within 10
        // degrees of it.
        Assert.All(pellets, p => Assert.InRange(Angle(p.transform), -10f, 10f));
        Run(0.8f);
        // At 0.85 seconds no second volley has fired yet; by 1.15 seconds one has, for 14 pellets.
        Assert.Equal(7, Shots("Shotgun").Count);
        Run(0.3f);
        Assert.Equal(14, Shots("Shotgun").Count);
    }

    [Fact]
    public void AShotStopsAtAWallUnlessItMayBounce()
    {
        PlayerController groom = Begin();
        // The wall is centred at x = 2 and is 0.5 wide, so its face is at x = 1.75.
        TestWorld.Wall(new Vector3(2, 0, 0), new Vector2(0.5f, 10f));
        AimMouseAt(groom.transform.position + new Vector3(5, 0, 0));
        P1.Press("Fire");
        Run(0.5f);
        // The shot has been removed and a WallHit effect spawned in its place.
        Assert.Empty(Shots("Pistol"));
        Assert.NotNull(Named<Transform>("WallHit(Clone)"));

        // The bouncing perk applies to the next shot only after this point.
        TestWorld.AddPerk(Perk.PerkType.BouncingBullets, 1f);
        P1.Press("Fire");
        Run(0.4f);
        PlayerProjectile shot = Assert.Single(Shots("Pistol"));
        // The shot survives, sits back on the player's side of the wall face and points mostly
        // along -x, so it bounced.
        Assert.True(shot.transform.position.x < 1.75f);
        Assert.True(shot.transform.right.x < -0.9f);
    }

    [Fact]
    public void BiggerBulletsAndDamagePerksGiveABigStrongerShot()
    {
        PlayerController groom = Begin();
        TestWorld.AddPerk(Perk.PerkType.BiggerBullets, 1f);
        TestWorld.AddPerk(Perk.PerkType.IncreasedDamage, 50f);
        P1.Press("Fire");
        Run(0.05f);
        // With BiggerBullets the plain pistol prefab is replaced, not joined, by "Pistol BIG".
        Assert.Empty(Shots("Pistol"));
        // The plain pistol deals 1, as the piercing test shows; with both perks the big shot
        // carries 3.
        Assert.Equal(3f, Assert.Single(Shots("Pistol BIG")).damage);
    }

    [Fact]
    public void APiercingShotHitsTheNextEnemyAtHalfDamage()
    {
        PlayerController groom = Begin();
        TestWorld.AddPerk(Perk.PerkType.PiercingBullets, 1f);
        Enemy first = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(3, 0, 0), 100f);
        Enemy second = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(6, 0, 0), 100f);
        AimMouseAt(second.transform.position);
        P1.Press("Fire");
        Run(1f);
        // The first enemy takes the full 1 and the second takes half, 0.5, after the shot passes
        // through.
        Assert.Equal(99f, first.health);
        Assert.Equal(99.5f, second.health);
        // After two hits the shot is gone and no pistol shot is left in the scene.
        Assert.Empty(Shots("Pistol"));
    }

    [Fact]
    public void WithTheSplitBonusAPiercingShotBreaksIntoTwoHalfShots()
    {
        PlayerController groom = Begin();
        TestWorld.AddPerk(Perk.PerkType.PiercingBullets, 1f);
        TestWorld.AddBonus(MatchTwo.MatchTwoType.Split, 0f);
        Enemy enemy = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(3, 0, 0), 100f);
        AimMouseAt(enemy.transform.position);
        P1.Press("Fire");
        Run(0.4f);
        // The first hit deals the full 1 damage before the shot splits.
        Assert.Equal(99f, enemy.health);
        List<PlayerProjectile> splits = Shots("Pistol");
        Assert.Equal(2, splits.Count);
        Assert.All(splits, s => Assert.True(s.isASplit && s.damage == 0.5f));
        // The halves leave at -45 and 45 degrees from the straight-right path; rounding removes
        // float noise before the compare.
        Assert.Equal(new[] { -45f, 45f }, splits.Select(s => Mathf.Round(Angle(s.transform))).OrderBy(a => a));
    }

    [Fact]
    public void ExtraBarrelFiresTwoBulletsFromTheFrontAndHomingMissileAMissileThatTurnsOntoAnEnemy()
    {
        PlayerController groom = Begin();
        TestWorld.AddBonus(MatchTwo.MatchTwoType.ExtraBarrel, 0f);
        TestWorld.AddBonus(MatchTwo.MatchTwoType.HomingMissile, 1f);
        Enemy enemy = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(4, 2, 0), 100f);
        AimMouseAt(groom.transform.position + new Vector3(4, 0, 0));
        P1.Press("Fire");
        // One frame is enough for both barrel shots and the missile to exist.
        Run(Step);
        Assert.Equal(2, Shots("Pistol").Count);
        // Both barrel shots start ahead of the player along the aim direction, not beside or
        // behind it.
        Assert.All(Shots("Pistol"), s => Assert.True(s.transform.position.x > groom.transform.position.x));
        Assert.Single(Object.FindObjectsOfType<EnemySeekingMissile>());
        Run(0.5f);
        // The aim point is 2 units below the enemy, so the drop to 90 is meant to come from the
        // missile turning onto it.
        Assert.Equal(90f, enemy.health);
    }

    [Fact]
    public void AutoFireShootsWithoutFireHeld()
    {
        // The setting is written before the run starts, and no Fire input is given afterwards.
        PlayerPrefs.SetInt("P1AutoFire", 1);
        Begin();
        Run(0.5f);
        Assert.NotEmpty(Shots("Pistol"));
    }
    #endregion

    #region Dash
    [Fact]
    public void DashMovesFastThroughEnemiesThenCoolsDown()
    {
        PlayerController groom = Begin();
        Enemy enemy = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(1.5f, 0, 0));
        Rigidbody2D body = groom.GetComponent<Rigidbody2D>();
        P1.SetAxis("Move Horizontal", 1f);
        P1.Press("Dash");
        Run(0.05f);
        // Dash speed is 20 along the input, against the walking 5; the player moves to the
        // invincible layer and loses control during the dash.
        Assert.Equal(20f, body.velocity.x, 3);
        Assert.Equal(LayerMask.NameToLayer("PlayerInvincible"), groom.gameObject.layer);
        Assert.False(groom.controlsEnabled);

        Run(0.25f);
        Assert.Equal(LayerMask.NameToLayer("Player"), groom.gameObject.layer);
        Assert.True(groom.controlsEnabled);
        // After 0.3 seconds the dash is over: the player is back on the Player layer, has control
        // and walks at 5.
        Assert.Equal(5f, body.velocity.x, 3);
        Assert.True(groom.transform.position.x > enemy.transform.position.x + 1f);
        // Health is still the full 6, so dashing past the enemy at 1.5 units did not hurt the
        // player.
        Assert.Equal(6f, groom.GetComponent<PlayerHealth>().currentHealth);

        P1.Press("Dash");
        Run(0.05f);
        // A dash pressed right after the first one is refused by the cooldown, so the speed stays
        // at 5.
        Assert.Equal(5f, body.velocity.x, 3);
        Run(0.2f);
        P1.Press("Dash");
        Run(0.05f);
        // Another 0.25 seconds later the cooldown is over and a dash works again.
        Assert.Equal(20f, body.velocity.x, 3);
    }

    [Fact]
    public void DashWithoutADirectionDoesNothing()
    {
        PlayerController groom = Begin();
        P1.Press("Dash");
        Run(0.05f);
        // With no movement input the dash never starts, so control and layer are unchanged.
        Assert.True(groom.controlsEnabled);
        Assert.Equal(LayerMask.NameToLayer("Player"), groom.gameObject.layer);
    }

    [Fact]
    public void DashPerksGiveInvincibilityAfterItAndFiringDuringIt()
    {
        PlayerController groom = Begin();
        AimMouseAt(groom.transform.position + new Vector3(0, 5, 0));
        P1.SetAxis("Move Horizontal", 1f);
        P1.SetButton("Fire", true);
        P1.Press("Dash");
        Run(0.1f);
        // By default firing is blocked while dashing, even with Fire held and the aim set.
        Assert.Empty(Shots("Pistol"));
        // This wait lets the dash and its cooldown end; Fire stays held, so pistol shots pile up
        // here.
        Run(0.5f);

        TestWorld.AddPerk(Perk.PerkType.DashInvincibility, 1f);
        // The field is set directly rather than through a perk.
        groom.canFireWhileDashing = true;
        Run(0.5f);
        // The count is taken just before the dash, because shots from before it are still in the
        // scene.
        int before = Shots("Pistol").Count;
        P1.Press("Dash");
        Run(0.25f);
        Assert.True(Shots("Pistol").Count > before);
        Run(0.3f);
        Assert.True(groom.controlsEnabled);
        // Control is back after the dash, yet the perk keeps the player on the invincible layer.
        Assert.Equal(LayerMask.NameToLayer("PlayerInvincible"), groom.gameObject.layer);
        Run(1f);
        // One second later the invincibility after the dash has ended.
        Assert.Equal(LayerMask.NameToLayer("Player"), groom.gameObject.layer);
    }
    #endregion

    #region Super and heal
    [Fact]
    public void AFullBarGivesTheTimedSuperWeaponAndNoHarmMeanwhile()
    {
        PlayerController groom = Begin();
        PlayerSuper super = groom.GetComponent<PlayerSuper>();
        FillBar(groom);
        Assert.True(super.superIsReady);
        // A ready super tints the body's shared material to this light blue.
        Assert.Equal(new Color(0.5f, 0.8f, 1f), groom.GetComponent<SpriteRenderer>().sharedMaterial.color);
        P1.Press("Super");
        Run(0.5f);
        Assert.True(super.superInProgress);
        // Within half a second the super weapon has fired 15 "Pistol Super" shots.
        Assert.Equal(15, Shots("Pistol Super").Count);

        // At 0.9 units an enemy hurts the player by touch, as the hurt test shows, yet health
        // stays at 6 during the super.
        Enemy enemy = TestWorld.SpawnEnemy(groom.transform.position + new Vector3(0.9f, 0, 0));
        Run(0.3f);
        Assert.Equal(6f, groom.GetComponent<PlayerHealth>().currentHealth);
        // The enemy is removed so that it cannot hurt the player after the super ends and change
        // later checks.
        PoolManager.Pools["Enemy"].Despawn(enemy.transform);

        Run(4.5f);
        Assert.False(super.superInProgress);
        // About 5.3 seconds in, the super has ended and the countdown is back at 500.
        Assert.Equal(500f, super.superCountdown);
        Run(2.5f);
        // 2.5 seconds later the super shots have left the scene.
        Assert.Empty(Shots("Pistol Super"));
    }

    [Fact]
    public void HealRestoresHealthUpToTheMaximumThenTheBarResets()
    {
        PlayerController groom = Begin();
        PlayerHealth health = groom.GetComponent<PlayerHealth>();
        PlayerSuper super = groom.GetComponent<PlayerSuper>();
        health.PlayerWasHit(3f);
        FillBar(groom);
        P1.Press("Heal");
        Run(0.1f);
        // From the 6 start, the hit and one heal leave 5.
        Assert.Equal(5f, health.currentHealth);
        Run(1.5f);
        Assert.False(super.superIsReady);
        // Using heal spends the bar: the super is no longer ready and the countdown is back at
        // 500.
        Assert.Equal(500f, super.superCountdown);

        FillBar(groom);
        P1.Press("Heal");
        Run(0.1f);
        // A second heal from 5 stops at the maximum of 6.
        Assert.Equal(6f, health.currentHealth);
    }

    [Fact]
    public void PowerBarGainRaisesOnlyTheGainFromEnemies()
    {
        PlayerController groom = Begin();
        PlayerSuper super = groom.GetComponent<PlayerSuper>();
        TestWorld.AddPerk(Perk.PerkType.PowerBarGain, 50f);
        super.ReduceSuperByDamage(10f, true);
        // With the flag true the 50 percent perk turns 10 into 15: 500 - 15 = 485.
        Assert.Equal(485f, super.superCountdown);
        super.ReduceSuperByDamage(10f, false);
        // With the flag false the perk is not applied, so the full 10 comes off: 485 - 10 = 475.
        Assert.Equal(475f, super.superCountdown);
    }

    [Fact]
    public void SuperDurationPerksLengthenTheSuper()
    {
        PlayerController groom = Begin();
        PlayerSuper super = groom.GetComponent<PlayerSuper>();
        TestWorld.AddPerk(Perk.PerkType.SuperDuration, 20f);
        FillBar(groom);
        P1.Press("Super");
        Run(5.5f);
        // Without the perk the super has ended by 5.3 seconds. With 20 percent it still runs at
        // 5.5 and has ended by 6.1, which fits a 5 second base stretched to 6.
        Assert.True(super.superInProgress);
        Run(0.6f);
        Assert.False(super.superInProgress);
    }
    #endregion

    #region Mine or turret
    [Fact]
    public void AbilityLaysOneMineThatArmsThenBlowsUpEnemiesInItsRadius()
    {
        PlayerController groom = Begin();
        P1.Press("Ability");
        Run(0.05f);
        PlayerItem mine = Assert.Single(Object.FindObjectsOfType<PlayerItem>());
        // Player 1's id is 0.
        Assert.Equal(0, mine.playerId);
        // The mine is laid 0.75 below the player's position.
        Assert.Equal(groom.transform.position + new Vector3(0, -0.75f, 0), mine.transform.position);
        P1.Press("Ability");
        Run(0.05f);
        // A second press while a mine is out does not add one.
        Assert.Single(Object.FindObjectsOfType<PlayerItem>());

        Enemy onIt = TestWorld.SpawnEnemy(mine.transform.position + new Vector3(0, -0.5f, 0), 100f);
        Enemy near = TestWorld.SpawnEnemy(mine.transform.position + new Vector3(1.5f, 0, 0), 100f);
        Enemy far = TestWorld.SpawnEnemy(mine.transform.position + new Vector3(4f, 0, 0), 100f);
        Run(0.8f);
        // About 0.9 seconds after it was laid, the mine has not yet gone off although an enemy
        // stands on it.
        Assert.Equal(100f, onIt.health);
        Run(0.2f);
        Assert.Equal(90f, onIt.health);
        Assert.Equal(90f, near.health);
        // By 1.1 seconds it has gone off: 10 damage reaches the enemies on it and 1.5 away, but
        // not the one 4 away.
        Assert.Equal(100f, far.health);
        // The mine is removed after going off and an explosion effect takes its place.
        Assert.Empty(Object.FindObjectsOfType<PlayerItem>());
        Assert.NotNull(Named<Transform>("MineExplosion(Clone)"));
    }

    [Theory]
    [InlineData("Groom", 80f)]
    [InlineData("Bride", 76f)] // two blasts after four shots of her turrets
    public void WithTwoMinesAndRemoteDetonationAbilityAtTheLimitSetsThemOff(string character, float healthLeft)
    {
        PlayerController player = Begin(character);
        TestWorld.AddBonus(MatchTwo.MatchTwoType.TwoMines, 0f);
        TestWorld.AddPerk(Perk.PerkType.RemoteDetonation, 1f);
        // The enemy is placed where blasts from both items laid at the player's feet can reach it.
        Enemy enemy = TestWorld.SpawnEnemy(player.transform.position + new Vector3(1.5f, -1f, 0), 100f);
        P1.Press("Ability");
        Run(0.05f);
        P1.Press("Ability");
        // The wait is long enough for both items to arm, as the single mine test shows.
        Run(1.1f);
        Assert.Equal(2, Object.FindObjectsOfType<PlayerItem>().Length);
        P1.Press("Ability");
        Run(0.05f);
        Assert.Empty(Object.FindObjectsOfType<PlayerItem>());
        // For the Groom, the two blasts take 10 each: 100 - 20 = 80.
        Assert.Equal(healthLeft, enemy.health);
    }

    [Fact]
    public void TheBridesTurretShootsTheNearestEnemyInSight()
    {
        PlayerController bride = Begin("Bride");
        Enemy near = TestWorld.SpawnEnemy(bride.transform.position + new Vector3(4, -0.5f, 0), 100f);
        Enemy far = TestWorld.SpawnEnemy(bride.transform.position + new Vector3(-7, -0.5f, 0), 100f);
        P1.Press("Ability");
        Run(2f);
        // In 2 seconds the turret hits the enemy 4 units to the right three times; the enemy 7
        // units to the left is untouched.
        Assert.Equal(97f, near.health);
        Assert.Equal(100f, far.health);
    }
    #endregion

    #region Pickups
    [Fact]
    public void ACrystalScoresAddsToTheCrystalsShowsItsPointsAndLeaves()
    {
        PlayerController groom = Begin();
        Transform crystal = PoolManager.Pools["Extra"].Spawn(TestWorld.Crystal().transform, groom.transform.position + new Vector3(1.5f, 0, 0), Quaternion.identity);
        P1.SetAxis("Move Horizontal", 1f);
        // Walking at 5 for 0.3 seconds covers the 1.5 units to the crystal.
        Run(0.3f);
        // Player 1's points go to the left score.
        Assert.Equal(50, GUIContainer.Instance.ScoreGUI.leftPointValue);
        Assert.Equal(5, CurrencyContainer.Instance.totalCrystalCount);
        Assert.False(PoolManager.Pools["Extra"].IsSpawned(crystal));
        Assert.Equal("50", Object.FindObjectOfType<FloatUpText>().GetComponent<Text>().text);
        Assert.NotNull(Named<Transform>("CrystalFX(Clone)"));
        // The saved crystal count is still 0 while the run goes on.
        Assert.Equal(0, ES3.Load<int>("Crystals", 0));
    }

    [Fact]
    public void APartnersCrystalGoesToTheirOwnScore()
    {
        Begin("Groom", "Bride");
        PlayerController bride = GameCoordinator.Instance.player2;
        PoolManager.Pools["Extra"].Spawn(TestWorld.Crystal().transform, bride.transform.position + new Vector3(1.5f, 0, 0), Quaternion.identity);
        P2.SetAxis("Move Horizontal", 1f);
        Run(0.3f);
        // Player 2's points go to the right score, and the left one is unchanged.
        Assert.Equal(50, GUIContainer.Instance.ScoreGUI.rightPointValue);
        Assert.Equal(0, GUIContainer.Instance.ScoreGUI.leftPointValue);
    }

    [Fact]
    public void APowerupBlinksAndLeavesOnItsOwnAndTouchingItTakesIt()
    {
        PlayerController groom = Begin();
        // The powerup prefab is built here with a sprite, a collider and a pickup sound.
        GameObject prefab = EngineLoop.CreatePrefab("Powerup");
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<CircleCollider2D>();
        prefab.AddComponent<Powerup>().pickupSound = GameAssets.Clip("pickup");
        SpawnPool extra = PoolManager.Pools["Extra"];
        Transform untouched = extra.Spawn(prefab.transform, new Vector3(6, 6, 0), Quaternion.identity);
        Transform touched = extra.Spawn(prefab.transform, groom.transform.position + new Vector3(1.2f, 0, 0), Quaternion.identity);
        P1.SetAxis("Move Horizontal", 1f);
        Run(0.3f);
        // The powerup 1.2 units away is taken within 0.3 seconds of walking.
        Assert.False(extra.IsSpawned(touched));

        Run(4.75f);
        // About 5 seconds in, the untouched powerup is blinking, with the sprite off in this
        // phase, but still spawned.
        Assert.False(untouched.GetComponent<SpriteRenderer>().enabled);
        Assert.True(extra.IsSpawned(untouched));
        Run(5f);
        Assert.False(extra.IsSpawned(untouched));
        // About 10 seconds in, it has been despawned, and its renderer is on again for the next
        // spawn.
        Assert.True(untouched.GetComponent<SpriteRenderer>().enabled);
    }
    #endregion

    #region Hurt and death
    [Fact]
    public void AnEnemyTouchTakesHealthThenThePlayerBlinksAndCannotBeHurtForASecond()
    {
        PlayerController groom = Begin();
        PlayerHealth health = groom.GetComponent<PlayerHealth>();
        TestWorld.SpawnEnemy(groom.transform.position + new Vector3(0.9f, 0, 0));
        Run(0.05f);
        // At 0.9 units the enemy's touch costs 1 health; the sprite is off during a blink and the
        // player is on the invincible layer.
        Assert.Equal(5f, health.currentHealth);
        Assert.False(groom.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(LayerMask.NameToLayer("PlayerInvincible"), groom.gameObject.layer);
        Run(0.8f);
        // 0.85 seconds after the hit the enemy is still touching, yet the invincibility blocks any
        // more damage.
        Assert.Equal(5f, health.currentHealth);
        Run(0.3f);
        // By 1.15 seconds the invincibility has ended and the enemy, still touching, takes a
        // second point.
        Assert.Equal(4f, health.currentHealth);
    }

    [Fact]
    public void AnEnemyShotTakesItsDamageAndLowHealthFlashesRed()
    {
        PlayerController groom = Begin();
        PlayerHealth health = groom.GetComponent<PlayerHealth>();
        SpriteRenderer body = groom.GetComponent<SpriteRenderer>();
        Material original = body.sharedMaterial;
        EnemyShotAt(groom.transform.position, 5f);
        Run(0.05f);
        // The shot's 5 damage takes the 6 down to 1, and at that low health the body flashes red.
        Assert.Equal(1f, health.currentHealth);
        Assert.Equal(Color.red, body.sharedMaterial.color);
        Run(0.1f);
        // After the flash the very same material instance is back, not a copy.
        Assert.Same(original, body.sharedMaterial);
    }

    [Fact]
    public void DamageReductionHalvesHitsAboveOne()
    {
        PlayerController groom = Begin();
        TestWorld.AddBonus(MatchTwo.MatchTwoType.DamageReduction, 0f);
        EnemyShotAt(groom.transform.position, 3f);
        Run(0.05f);
        // The 3 damage shot is halved to 1.5: 6 - 1.5 = 4.5.
        Assert.Equal(4.5f, groom.GetComponent<PlayerHealth>().currentHealth);
    }

    [Fact]
    public void AtZeroHealthThePlayerDiesAndTheDeathScreenOpensWhenNoPlayerIsLeft()
    {
        PlayerController groom = Begin();
        EnemyShotAt(groom.transform.position, 6f);
        Run(0.1f);
        Assert.False(groom.controlsEnabled);
        // Death removes the child with SortOrderByYPosition and turns off the body collider.
        Assert.Null(groom.GetComponentInChildren<SortOrderByYPosition>());
        Assert.False(groom.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal("Groom (down)", Get<Image>(GUIContainer.Instance.PortraitGUI, "leftPortrait").sprite.name);
        // The saved health of player 1 is set to 0.
        Assert.Equal(0f, GameCoordinator.Instance.savedPlayer1Health);
        // With no player left alive, the death menu opens.
        Assert.NotNull(Object.FindObjectOfType<DeathMenu>());

        Run(0.5f); // the death clip puts the body away
        Assert.False(groom.gameObject.activeSelf);
    }
    #endregion

    #region Revive
    [Fact]
    public void TheLivingPlayersSuperBringsTheFallenPartnerBackBesideThemWithTwoHealth()
    {
        PlayerController groom = Begin("Groom", "Bride");
        PlayerController bride = GameCoordinator.Instance.player2;
        // 7 damage is more than the Bride's 6 health.
        EnemyShotAt(bride.transform.position, 7f);
        Run(0.6f);
        Assert.False(bride.gameObject.activeSelf);
        // The Groom is still alive, so no death menu opens.
        Assert.Null(Object.FindObjectOfType<DeathMenu>());

        // The Groom is moved to a known spot so the revive position can be checked exactly.
        groom.transform.position = new Vector3(-4, 2, 0);
        FillBar(groom);
        P1.Press("Super");
        Run(Step);
        Assert.True(bride.gameObject.activeSelf);
        // The Bride comes back at the Groom's exact position.
        Assert.Equal(new Vector3(-4, 2, 0), bride.transform.position);
        Assert.Equal(2f, bride.GetComponent<PlayerHealth>().currentHealth);
        Assert.True(bride.controlsEnabled);
        // Her portrait switches back from the "(down)" sprite to the plain one.
        Assert.Equal("Bride", Get<Image>(GUIContainer.Instance.PortraitGUI, "rightPortrait").sprite.name);
    }

    [Fact]
    public void OnTheNextFloorAFallenPlayerReturnsWithTwoHealth()
    {
        PlayerController groom = Begin("Groom", "Bride");
        PlayerController bride = GameCoordinator.Instance.player2;
        EnemyShotAt(bride.transform.position, 7f);
        Run(0.6f);

        GameObject exit = new GameObject("Exit");
        // The object is inactive while its components are added, so the trigger's Awake waits
        // until arrowPrefab has been set.
        exit.SetActive(false);
        exit.transform.position = groom.transform.position + new Vector3(-1.5f, 0, 0);
        exit.AddComponent<BoxCollider2D>();
        GameAssets.Set(exit.AddComponent<LeaveFloorTrigger>(), "arrowPrefab", EngineLoop.CreatePrefab("Arrow").transform);
        exit.SetActive(true);
        P1.SetAxis("Move Horizontal", -1f);
        // Walking left at 5 for 0.3 seconds reaches the exit 1.5 units away.
        Run(0.3f);
        P1.SetAxis("Move Horizontal", 0f);
        TestWorld.WaitForFloorStart();
        Assert.Equal(1, GameCoordinator.Instance.currentFloor);
        // The Groom keeps his full 6 and the fallen Bride starts the new floor with 2.
        Assert.Equal(6f, GameCoordinator.Instance.player1.GetComponent<PlayerHealth>().currentHealth);
        Assert.Equal(2f, GameCoordinator.Instance.player2.GetComponent<PlayerHealth>().currentHealth);
    }
    #endregion
}
