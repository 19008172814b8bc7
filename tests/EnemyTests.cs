// Regular enemies: their health, hits and deaths, each behaviour, the doors that let them in and their shots.
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts a run and builds an enemy prefab through TestEnemies. It sets private fields by
/// name with Set or Pick, then advances the game with Run or RunUntil before checking pools, score
/// and health.
/// </summary>
public class EnemyTests : GameTest
{
    #region Job
    /// <summary>
    /// A two-health guest worth 50 experience dies to held fire. The test expects 100 points, a
    /// quarter-full XP bar, one crystal from a 100% drop, one set of remains, some blood and one
    /// death in the room.
    /// </summary>
    [Fact]
    public void ShootingAnEnemyDeadScoresAndLeavesCrystalsRemainsAndBlood()
    {
        PlayerController groom = TestWorld.StartRun();
        RoomSpawnCoordinator room = TestEnemies.Room();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 2f);
        prefab.experienceValue = 50;
        Pickup crystal = TestEnemies.Drops(prefab, 100f);
        Transform remains = TestEnemies.Fx("Remains"), blood = TestEnemies.Fx("Blood");
        Set(prefab, "deathRemainsFX", new[] { remains.gameObject });
        Set(prefab, "bloodPool", blood.gameObject);
        Enemy enemy = TestEnemies.Spawn(prefab, 5f, 0f);

        // The cursor is placed on the enemy's screen point so the player's shots aim at it.
        Input.mousePosition = Camera.main.WorldToScreenPoint(enemy.transform.position);
        P1.SetButton("Fire", true);
        RunUntil(() => enemy.hasDied);
        P1.SetButton("Fire", false);
        // The extra 0.2 s lets the death's effects and pickups spawn before they are counted.
        Run(0.2f);

        Assert.True(enemy.hasDied);
        Assert.Equal(LayerMask.NameToLayer("Dead"), enemy.gameObject.layer);
        Assert.True(enemy.animator.GetTrigger("Dead"));
        Assert.Equal(100, GUIContainer.Instance.ScoreGUI.leftPointValue);
        Assert.Equal(0.25f, GUIContainer.Instance.XPGUI.leftXPBar.fillAmount, 3);
        Assert.Equal(1, TestEnemies.Count("Extra", crystal));
        Assert.Equal(1, TestEnemies.Count("Extra", remains));
        // Blood only has to be present here, because a corpse can spawn more than one pool.
        Assert.True(TestEnemies.Count("Extra", blood) > 0);
        Assert.Equal(1, room.deathNumber);
    }
    #endregion

    #region Enemy rules
    /// <summary>
    /// On floor 2 with two players, a base health of 3 is expected to become 9.
    /// </summary>
    [Fact]
    public void HealthIsScaledOnceByFloorAndTwoPlayersAndARespawnComesBackWhole()
    {
        TestWorld.StartRun("Groom", "Bride");
        GameCoordinator.Instance.currentFloor = 2;
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 3f);
        Enemy enemy = TestEnemies.Spawn(prefab, 5f, 3f);
        Assert.Equal(9f, enemy.health);

        // A 9-point hit kills it; two seconds later the corpse's collider is off.
        Hit(enemy, 9f, -1);
        Run(2f);
        Assert.False(enemy.GetComponent<Collider2D>().enabled);
        // Despawning and spawning the same prefab again returns the same object. This shows that
        // respawn restores health to the same 9 rather than scaling it again, and that it resets
        // the died flag, layer, collider, sorting layer and colour.
        PoolManager.Pools["Enemy"].Despawn(enemy.transform);
        Assert.Same(enemy, TestEnemies.Spawn(prefab, 5f, 3f));

        Assert.Equal(9f, enemy.health);
        Assert.False(enemy.hasDied);
        Assert.Equal(LayerMask.NameToLayer("Enemy"), enemy.gameObject.layer);
        Assert.True(enemy.GetComponent<Collider2D>().enabled);
        Assert.Equal("Player", enemy.spriteRenderer.sortingLayerName);
        Assert.Equal(Color.white, enemy.spriteRenderer.color);
    }

    /// <summary>
    /// The direct hit deals 1 damage with knockback 10 along (1, 0) and a 0.5 s stun.
    /// </summary>
    [Fact]
    public void AHitKnocksBackStunsAndFlashesForItsTimeAndAZeroTimeHitDoesNeither()
    {
        TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 5f);
        prefab.knockbackPowerResistance = 50f;
        Transform spark = TestEnemies.Fx("Spark");
        Set(prefab, "hitFX", spark.gameObject);
        Enemy enemy = TestEnemies.Spawn(prefab, 5f, 3f);
        Rigidbody2D body = enemy.GetComponent<Rigidbody2D>();

        // Against a knockback resistance of 50, knockback 10 is expected to leave a speed of 5
        // along (1, 0).
        enemy.ReceiveDirectDamage(1f, enemy.transform.position, Quaternion.identity, new Vector2(1f, 0f), 10f, 0.5f, true, 0);
        Assert.Equal(new Vector2(5f, 0f), body.velocity);
        Assert.True(enemy.isStunned);
        Assert.Same(enemy.tempMaterial, enemy.spriteRenderer.sharedMaterial);
        // The hit spark is spawned as a child of the enemy, so it moves with it.
        Assert.Same(enemy.transform, PoolManager.Pools["Extra"].GetPrefabPool(spark).spawned.Single().parent);

        // At 0.2 s the flash is over and the original material is back, but the 0.5 s stun still
        // holds. By 0.6 s the stun has ended and the enemy has stopped.
        Run(0.2f);
        Assert.Same(enemy.originalMaterial, enemy.spriteRenderer.sharedMaterial);
        Assert.True(enemy.isStunned);
        Run(0.4f);
        Assert.False(enemy.isStunned);
        Assert.Equal(Vector2.zero, body.velocity);
        // One point of damage leaves 4 of 5 health, and a survivor scores nothing.
        Assert.Equal(4f, enemy.health);
        Assert.Equal(0, GUIContainer.Instance.ScoreGUI.leftPointValue);

        // A hit with zero stun time neither stuns nor pushes.
        enemy.ReceiveDirectDamage(1f, enemy.transform.position, Quaternion.identity, new Vector2(1f, 0f), 10f, 0f, true, 0);
        Assert.False(enemy.isStunned);
        Assert.Equal(Vector2.zero, body.velocity);
    }

    /// <summary>
    /// A second, stunless hit lands inside a 0.5 s stun. By 0.6 s the enemy must be out of its stun
    /// and have zero drag.
    /// </summary>
    [Fact]
    public void AStunnedEnemyHitAgainWithoutStunStillComesOutOfItsStun()
    {
        TestWorld.StartRun();
        Enemy enemy = TestEnemies.Spawn(TestEnemies.Enemy<Enemy>("Guest", 5f), 5f, 3f);

        enemy.ReceiveDirectDamage(1f, enemy.transform.position, Quaternion.identity, new Vector2(1f, 0f), 10f, 0.5f, true, 0);
        Hit(enemy, 1f);
        Run(0.6f);
        Assert.False(enemy.isStunned);
        Assert.Equal(0f, enemy.GetComponent<Rigidbody2D>().drag);
    }

    /// <summary>
    /// The Animator is removed from the prefab; Unity's Destroy only takes effect at the end of the
    /// frame, hence the single step before spawning.
    /// </summary>
    [Fact]
    public void AnAnimatorlessEnemyBackFromItsPoolStandsStillAndFlashesWhenHit()
    {
        TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 1f);
        Object.Destroy(prefab.GetComponent<Animator>());
        Run(Step);
        Enemy enemy = TestEnemies.Spawn(prefab, 5f, 3f);
        // One damage kills the one-health enemy. With no death animation to wait for, it is
        // already out of the pool right after the hit.
        enemy.ReceiveDirectDamage(1f, enemy.transform.position, Quaternion.identity, new Vector2(1f, 0f), 3f, 0f, true, 0);
        Assert.False(PoolManager.Pools["Enemy"].IsSpawned(enemy.transform));

        // Respawned, the same object must stay at (5, 3) for 0.1 s and still switch to its flash
        // material when hit.
        Assert.Same(enemy, TestEnemies.Spawn(prefab, 5f, 3f));
        Run(0.1f);
        Assert.Equal(new Vector3(5f, 3f, 0f), enemy.transform.position);
        Hit(enemy, 0.5f);
        Assert.Same(enemy.tempMaterial, enemy.spriteRenderer.sharedMaterial);
    }

    /// <summary>
    /// Two one-health guests. The first is killed by player index 1 and then hit twice more; the
    /// second dies through AutoDeath. Only the kill scores, once, on the right side.
    /// </summary>
    [Fact]
    public void OnlyTheKillingPlayerScoresOnceAndAnAnimatorlessEnemyGoesBackToItsPool()
    {
        TestWorld.StartRun("Groom", "Bride");
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 1f);
        Enemy first = TestEnemies.Spawn(prefab, 5f, 3f), second = TestEnemies.Spawn(prefab, -5f, 3f);
        ScoreGUIHandler score = GUIContainer.Instance.ScoreGUI;

        Hit(first, 5f, 1);
        Hit(first, 5f, 1);
        Hit(first, 5f, 0);
        second.AutoDeath();
        Assert.Equal(0, score.leftPointValue);
        Assert.Equal(100, score.rightPointValue);

        // An enemy made by TestWorld.SpawnEnemy, killed by player 0, scores on the left. It is
        // back in its pool within 0.1 s.
        Enemy plain = TestWorld.SpawnEnemy(new Vector3(5f, -3f, 0f), 1f);
        Hit(plain, 2f, 0);
        Run(0.1f);
        Assert.Equal(100, score.leftPointValue);
        Assert.False(PoolManager.Pools["Enemy"].IsSpawned(plain.transform));
    }

    /// <summary>
    /// The base drop chance is 40%. The expected counts fit each bonus adding its percent of that
    /// base. SeedMoney's 150 adds 60, for 100 and one certain crystal. The crystal bonus's 250 adds
    /// 100 more, for 200, so the second kill drops two and the pool holds three.
    /// </summary>
    [Fact]
    public void SeedMoneyAndTheCrystalBonusAddPercentsOfTheDropChanceAndDropsStayInTheRoom()
    {
        TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 1f);
        Pickup crystal = TestEnemies.Drops(prefab, 40f);
        TestWorld.AddPerk(Perk.PerkType.SeedMoney, 150f);

        Hit(TestEnemies.Spawn(prefab, 5f, 3f), 1f, 0);
        Assert.Equal(1, TestEnemies.Count("Extra", crystal));

        TestWorld.AddBonus(MatchTwo.MatchTwoType.IncreasedCrystalDrop, 250f);
        Hit(TestEnemies.Spawn(prefab, 5f, 10f), 1f, 0);
        Transform[] drops = PoolManager.Pools["Extra"].GetPrefabPool(crystal.transform).spawned.ToArray();
        Assert.Equal(3, drops.Length);
        // The second enemy dies at y = 10, yet its drops are expected at y = 8.25. The first drop,
        // from the kill at y = 3, is skipped.
        Assert.All(drops.Skip(1), drop => Assert.Equal(8.25f, drop.position.y));
        Assert.All(drops, drop => Assert.True(drop.GetComponent<Pickup>().shouldDespawn));
    }

    /// <summary>
    /// The first guest dies to a hit with knockback 3 and a 0.2 s stun; the second dies by
    /// AutoDeath.
    /// </summary>
    [Fact]
    public void ACorpseSlidesBleedsUntilItDarkensAndLaterDeathsBleedBeneath()
    {
        TestWorld.StartRun();
        RoomSpawnCoordinator room = TestEnemies.Room();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest", 1f);
        Transform blood = TestEnemies.Fx("Blood");
        Set(prefab, "bloodPool", blood.gameObject);
        Set(prefab, "bloodPoolColor", Color.red);
        Enemy first = TestEnemies.Spawn(prefab, 5f, 3f), second = TestEnemies.Spawn(prefab, 5f, -3f);

        first.ReceiveDirectDamage(1f, first.transform.position, Quaternion.identity, new Vector2(1f, 0f), 3f, 0.2f, true, 0);
        second.AutoDeath();
        Run(0.3f);
        // The corpse keeps sliding right past x = 5.5 and is drawn on the BelowPlayer sorting
        // layer.
        Assert.True(first.transform.position.x > 5.5f);
        Assert.Equal("BelowPlayer", first.spriteRenderer.sortingLayerName);
        Run(2f);
        // The blood pools are noted after 2 s. The count a second later must match, which shows
        // the bleeding has stopped.
        Transform[] pools = PoolManager.Pools["Extra"].GetPrefabPool(blood).spawned.ToArray();
        Run(1f);

        Assert.Equal(pools.Length, TestEnemies.Count("Extra", blood));
        Assert.Equal(2, room.deathNumber);
        // The two deaths' pools sit at sorting orders 0 and -1, so the later death bleeds beneath
        // the earlier one. All of them take the configured red.
        Assert.Contains(pools, pool => pool.GetComponent<SpriteRenderer>().sortingOrder == 0);
        Assert.Contains(pools, pool => pool.GetComponent<SpriteRenderer>().sortingOrder == -1);
        Assert.All(pools, pool => Assert.Equal(Color.red, pool.GetComponent<SpriteRenderer>().color));
        Assert.NotEqual(Color.white, first.spriteRenderer.color);
        Assert.False(first.GetComponent<Collider2D>().enabled);
        Assert.False(first.animator.enabled);
    }
    #endregion

    #region Behaviours
    /// <summary>
    /// The chase's target is picked by index 1. A random detour starts after 1 s and lasts 0.5 s.
    /// </summary>
    [Fact]
    public void MoveTowardsTargetComesIntoTheRoomChasesThePlayerWithTimedDetoursAndHurtsOnContact()
    {
        PlayerController groom = TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Chaser");
        MoveTowardsTarget chase = TestEnemies.Add<MoveTowardsTarget>(prefab);
        Pick(chase, "target", 1);
        Set(chase, "timeUntilRandomMovement", 1f);
        Set(chase, "randomMovementDuration", 0.5f);
        Enemy enemy = TestEnemies.Spawn(prefab, 15f, 4f);
        Pathfinding.AIPath path = enemy.GetComponent<Pathfinding.AIPath>();
        Pathfinding.RVO.RVOController avoid = enemy.GetComponent<Pathfinding.RVO.RVOController>();

        Run(0.1f);
        // Spawned at x = 15, it first heads for (0, 4), keeping its own y.
        Assert.Equal(new Vector3(0f, 4f, 0f), path.destination);
        Run(0.6f);
        Assert.True(enemy.transform.position.x < 13.75f);
        // Once inside, it aims half a unit below the player, with avoidance priority 0.5.
        Assert.Equal(groom.transform.position - new Vector3(0f, 0.5f, 0f), path.destination);
        Assert.Equal(0.5f, avoid.priority);
        Run(0.5f);
        // Between 1 s and 1.5 s it is on its detour. Its destination lies 100 units from the
        // origin and its priority rises to 0.9, then drops back to 0.5 when the detour ends.
        Assert.Equal(100f, path.destination.magnitude, 2);
        Assert.Equal(0.9f, avoid.priority);
        Run(0.5f);
        Assert.Equal(0.5f, avoid.priority);

        PlayerHealth health = groom.GetComponent<PlayerHealth>();
        // Touching the player takes one point, from 6 to 5.
        RunUntil(() => health.currentHealth != 6f, 10f);
        Assert.Equal(5f, health.currentHealth);
    }

    /// <summary>
    /// The shooter moves for 0.5 s, waits 0.3 s, fires once, then waits 5 s, with all random
    /// offsets at zero.
    /// </summary>
    [Fact]
    public void MoveStopShootMovesAlongOneAxisStopsAndShootsAPlayerInSight()
    {
        PlayerController groom = TestWorld.StartRun();
        EnemyProjectile shot = TestEnemies.Shot<EnemyProjectile>("Pea");
        Enemy prefab = TestEnemies.Enemy<Enemy>("Shooter");
        MoveStopShoot shooter = Shooter(prefab, shot);
        Enemy enemy = TestEnemies.Spawn(prefab, 5f, 3f);

        Run(0.45f);
        Vector3 moved = enemy.transform.position;
        // At 0.45 s it has moved along only one axis.
        Assert.True(moved != new Vector3(5f, 3f, 0f) && (moved.x == 5f || moved.y == 3f));
        Run(0.1f);
        moved = enemy.transform.position;
        Assert.Equal(0, TestEnemies.Count("Projectile", shot));
        // At 0.55 s it has stopped but not fired; by 0.85 s, past 0.5 + 0.3, exactly one shot is
        // out.
        Run(0.3f);
        Assert.Equal(moved, enemy.transform.position);
        Transform fired = PoolManager.Pools["Projectile"].GetPrefabPool(shot.transform).spawned.Single();
        Vector3 aim = (groom.transform.position - moved).normalized;
        // A dot product above 0.99 means the shot flies within about 8 degrees of the player.
        Assert.True(fired.right.x * aim.x + fired.right.y * aim.y > 0.99f);

        Run(1.5f);
        // By about 2.35 s the shot has reached the player, taking health from 6 to 5.
        Assert.Equal(5f, groom.GetComponent<PlayerHealth>().currentHealth);
    }

    /// <summary>
    /// With a muzzle flash set and the wait after firing cut to 0.2 s, a second shot comes out
    /// within 3.2 s.
    /// </summary>
    [Fact]
    public void MoveStopShootWithAMuzzleFlashButNoWeaponsFiresAndFiresAgain()
    {
        TestWorld.StartRun();
        EnemyProjectile shot = TestEnemies.Shot<EnemyProjectile>("Pea");
        shot.gameObject.AddComponent<Fired>().kind = "Pea";
        Enemy prefab = TestEnemies.Enemy<Enemy>("Shooter");
        MoveStopShoot shooter = Shooter(prefab, shot);
        Set(shooter, "muzzleFlash", TestEnemies.Fx("Flash"));
        Set(shooter, "timeToWaitAfterFiring", 0.2f);
        TestEnemies.Spawn(prefab, 5f, 3f);

        Run(3.2f);
        Assert.Equal(2, Fired.Count("Pea"));
    }

    /// <summary>
    /// A wall at x = 2.5 stands between the shooter at x = 6 and the player. No shot is fired and
    /// the player keeps all 6 health.
    /// </summary>
    [Fact]
    public void MoveStopShootBehindAWallMovesAgainWithoutFiring()
    {
        PlayerController groom = TestWorld.StartRun();
        TestWorld.Wall(new Vector3(2.5f, 0f, 0f), new Vector2(1f, 30f));
        EnemyProjectile shot = TestEnemies.Shot<EnemyProjectile>("Pea");
        Enemy prefab = TestEnemies.Enemy<Enemy>("Shooter");
        Shooter(prefab, shot);
        TestEnemies.Spawn(prefab, 6f, 3f);

        Run(3f);
        Assert.Equal(0, TestEnemies.Count("Projectile", shot));
        Assert.Equal(6f, groom.GetComponent<PlayerHealth>().currentHealth);
    }

    /// <summary>
    /// The grape makes two moves at speed 2, each 0.5 s long, before exploding. Its Explode clip
    /// lasts 0.8 s.
    /// </summary>
    [Fact]
    public void MoveAwayThenExplodeWalksOffShakesFlashesAndBurstsIntoARing()
    {
        TestWorld.StartRun();
        EnemyProjectile shot = TestEnemies.Shot<EnemyProjectile>("Seed");
        Enemy prefab = TestEnemies.Enemy<Enemy>("Grape");
        MoveAwayThenExplode grape = Exploder(prefab, shot);
        Set(grape, "numberOfTimesToMoveBeforeExploding", 2);
        prefab.movementSpeed = 2f;
        Enemy enemy = TestEnemies.Spawn(prefab, 0f, -8f);

        Run(0.9f);
        Assert.False(InState(enemy.animator, "Explode"));
        // At 0.9 s it is still walking and has moved more than a unit from (0, -8).
        Assert.True((enemy.transform.position - new Vector3(0f, -8f, 0f)).magnitude > 1f);
        RunUntil(() => InState(enemy.animator, "Explode"), 0.75f);
        // While exploding, its knockback resistance is 100.
        Assert.Equal(100f, enemy.knockbackPowerResistance);
        Vector3 center = enemy.transform.position;
        Run(0.3f);
        Vector3 shake = enemy.transform.position - center;
        // The shake moves it less than 0.3 units and by the same amount on x and y.
        Assert.True(shake.magnitude < 0.3f && Mathf.Abs(shake.x - shake.y) < 0.001f);

        // The clip's events burst it at 0.7 s and put it away at its end.
        Run(0.7f);
        Transform[] ring = PoolManager.Pools["Projectile"].GetPrefabPool(shot.transform).spawned.ToArray();
        // The burst is a ring of eight seeds, 45 degrees apart, all already more than 1.5 units
        // out.
        Assert.Equal(new[] { 0, 45, 90, 135, 180, 225, 270, 315 }, ring.Select(Heading).OrderBy(a => a));
        Assert.All(ring, seed => Assert.True((seed.position - center).magnitude > 1.5f));
        Assert.Equal(LayerMask.NameToLayer("Dead"), enemy.gameObject.layer);
        // The explosion leaves the grape on the Dead layer without scoring.
        Assert.Equal(0, GUIContainer.Instance.ScoreGUI.leftPointValue);
    }

    /// Free to walk, it makes its three moves and then bursts; unable to move, it bursts early.
    [Theory]
    [InlineData(2f, 0f, -8f, 1.4f, 0.2f)]
    [InlineData(0f, 3f, 3f, 0.4f, 0.3f)]
    public void MoveAwayThenExplodeBurstsAfterItsMovesOrEarlyWhenItCannotMove(float speed, float x, float y, float calmFor, float burstWithin)
    {
        // At speed 2 from (0, -8) it is still calm at 1.4 s and explodes by 1.6 s, after three 0.5
        // s moves. At speed 0 from (3, 3) it explodes between 0.4 s and 0.7 s.
        TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Grape");
        prefab.movementSpeed = speed;
        Exploder(prefab, TestEnemies.Shot<EnemyProjectile>("Seed"));
        Enemy enemy = TestEnemies.Spawn(prefab, x, y);

        Run(calmFor);
        Assert.False(InState(enemy.animator, "Explode"));
        Run(burstWithin);
        Assert.True(InState(enemy.animator, "Explode"));
    }

    /// <summary>
    /// Four thin walls box the bouncer in. Their inner faces lie at x 1.6 to 6.4 and y 0.6 to 5.4,
    /// so it must stay strictly inside those bounds.
    /// </summary>
    [Fact]
    public void DiagonalMovementBouncesOffWallsInsideItsBox()
    {
        TestWorld.StartRun();
        TestWorld.Wall(new Vector3(1.5f, 3f, 0f), new Vector2(0.2f, 6f));
        TestWorld.Wall(new Vector3(6.5f, 3f, 0f), new Vector2(0.2f, 6f));
        TestWorld.Wall(new Vector3(4f, 0.5f, 0f), new Vector2(6f, 0.2f));
        TestWorld.Wall(new Vector3(4f, 5.5f, 0f), new Vector2(6f, 0.2f));
        Enemy prefab = TestEnemies.Enemy<Enemy>("Bouncer");
        Set(TestEnemies.Add<DiagonalMovement>(prefab), "wallHitLayer", (LayerMask)LayerMask.GetMask("ProjectileWall"));
        Enemy enemy = TestEnemies.Spawn(prefab, 4f, 3f);

        int bounces = 0;
        Vector2 direction = enemy.moveDirection;
        // Over 240 frames, each change of direction must flip exactly one component, as a bounce
        // off one wall does.
        for (int i = 0; i < 240; i++)
        {
            EngineLoop.Frame(Step);
            Vector3 at = enemy.transform.position;
            Assert.True(at.x > 1.6f && at.x < 6.4f && at.y > 0.6f && at.y < 5.4f);
            if (enemy.moveDirection != direction)
            {
                Assert.True(enemy.moveDirection == new Vector2(-direction.x, direction.y) || enemy.moveDirection == new Vector2(direction.x, -direction.y));
                direction = enemy.moveDirection;
                bounces++;
            }
        }
        Assert.True(bounces >= 2);
        // After its bounces it still moves diagonally, with |x| at 0.7071, which is 1/√2.
        Assert.Equal(0.7071f, Mathf.Abs(direction.x), 3);
    }

    /// <summary>
    /// The melon fires a ring every 1 s cooldown after flashing for 0.5 s.
    /// </summary>
    [Fact]
    public void FiresInAllDirectionsFlashesThenFiresRingsUntilItDies()
    {
        TestWorld.StartRun();
        EnemyProjectile shot = TestEnemies.Shot<EnemyProjectile>("Pip");
        Enemy prefab = TestEnemies.Enemy<Enemy>("Melon", 1f);
        FiresInAllDirections rings = TestEnemies.Add<FiresInAllDirections>(prefab);
        Set(rings, "projectilePrefab", shot);
        Set(rings, "cooldown", 1f);
        Set(rings, "timeToFlashBeforeFiring", 0.5f);
        Enemy enemy = TestEnemies.Spawn(prefab, 5f, 4f);

        Run(1.1f);
        // At 1.1 s it is flashing and has not fired. By 1.6 s the flash is over and a ring of six,
        // 60 degrees apart, is out.
        Assert.Same(enemy.tempMaterial, enemy.spriteRenderer.sharedMaterial);
        Assert.Equal(0, TestEnemies.Count("Projectile", shot));
        Run(0.5f);
        Assert.Same(enemy.originalMaterial, enemy.spriteRenderer.sharedMaterial);
        Assert.Equal(new[] { 0, 60, 120, 180, 240, 300 }, PoolManager.Pools["Projectile"].GetPrefabPool(shot.transform).spawned.Select(Heading));
        Run(1.5f);
        // By 3.1 s a second ring brings the count to 12. After it dies the count stays at 12.
        Assert.Equal(12, TestEnemies.Count("Projectile", shot));

        Hit(enemy, 1f, 0);
        Run(3f);
        Assert.Equal(12, TestEnemies.Count("Projectile", shot));
    }

    /// <summary>
    /// The gunner's target type is picked by index 1, with no spawn points. It activates after 0.2
    /// s, fires at rate 2, and checks line of sight against the player and walls.
    /// </summary>
    [Fact]
    public void ShootAtTargetFiresBurstsAtAPlayerInSightButNotThroughWallsOrInCutscenes()
    {
        PlayerController groom = TestWorld.StartRun();
        GameObject wall = TestWorld.Wall(new Vector3(2f, 0f, 0f), new Vector2(1f, 4f));
        EnemyProjectile shot = TestEnemies.Shot<EnemyProjectile>("Bolt");
        Enemy prefab = TestEnemies.Enemy<Enemy>("Gunner");
        ShootAtTarget gun = TestEnemies.Add<ShootAtTarget>(prefab);
        Pick(gun, "targetType", 1);
        Set(gun, "projectile", shot);
        Set(gun, "projectileSpawnPositions", new Transform[0]);
        Set(gun, "timeUntilActivated", 0.2f);
        Set(gun, "fireRate", 2f);
        Set(gun, "losHitLayer", (LayerMask)LayerMask.GetMask("Player", "ProjectileWall"));
        TestEnemies.Spawn(prefab, 5f, 0f);

        // For 1.5 s the wall blocks its view. For the next 1.5 s the wall is gone but a cutscene
        // runs; neither period gives a shot.
        Run(1.5f);
        Assert.Equal(0, TestEnemies.Count("Projectile", shot));
        PlayerInputManager.Instance.cutsceneInProgress = true;
        Object.Destroy(wall);
        Run(1.5f);
        Assert.Equal(0, TestEnemies.Count("Projectile", shot));

        PlayerInputManager.Instance.cutsceneInProgress = false;
        Run(2.2f);
        PrefabPool shots = PoolManager.Pools["Projectile"].GetPrefabPool(shot.transform);
        // Shots that already hit the player are despawned, so both lists are counted. The burst is
        // three shots, all flying at 180 degrees.
        Transform[] burst = shots.spawned.Concat(shots.despawned).ToArray();
        Assert.Equal(3, burst.Length);
        Assert.All(burst.Select(Heading), heading => Assert.Equal(180, heading));
        Assert.Equal(5f, groom.GetComponent<PlayerHealth>().currentHealth);
    }

    /// <summary>
    /// Both turrets wait a 1 s cooldown, charge for 0.5 s, and fire four shots.
    /// </summary>
    [Fact]
    public void TurretsChargeUpThenFireRingsOrSpirals()
    {
        TestWorld.StartRun();
        EnemyProjectile ringShot = TestEnemies.Shot<EnemyProjectile>("RingShot"), spiralShot = TestEnemies.Shot<EnemyProjectile>("SpiralShot");
        Enemy ring = SpawnTurret("Ring", ringShot, 0), spiral = SpawnTurret("Spiral", spiralShot, 1);

        Run(1.05f);
        // At 1.05 s the ring turret has only its Chargeup trigger. By 1.55 s it has fired four
        // shots, 90 degrees apart, and 0.2 s later it resets.
        Assert.True(ring.animator.GetTrigger("Chargeup"));
        Assert.False(ring.animator.GetTrigger("Shoot"));
        Run(0.5f);
        Assert.True(ring.animator.GetTrigger("Shoot"));
        Assert.Equal(new[] { 0, 90, 180, 270 }, PoolManager.Pools["Projectile"].GetPrefabPool(ringShot.transform).spawned.Select(Heading));
        Run(0.2f);
        Assert.True(ring.animator.GetTrigger("Reset"));
        Run(1.5f);
        // After a further 1.5 s, a second ring makes eight shots.
        Assert.Equal(8, TestEnemies.Count("Projectile", ringShot));

        int[] headings = PoolManager.Pools["Projectile"].GetPrefabPool(spiralShot.transform).spawned.Select(Heading).ToArray();
        // The spiral starts at 90 degrees and steps 10 degrees clockwise over its 0.5 s. Frame
        // timing decides whether a sixth shot is already out.
        Assert.Equal(new[] { 90, 80, 70, 60, 50 }, headings.Take(5));
        Assert.InRange(headings.Length, 5, 6);
    }

    /// <summary>
    /// Each pod shakes for 0.5 s before producing, once per second, up to two one-health children.
    /// </summary>
    [Fact]
    public void ProducerShakesAndSpawnsPlainEnemiesUntilItsCountOrItsDeath()
    {
        TestWorld.StartRun();
        Enemy child = TestEnemies.Enemy<Enemy>("Seedling", 1f);
        Pickup crystal = TestEnemies.Drops(child, 100f);
        Spawner prefab = TestEnemies.Enemy<Spawner>("Pod");
        Producer producer = TestEnemies.Add<Producer>(prefab);
        producer.spawnRate = 1f;
        producer.enemyPrefab = child;
        Set(producer, "maxSpawns", 2);
        Set(producer, "timeToShakeBeforeSpawn", 0.5f);
        Spawner pod = TestEnemies.Spawn(prefab, 5f, 3f, "Spawner"), doomed = TestEnemies.Spawn(prefab, -5f, 3f, "Spawner");

        Run(1.1f);
        Assert.True(pod.animator.GetBool("IsShaking"));
        // The second pod is killed mid-shake, so one child exists at 1.6 s. It appears at (5, 2),
        // one unit below the living pod.
        Hit(doomed, 10f, 0);
        Run(0.5f);
        Enemy first = PoolManager.Pools["Enemy"].GetPrefabPool(child.transform).spawned.Single().GetComponent<Enemy>();
        Assert.Equal(new Vector3(5f, 2f, 0f), first.transform.position);
        Run(5f);
        // Five seconds later there are still two children, the cap.
        Assert.Equal(2, TestEnemies.Count("Enemy", child));

        int score = GUIContainer.Instance.ScoreGUI.leftPointValue;
        // A produced child gives no score and no crystal, despite its 100% drop chance.
        Hit(first, 1f, 0);
        Assert.Equal(score, GUIContainer.Instance.ScoreGUI.leftPointValue);
        Assert.Equal(0, TestEnemies.Count("Extra", crystal));
    }

    /// <summary>
    /// The laser sits at x = 5, turned 180 degrees so it points left. It has a 0.2 s charge state
    /// whose end event switches the beam on.
    /// </summary>
    [Fact]
    public void LaserBeamDrawsToWhatItTouchesAndHurtsItForItsDuration()
    {
        PlayerController groom = TestWorld.StartRun();
        GameObject go = new GameObject("Laser");
        go.SetActive(false);
        go.transform.position = new Vector3(5f, 0f, 0f);
        go.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        LineRenderer line = go.AddComponent<LineRenderer>();
        Animator animator = go.AddComponent<Animator>();
        animator.AddState("Idle", 0f, "!startLaser");
        animator.AddState("Charge", 0.2f, "startLaser").AddEvent(0.2f, "ActivateLaser");
        LaserBeam laser = go.AddComponent<LaserBeam>();
        laser.rayInstantiatePos = go.transform;
        laser.laserGlow = new GameObject("Glow").transform;
        laser.laserGlow.SetParent(go.transform, false);
        laser.hitLayer = LayerMask.GetMask("Player", "ProjectileWall");
        laser.rayDuration = 1f;
        laser.laserDamage = 2;
        laser.laserHitEmitter = TestEnemies.Fx("LaserHit").gameObject;
        laser.laserMeltEmitter = TestEnemies.Fx("LaserMelt").gameObject;
        go.SetActive(true);

        float health = groom.GetComponent<PlayerHealth>().GetHealth(), start = Time.time;
        laser.FireLaser();
        RunUntil(() => line.enabled, 0.25f); // the charge clip's end (0.2 s) switches the beam on
        Assert.True(Time.time - start > 0.19f);
        // The beam is expected to end half a unit to the right of the player's x, and the glow is
        // shown.
        Assert.Equal(groom.transform.position.x + 0.5f, line.GetPosition(1).x, 2);
        Assert.True(laser.laserGlow.gameObject.activeSelf);

        // Hurt, the player is invincible for a while and the beam passes on to the wall.
        Run(0.5f);
        // The hit costs 2 health; after it, the beam reaches past the player.
        Assert.Equal(health - 2f, groom.GetComponent<PlayerHealth>().GetHealth());
        Assert.True(line.GetPosition(1).x < groom.transform.position.x);

        Run(0.6f);
        // About 1.3 s after firing, past its 1 s duration, the beam, line and glow are all off.
        Assert.False(laser.laserOn);
        Assert.False(line.enabled);
        Assert.False(laser.laserGlow.gameObject.activeSelf);
    }

    /// <summary>
    /// The door is at (-14, 2) on the left wall. Each request opens it and lets one enemy in after
    /// a 0.5 s delay.
    /// </summary>
    [Fact]
    public void ADoorOpensLetsEachEnemyInAfterItsDelayAndClosesAfterTheLast()
    {
        TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest");
        GameObject go = new GameObject("Door");
        go.transform.position = new Vector3(-14f, 2f, 0f);
        Animator animator = go.AddComponent<Animator>();
        Door door = go.AddComponent<Door>();
        door.location = Door.WallLocation.Left;

        door.OpenDoorAndSpawnEnemy(prefab.transform, 0.5f);
        Assert.True(animator.GetTrigger("OpenDoor"));
        Run(0.55f);
        // The enemy appears at (-13, 2), one unit inside the wall.
        Assert.Equal(new Vector3(-13f, 2f, 0f), PoolManager.Pools["Enemy"].GetPrefabPool(prefab.transform).spawned.Single().position);
        Run(0.5f);
        door.OpenDoorAndSpawnEnemy(prefab.transform, 0.5f);
        Run(1.5f);
        // The door stays open 1.5 s after the second enemy comes in, and closes within a further
        // 1.1 s.
        Assert.False(animator.GetTrigger("CloseDoor"));
        Assert.Equal(2, TestEnemies.Count("Enemy", prefab));
        Run(1.1f);
        Assert.True(animator.GetTrigger("CloseDoor"));
    }

    /// <summary>
    /// The table at (4, 4) lets its enemy out at (4, 2.5), 1.5 units below, and only after the 0.3
    /// s delay.
    /// </summary>
    [Fact]
    public void ATableLetsAnEnemyOutBelowItUnlessItIsBroken()
    {
        TestWorld.StartRun();
        Enemy prefab = TestEnemies.Enemy<Enemy>("Guest");
        Table table = new GameObject("Table").AddComponent<Table>();
        table.transform.position = new Vector3(4f, 4f, 0f);

        table.SpawnEnemyFromTable(prefab.transform, 0.3f);
        Run(0.25f);
        Assert.Equal(0, TestEnemies.Count("Enemy", prefab));
        Run(0.1f);
        Assert.Equal(new Vector3(4f, 2.5f, 0f), PoolManager.Pools["Enemy"].GetPrefabPool(prefab.transform).spawned.Single().position);

        // A broken table spawns nothing, so the count stays at one.
        table.isDestroyed = true;
        table.SpawnEnemyFromTable(prefab.transform, 0f);
        Run(0.5f);
        Assert.Equal(1, TestEnemies.Count("Enemy", prefab));
    }
    #endregion

    #region Shots
    /// <summary>
    /// Pea shots fly at speed 8. One heads left at the player from (4, 0); the other heads right
    /// from (4, 4) towards the wall centred at x = 8.
    /// </summary>
    [Fact]
    public void AnEnemyShotFliesHurtsThePlayerItMeetsAndStopsAtAWall()
    {
        PlayerController groom = TestWorld.StartRun();
        TestWorld.Wall(new Vector3(8f, 4f, 0f), new Vector2(1f, 4f));
        EnemyProjectile prefab = TestEnemies.Shot<EnemyProjectile>("Pea", 8f, 2f);
        Transform atPlayer = PoolManager.Pools["Projectile"].Spawn(prefab.transform, new Vector3(4f, 0f, 0f), Quaternion.Euler(0f, 0f, 180f));
        Transform atWall = PoolManager.Pools["Projectile"].Spawn(prefab.transform, new Vector3(4f, 4f, 0f), Quaternion.identity);

        Run(0.25f);
        // After 0.25 s at speed 8 the first shot has gone 2 units, to x = 2.
        Assert.Equal(2f, atPlayer.position.x, 1);
        Run(0.5f);
        // Reaching the player costs 2, leaving 4. Both shots are despawned, and the wall hit's
        // effect appears between x 7 and 8.
        Assert.Equal(4f, groom.GetComponent<PlayerHealth>().currentHealth);
        Assert.False(PoolManager.Pools["Projectile"].IsSpawned(atPlayer));
        Assert.False(PoolManager.Pools["Projectile"].IsSpawned(atWall));
        Transform hit = PoolManager.Pools["Extra"].GetPrefabPool(Get<GameObject>(prefab, "wallHitFX").transform).spawned.Single(fx => fx.position.y > 2f);
        Assert.InRange(hit.position.x, 7f, 8f);
    }

    /// <summary>
    /// A king bolt at speed 8 flies left from (3, 0).
    /// </summary>
    [Fact]
    public void AKingShotStretchesAsItFliesHurtsButFliesOnAndStartsAnewWhenReused()
    {
        PlayerController groom = TestWorld.StartRun();
        KingProjectile prefab = TestEnemies.Shot<KingProjectile>("Scepter Bolt", 8f);
        Transform bolt = PoolManager.Pools["Projectile"].Spawn(prefab.transform, new Vector3(3f, 0f, 0f), Quaternion.Euler(0f, 0f, 180f));

        Run(0.5f);
        // After 0.5 s it is stretched to a height of 6. It has cost the player one health but
        // keeps flying.
        Assert.Equal(6f, bolt.localScale.y, 1);
        Assert.Equal(5f, groom.GetComponent<PlayerHealth>().currentHealth);
        Assert.True(PoolManager.Pools["Projectile"].IsSpawned(bolt));

        PoolManager.Pools["Projectile"].Despawn(bolt);
        // Reused from the pool, the same bolt starts again at a height of 1.
        Assert.Same(bolt, PoolManager.Pools["Projectile"].Spawn(prefab.transform, new Vector3(3f, 6f, 0f), Quaternion.identity));
        Assert.Equal(1f, bolt.localScale.y);
    }
    #endregion

    #region Builders
    /// <summary>Sets a private enum field to its value of that index.</summary>
    static void Pick(object target, string field, int index)
    {
        // The field is looked up as a non-public instance field, and the index is turned into that
        // enum's value.
        var info = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        info.SetValue(target, System.Enum.ToObject(info.FieldType, index));
    }

    /// <summary>The direction a shot flies, in whole degrees from 0 to 359.</summary>
    static int Heading(Transform shot)
    {
        // Atan2 gives -180 to 180 degrees; adding 360 and taking the remainder maps that to 0 to
        // 359. For example, a shot pointing down, at -90, becomes 270, and -179.6 rounds to -180
        // and becomes 180.
        return ((int)Mathf.Round(Mathf.Atan2(shot.right.y, shot.right.x) * Mathf.Rad2Deg) + 360) % 360;
    }

    static MoveStopShoot Shooter(Enemy prefab, EnemyProjectile shot)
    {
        MoveStopShoot shooter = TestEnemies.Add<MoveStopShoot>(prefab);
        Set(shooter, "projectile", shot);
        Set(shooter, "hitLayer", (LayerMask)LayerMask.GetMask("Player", "ProjectileWall"));
        foreach (string wait in new[] { "timeToMoveFor", "timeToWaitUntilFiring", "timeToWaitAfterFiring" })
        {
            // Each wait's random offset field is its name with a capital first letter after
            // "offset", for example offsetTimeToMoveFor. Setting them all to 0 makes the timings
            // exact.
            Set(shooter, "offset" + char.ToUpper(wait[0]) + wait.Substring(1), 0f);
        }
        Set(shooter, "timeToMoveFor", 0.5f);
        Set(shooter, "timeToWaitUntilFiring", 0.3f);
        // The 5 s wait after firing leaves room for only one shot in most tests.
        Set(shooter, "timeToWaitAfterFiring", 5f);
        return shooter;
    }

    static MoveAwayThenExplode Exploder(Enemy prefab, EnemyProjectile shot)
    {
        MoveAwayThenExplode grape = TestEnemies.Add<MoveAwayThenExplode>(prefab);
        Set(grape, "projectile", shot);
        Set(grape, "timeToMoveFor", 0.5f);
        Animator animator = prefab.GetComponent<Animator>();
        // The Explode state is entered by the Explode trigger and lasts 0.8 s. Its events speed up
        // the flash at 0.4 s, fire the ring at 0.7 s and clean up at 0.8 s.
        animator.AddState("Idle", 0f);
        animator.AddState("Explode", 0.8f, "Explode").AddEvent(0.4f, "IncreaseFlashSpeed").AddEvent(0.7f, "Explode").AddEvent(0.8f, "CleanupAfterExplode");
        return grape;
    }

    static Enemy SpawnTurret(string name, EnemyProjectile shot, int fireType)
    {
        Enemy prefab = TestEnemies.Enemy<Enemy>(name);
        // A static body keeps the turret from being pushed.
        prefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        Turret turret = TestEnemies.Add<Turret>(prefab);
        Set(turret, "projectilePrefab", shot);
        Pick(turret, "fireType", fireType);
        Set(turret, "cooldown", 1f);
        Set(turret, "timeToChargeupBeforeFiring", 0.5f);
        Set(turret, "numberOfProjectiles", 4);
        Set(turret, "startAngle", 90f);
        Set(turret, "angleBetweenProjectiles", 10f);
        Set(turret, "duration", 0.5f);
        // Fire type 0 is placed at x = 5 and any other at x = -5, so the two turrets' shots start
        // apart.
        return TestEnemies.Spawn(prefab, fireType == 0 ? 5f : -5f, 5f);
    }
    #endregion
}
