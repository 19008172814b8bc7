/*
 * A floor as its scene holds it, made in code: template rooms (a doorway, a removable wall and a
 * hallway on each side), a boss room (its boss, the floor exit and the wall before it), and the
 * object carrying FloorGenerator and RoomNavigator, with the pathfinding object every room scans.
 */
using System;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Dir = HallwayTrigger.HallwayTriggerDirection;

public static class TestFloor
{
    static readonly Dir[] Sides = { Dir.Left, Dir.Right, Dir.Top, Dir.Bottom };
    static Transform arrow;

    /// <summary>The arrow prefab rooms and the floor exit place at an open way out.</summary>
    static Transform Arrow => arrow ? arrow : (arrow = EngineLoop.CreatePrefab("Arrow").transform);

    /// <summary>The one arrow placed in the scene (at an open doorway or the floor exit).</summary>
    public static Transform ShownArrow() => UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "Arrow(Clone)");

    /// <summary>The centre of a side's doorway in a room; the players arrive just inside it.</summary>
    static Vector3 Door(Dir side)
    {
        return side switch
        {
            Dir.Left => new Vector3(-15, 0),
            Dir.Right => new Vector3(15, 0),
            Dir.Top => new Vector3(0, 10),
            _ => new Vector3(0, -11.5f),
        };
    }

    /// <summary>
    /// A template room with no enemies: on each side a removable wall in the doorway, the doorway
    /// trigger one unit out and the hallway enemies come in from two units out.
    /// </summary>
    public static RoomSpawnCoordinator Room(string name, Dir entries, Dir exits, int difficulty = 0)
    {
        GameObject go = EngineLoop.CreatePrefab(name);
        foreach (Dir side in Sides)
        {
            Vector3 door = Door(side);
            Vector3 outward = door.normalized;
            Vector2 size = side == Dir.Left || side == Dir.Right ? new Vector2(1, 4) : new Vector2(4, 1);

            GameObject wall = Part(go.transform, side + " Wall", door);
            wall.AddComponent<BoxCollider2D>().size = size;
            wall.AddComponent<RemoveableCollider>().direction = side;

            GameObject doorway = Part(go.transform, side + " Doorway", door + outward);
            doorway.AddComponent<BoxCollider2D>().size = size;
            doorway.AddComponent<HallwayTrigger>().direction = side;

            Hallway hallway = Part(go.transform, side + " Hallway", door + outward * 2).AddComponent<Hallway>();
            GameAssets.Set(hallway, "location", Enum.Parse<Hallway.HallwayLocation>(side.ToString()));
        }

        RoomSpawnCoordinator room = go.AddComponent<RoomSpawnCoordinator>();
        room.entryWays = entries;
        room.exitHallways = exits;
        room.roomDifficulty = difficulty;
        GameAssets.Set(room, "arrowPrefab", Arrow);
        GameAssets.Set(room, "timeUntilStart", 1f);
        Enemies(room, null, 0, 0, default);
        GameAssets.FillBlanks(room);
        return room;
    }

    /// <summary>
    /// One enemy type, count of them in all; as many at once as the difficulty, which climbs from
    /// startDifficulty along the curve (seconds, difficulty).
    /// </summary>
    public static void Enemies(RoomSpawnCoordinator room, Enemy enemy, int count, int startDifficulty, Vector2Int curve)
    {
        bool any = enemy != null;
        GameAssets.Set(room, "enemyPrefabs", any ? new[] { enemy } : new Enemy[0]);
        GameAssets.Set(room, "startDifficultyAndSimultaneousSpawnCount", any ? new[] { new Vector2Int(0, 1) } : new Vector2Int[0]);
        GameAssets.Set(room, "numberOfEnemiesToSpawn", any ? new[] { count } : new int[0]);
        GameAssets.Set(room, "difficultyCurveStartValue", startDifficulty);
        GameAssets.Set(room, "difficultyCurveValues", any ? new[] { curve } : new Vector2Int[0]);
    }

    /// <summary>
    /// The boss room: the boss `boss` builds under it (a plain one by default), the floor exit past
    /// the top doorway (hidden until the boss is dead) and the top wall it opens. The bars come
    /// 0.5 s into the intro; the intro and death times are the class's own (5 s, 8 s).
    /// </summary>
    public static RoomSpawnCoordinator BossRoom(Dir entries, Func<Transform, EnemyBoss> boss = null)
    {
        RoomSpawnCoordinator room = Room("Boss Room", entries, Dir.None);
        GameAssets.Set(room, "boss", (boss ?? PlainBoss)(room.transform));

        GameObject exit = Part(room.transform, "Floor Exit", Door(Dir.Top) + new Vector3(0, 1));
        exit.SetActive(false);
        BoxCollider2D exitCollider = exit.AddComponent<BoxCollider2D>();
        exitCollider.size = new Vector2(4, 1);
        GameAssets.Set(exit.AddComponent<LeaveFloorTrigger>(), "arrowPrefab", Arrow);

        FloorBossBehavior behaviour = room.gameObject.AddComponent<FloorBossBehavior>();
        GameAssets.Set(behaviour, "floorTransitionCollider", exitCollider);
        GameAssets.Set(behaviour, "turnOffColliders", new[] { Wall(room, Dir.Top) });
        GameAssets.Set(behaviour, "delayBeforeShowingBars", 0.5f);
        return room;
    }

    /// <summary>A plain boss placed in the room (it joins the "Enemy" pool when the room starts).</summary>
    static EnemyBoss PlainBoss(Transform room)
    {
        GameObject body = Part(room, "Boss", new Vector3(0, 5));
        body.layer = LayerMask.NameToLayer("Enemy");
        body.AddComponent<SpriteRenderer>();
        body.AddComponent<Rigidbody2D>();
        body.AddComponent<BoxCollider2D>();
        EnemyBoss boss = TestEnemies.NoDrops(body.AddComponent<EnemyBoss>());
        body.AddComponent<PreRuntimePoolItem>().poolName = "Enemy";
        return boss;
    }

    /// <summary>
    /// The floor object (FloorGenerator and RoomNavigator) given its rooms, woken as a scene
    /// wakes it; the pathfinding object too when the scene has none.
    /// </summary>
    public static RoomNavigator Floor(RoomSpawnCoordinator start, RoomSpawnCoordinator preBoss, RoomSpawnCoordinator boss, int middleRoomCount, params RoomSpawnCoordinator[] others)
    {
        if (!AstarPath.active)
        {
            new GameObject("Pathfinding").AddComponent<AstarPath>();
        }
        GameObject go = new GameObject("Floor");
        go.SetActive(false);
        FloorGenerator generator = go.AddComponent<FloorGenerator>();
        GameAssets.Set(generator, "startRoom", start);
        GameAssets.Set(generator, "preBossRoom", preBoss);
        GameAssets.Set(generator, "bossRoom", boss);
        GameAssets.Set(generator, "otherRooms", others);
        GameAssets.Set(generator, "middleRoomCount", middleRoomCount);
        RoomNavigator navigator = go.AddComponent<RoomNavigator>();
        go.SetActive(true);
        return navigator;
    }

    /// <summary>The collider of a room's removable wall on that side.</summary>
    public static Collider2D Wall(RoomSpawnCoordinator room, Dir side)
    {
        return Array.Find(room.GetComponentsInChildren<RemoveableCollider>(), w => w.direction == side).GetComponent<Collider2D>();
    }

    /// <summary>A child object at that local position.</summary>
    public static GameObject Part(Transform parent, string name, Vector3 position = default)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }
}
