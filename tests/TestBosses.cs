/*
 * The bosses as their prefabs hold them (body, parts with animators, guns, shots, effects), each
 * fought in TestFloor's boss room made the only room of the floor a run starts on. The players come
 * in from the bottom hallway.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using PathologicalGames;
using UnityEngine;
using static TestFloor;
using Dir = HallwayTrigger.HallwayTriggerDirection;

public static class TestBosses
{
    public static Collider2D Exit;
    public static Collider2D ExitWall;

    /// <summary>
    /// Starts a returning player's run on floor `floor` whose first room is the boss room holding
    /// what `boss` builds under it; returns the boss once the room is up.
    /// </summary>
    public static T Fight<T>(Func<Transform, T> boss, int floor = 0, string player2 = "") where T : EnemyBoss
    {
        TestWorld.Build();
        GameCoordinator.Instance.currentFloor = floor;
        T made = null;
        TestWorld.StartRun("Groom", player2, () => made = BossRoom(boss), returning: true);
        return made;
    }

    /// <summary>The boss room, instantiated as the floor's only room, with the players below the boss.</summary>
    static T BossRoom<T>(Func<Transform, T> boss) where T : EnemyBoss
    {
        new GameObject("Pathfinding").AddComponent<AstarPath>();
        new GameObject("Lighting").AddComponent<LightingManager2D>();
        foreach (PlayerController player in UnityEngine.Object.FindObjectsOfType<PlayerController>())
        {
            player.transform.position = new Vector3(player.characterName == "Groom" ? -6 : 6, -9, 0);
        }

        RoomSpawnCoordinator template = TestFloor.BossRoom(Dir.Bottom, boss);
        template.gameObject.SetActive(false);
        RoomSpawnCoordinator room = UnityEngine.Object.Instantiate(template);
        FloorBossBehavior intro = room.GetComponent<FloorBossBehavior>();
        Exit = TestWorld.Get<Collider2D>(intro, "floorTransitionCollider");
        ExitWall = TestWorld.Get<Collider2D[]>(intro, "turnOffColliders")[0];
        RoomNavigator floor = new GameObject("Floor").AddComponent<RoomNavigator>();
        floor.rooms = new RoomSpawnCoordinator[1, 1];
        floor.rooms[0, 0] = room;
        return TestWorld.Get<T>(room, "boss");
    }

    #region Bosses
    /// <summary>Peach at the top of the room with one gun on a pivot, shooting PeachShot; cries every 2 s at most.</summary>
    public static Peach Peach(Transform room)
    {
        GameObject go = Part(room, "Peach", new Vector3(0, 6));
        Peach peach = Body<Peach>(go, 40f);
        PeachBehavior behavior = go.AddComponent<PeachBehavior>();
        GameObject gun = Part(Part(go.transform, "GunPivot", new Vector3(1.5f, 0)).transform, "Gun", new Vector3(0.5f, 0));
        Drawn(gun);
        PeachGun peachGun = gun.AddComponent<PeachGun>();
        peachGun.bulletSpawnPosition = peachGun.muzzleFlashSpawnPosition = Part(gun.transform, "Muzzle", new Vector3(1, 0)).transform;
        Animator gunFall = Part(go.transform, "GunFall").AddComponent<Animator>();
        gunFall.enabled = false;
        Set(peach, "gunFallAnimator", gunFall);
        Set(peach, "hurtAudioClip", new AudioClip { name = "PeachHurt", length = 60f });
        Set(peach, "hurtCooldownRange", 0f);
        Set(behavior, "projectile", Shot<EnemyProjectile>("PeachShot"));
        Set(behavior, "frontGun", peachGun);
        Set(behavior, "hitLayer", (LayerMask)LayerMask.GetMask("Player"));
        GameAssets.FillBlanks(behavior);
        return Placed(peach);
    }

    /// <summary>The queen with her face, rod, limbs and body, walking between two spots low in the room.</summary>
    public static PineappleQueen Queen(Transform room)
    {
        GameObject go = Part(room, "PineappleQueen", new Vector3(0, 4));
        PineappleQueen queen = Body<PineappleQueen>(go, 60f);
        SpriteRenderer[] parts = Parts(go, typeof(PQFace), typeof(PQRod), typeof(PQLimbs), typeof(PQBody));
        Set(queen, "spriteRenderers", parts);
        Clips(parts, 1.5f, 1f, ScriptableObject.CreateInstance<PQRodAttackStateMachine>(), ScriptableObject.CreateInstance<PQRodRecoveryStateMachine>());
        Set(queen, "movementPositions", new[] { new Vector3(8, -4), new Vector3(-12, -4) });
        Set(queen, "rodPosition", Part(go.transform, "RodTip", new Vector3(2.5f, 0)).transform);
        Set(queen, "normalProjectilePrefab", Shot<EnemyProjectile>("QueenShot"));
        Set(queen, "darkProjectilePrefab", Shot<EnemyProjectile>("QueenDarkShot"));
        Set(queen, "characterLight", Part(go.transform, "Light"));
        Set(queen, "explosion", TestEnemies.Fx("Explosion"));
        Set(queen, "finalExplosion", TestEnemies.Fx("FinalExplosion"));
        return Placed(queen);
    }

    /// <summary>The king on his line at y 7.5, right of the room's middle; his duplicate is a pooled copy.</summary>
    public static AppleKing King(Transform room)
    {
        KingProjectile beam = Shot<KingProjectile>("KingBeam");
        EnemyProjectile orb = Shot<EnemyProjectile>("KingOrb"), darkOrb = Shot<EnemyProjectile>("KingDarkOrb");
        AppleKing king = King(Part(room, "AppleKing", new Vector3(6, 7.5f)), beam, orb, darkOrb);
        Set(king, "appleKingDuplicate", King(EngineLoop.CreatePrefab("AppleKingDuplicate"), beam, orb, darkOrb).transform);
        return Placed(king);
    }

    static AppleKing King(GameObject go, KingProjectile beam, EnemyProjectile orb, EnemyProjectile darkOrb)
    {
        AppleKing king = Body<AppleKing>(go, 100f);
        SpriteRenderer[] parts = Parts(go, typeof(AKFace), typeof(AKScepter), typeof(AKLimbs), typeof(AKBody));
        Set(king, "spriteRenderers", parts);
        Clips(parts, 0.6f, 0.7f, ScriptableObject.CreateInstance<AKScepterAttackStateMachine>(), ScriptableObject.CreateInstance<AKScepterRecoveryStateMachine>());
        Set(king, "rodPosition", Part(go.transform, "ScepterTip", new Vector3(0, -2.5f)).transform);
        Set(king, "expandingBeamProjectile", beam);
        Set(king, "orbProjectile", orb);
        Set(king, "darkOrbProjectile", darkOrb);
        Set(king, "playerWalls", Part(go.transform, "PlayerWalls"));
        Set(king, "barrels", Part(go.transform, "Barrels"));
        Set(king, "characterLight", Part(go.transform, "Light"));
        Set(king, "explosion", TestEnemies.Fx("Explosion"));
        Set(king, "finalExplosion", TestEnemies.Fx("FinalExplosion"));
        GameAssets.FillBlanks(king);
        king.originalMaterial = king.tempMaterial = null;
        return king;
    }

    /// <summary>
    /// The cake with a ring turret, a producer (spawnRate 1, so stage pairs come every 4 s), stage
    /// enemies, the white circle, the black box, the wall round it and its hit box.
    /// </summary>
    public static InfestedCake Cake(Transform room)
    {
        GameObject go = Part(room, "InfestedCake", new Vector3(0, 6));
        InfestedCake cake = Body<InfestedCake>(go, 100f);
        go.AddComponent<CapsuleCollider2D>().enabled = false;
        go.AddComponent<LightingSpriteRenderer2D>();
        EnemyProjectile shot = Shot<EnemyProjectile>("CakeShot");

        GameObject turret = Minion(Part(go.transform, "Turret", new Vector3(3, 0)));
        turret.AddComponent<Animator>();
        Set(turret.AddComponent<Turret>(), "projectilePrefab", shot);
        GameAssets.FillBlanks(turret.GetComponent<Turret>());
        GameObject spawner = Minion(Part(go.transform, "Spawner", new Vector3(-3, 0)));
        Producer producer = spawner.AddComponent<Producer>();
        producer.enabled = false;
        producer.spawnRate = 1f;
        producer.enemyPrefab = Minion(EngineLoop.CreatePrefab("Fly")).GetComponent<Enemy>();

        Set(cake, "turrets", new[] { turret.GetComponent<Turret>() });
        Set(cake, "producerReplacement", Minion(EngineLoop.CreatePrefab("Replacement")).GetComponent<Enemy>());
        foreach (string stage in new[] { "first", "second", "third" })
        {
            Set(cake, stage + "StageEnemies", new[] { Minion(EngineLoop.CreatePrefab(stage + "Stage")).GetComponent<Enemy>() });
        }
        Set(cake, "explosionOne", TestEnemies.Fx("ExplosionOne"));
        Set(cake, "explosionTwo", TestEnemies.Fx("ExplosionTwo"));
        GameObject circle = Part(go.transform, "WhiteCircle");
        circle.AddComponent<SpriteRenderer>();
        circle.SetActive(false);
        Set(cake, "whiteCircle", circle.transform);
        Set(cake, "whitePanelSprite", new Sprite { name = "WhiteFrame" });
        GameObject wall = Part(go.transform, "ProjectileWall");
        wall.layer = LayerMask.NameToLayer("ProjectileWall");
        Set(cake, "projectileWall", wall.AddComponent<BoxCollider2D>());
        GameObject box = Part(go.transform, "BlackBox");
        box.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        box.SetActive(false);
        Set(cake, "blackBox", box.GetComponent<SpriteRenderer>());
        Set(cake, "projectilePrefab", shot);
        return Placed(cake);
    }
    #endregion

    #region Parts
    /// <summary>
    /// A boss body on the Enemy layer (kinematic, a 1.5 hit circle, animator, path agent), not knocked
    /// back or stunned by shots, that drops a crystal, remains and blood pools.
    /// </summary>
    static T Body<T>(GameObject go, float health) where T : EnemyBoss
    {
        go.layer = LayerMask.NameToLayer("Enemy");
        Drawn(go);
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        go.AddComponent<CircleCollider2D>().radius = 1.5f;
        go.AddComponent<Animator>();
        go.AddComponent<AIPath>().canSearch = false;
        go.AddComponent<Seeker>();
        T boss = go.AddComponent<T>();
        boss.health = health;
        boss.knockbackPowerResistance = 100f;
        Set(boss, "canBeStunned", false);
        boss.crystalDropChance = 100f;
        GameObject crystal = TestEnemies.Fx("Crystal").gameObject;
        Set(boss, "crystalPickups", new[] { crystal.AddComponent<Pickup>() });
        Set(boss, "crystalPickupChances", new[] { 100f });
        Set(boss, "deathRemainsFX", new[] { TestEnemies.Fx("Remains").gameObject });
        Set(boss, "bloodPool", TestEnemies.Fx("BloodPool").gameObject);
        Set(boss, "shadow", Part(go.transform, "Shadow").AddComponent<SpriteRenderer>());
        return boss;
    }

    /// <summary>Scene-placed: in the "Enemy" pool from the start; silent clips, no runtime materials.</summary>
    static T Placed<T>(T boss) where T : EnemyBoss
    {
        GameAssets.FillBlanks(boss);
        boss.originalMaterial = boss.tempMaterial = null;
        boss.gameObject.AddComponent<PreRuntimePoolItem>().poolName = "Enemy";
        return boss;
    }

    /// <summary>Animated parts (sprite, animator, the part's script), one child each.</summary>
    static SpriteRenderer[] Parts(GameObject boss, params Type[] scripts)
    {
        var renderers = new SpriteRenderer[scripts.Length];
        for (int i = 0; i < scripts.Length; i++)
        {
            GameObject part = Part(boss.transform, scripts[i].Name);
            renderers[i] = Drawn(part);
            part.AddComponent<Animator>();
            part.AddComponent(scripts[i]);
        }
        return renderers;
    }

    /// <summary>
    /// The controllers of the face, rod and limbs (Parts' first three): the face's and limbs' hurt
    /// clips end in their events; the rod's Attack trigger plays the attack state, then the recovery
    /// state, then idle.
    /// </summary>
    static void Clips(SpriteRenderer[] parts, float attack, float recovery, StateMachineBehaviour onAttack, StateMachineBehaviour onRecovery)
    {
        Animator face = parts[0].GetComponent<Animator>(), rod = parts[1].GetComponent<Animator>(), limbs = parts[2].GetComponent<Animator>();
        foreach (Animator animator in new[] { face, rod, limbs })
        {
            animator.AddState("Idle", 0f);
        }
        face.AddState("Hurt", 0.3f, "Hurt", "Idle").AddEvent(0.3f, "HurtFinished");
        limbs.AddState("Hurt", 0.3f, "Hurt", "Idle").AddEvent(0.3f, "RecoveredFromHurt");
        rod.AddState("Attack", attack, "Attack", "Recovery").AddBehaviour(onAttack);
        rod.AddState("Recovery", recovery, null, "Idle").AddBehaviour(onRecovery);
    }

    /// <summary>A plain enemy (sprite, no drops) on the Enemy layer.</summary>
    static GameObject Minion(GameObject go)
    {
        go.layer = LayerMask.NameToLayer("Enemy");
        go.AddComponent<SpriteRenderer>();
        Enemy enemy = TestEnemies.NoDrops(go.AddComponent<Enemy>());
        enemy.originalMaterial = enemy.tempMaterial = null;
        return go;
    }

    /// <summary>An enemy shot (TestEnemies') at 10 units a second for 0.6 s, counting its spawns.</summary>
    static TShot Shot<TShot>(string name) where TShot : EnemyProjectile
    {
        TShot shot = TestEnemies.Shot<TShot>(name, 10f);
        Set(shot, "lifetime", 0.6f);
        shot.gameObject.AddComponent<Fired>().kind = name;
        return shot;
    }

    /// <summary>A sprite renderer with the default sprite material.</summary>
    static SpriteRenderer Drawn(GameObject go)
    {
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sharedMaterial = new Material { name = "Sprites-Default" };
        return renderer;
    }

    static void Set(object target, string field, object value) => GameAssets.Set(target, field, value);
    #endregion
}

/// <summary>Counts the spawns of the shot it sits on, by kind, and keeps the last one.</summary>
public class Fired : MonoBehaviour
{
    static readonly Dictionary<string, int> counts = new Dictionary<string, int>();
    public static Transform Last;

    static Fired()
    {
        EngineLoop.Resetting += counts.Clear;
    }

    public string kind;

    void OnSpawned()
    {
        counts[kind] = Count(kind) + 1;
        Last = transform;
    }

    public static int Count(string kind) => counts.TryGetValue(kind, out int n) ? n : 0;
}
