/*
 * Enemy prefabs as the game's prefabs hold them, made in code: a body on the "Enemy" layer with a
 * solid collider, sprite, animator and the A* navigator trio, the Enemy (or a subclass) with empty
 * drop and remains lists and blank clips and materials; enemy shots; plain effects; crystals. Enemy
 * shots sit on a layer of their own that the collision matrix keeps apart from the default layer
 * (room walls, player shots), enemies, corpses and other enemy shots, so a ring fired from inside an
 * enemy leaves it. Shared with the boss tests.
 */
using Pathfinding;
using Pathfinding.RVO;
using PathologicalGames;
using UnityEngine;

public static class TestEnemies
{
    /// <summary>The (unnamed) layer of enemy shots.</summary>
    const int ShotLayer = 14;

    /// <summary>An enemy prefab of type T with the given base health; it drops nothing until Drops is called.</summary>
    public static T Enemy<T>(string name, float health = 3f) where T : Enemy
    {
        GameObject go = EngineLoop.CreatePrefab(name);
        go.layer = LayerMask.NameToLayer(typeof(Spawner).IsAssignableFrom(typeof(T)) ? "Spawner" : "Enemy");
        go.AddComponent<SpriteRenderer>().sharedMaterial = new Material { name = "Sprite" };
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        go.AddComponent<Animator>();
        go.AddComponent<Seeker>();
        AIPath path = go.AddComponent<AIPath>();
        path.canSearch = false;
        go.AddComponent<RVOController>();
        T enemy = go.AddComponent<T>();
        enemy.health = health;
        enemy.movementSpeed = 3f;
        return NoDrops(enemy);
    }

    /// <summary>An enemy with no drops or remains and blank clips and materials.</summary>
    public static T NoDrops<T>(T enemy) where T : Enemy
    {
        enemy.crystalDropChance = 0f;
        GameAssets.Set(enemy, "crystalPickups", new Pickup[0]);
        GameAssets.Set(enemy, "crystalPickupChances", new float[0]);
        GameAssets.Set(enemy, "deathRemainsFX", new GameObject[0]);
        GameAssets.FillBlanks(enemy);
        return enemy;
    }

    /// <summary>Adds a behaviour (or other part) to an enemy prefab, with blank clips and materials.</summary>
    public static B Add<B>(Component prefab) where B : Component
    {
        B part = prefab.gameObject.AddComponent<B>();
        GameAssets.FillBlanks(part);
        return part;
    }

    /// <summary>Drops: the chance (percent, 100 = one certain crystal) and one crystal kind.</summary>
    public static Pickup Drops(Enemy prefab, float chance)
    {
        GameObject go = EngineLoop.CreatePrefab("Crystal");
        go.AddComponent<SpriteRenderer>();
        Pickup crystal = go.AddComponent<Pickup>();
        crystal.pointValue = 10;
        crystal.currencyValue = 1;
        prefab.crystalDropChance = chance;
        GameAssets.Set(prefab, "crystalPickups", new[] { crystal });
        GameAssets.Set(prefab, "crystalPickupChances", new[] { 100f });
        return crystal;
    }

    /// <summary>An enemy shot prefab that flies at speed and stops at ProjectileWall.</summary>
    public static T Shot<T>(string name, float speed = 8f, float damage = 1f) where T : EnemyProjectile
    {
        GameObject go = EngineLoop.CreatePrefab(name);
        go.layer = ShotLayer;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        go.AddComponent<CircleCollider2D>().radius = 0.1f;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        T shot = go.AddComponent<T>();
        shot.damage = damage;
        GameAssets.Set(shot, "speed", speed);
        GameAssets.Set(shot, "wallHitLayer", (LayerMask)LayerMask.GetMask("ProjectileWall"));
        GameAssets.Set(shot, "wallHitFX", Fx("ShotHit").gameObject);
        foreach (string other in new[] { "Default", "Enemy", "Spawner", "Dead" })
        {
            Physics2D.IgnoreLayerCollision(ShotLayer, LayerMask.NameToLayer(other));
        }
        Physics2D.IgnoreLayerCollision(ShotLayer, ShotLayer);
        return shot;
    }

    /// <summary>A plain effect prefab (a sprite).</summary>
    public static Transform Fx(string name)
    {
        GameObject go = EngineLoop.CreatePrefab(name);
        go.AddComponent<SpriteRenderer>();
        return go.transform;
    }

    /// <summary>Spawns a prefab into a pool ("Enemy" by default) at (x, y).</summary>
    public static T Spawn<T>(T prefab, float x, float y, string pool = "Enemy") where T : Component
    {
        return PoolManager.Pools[pool].Spawn(prefab.transform, new Vector3(x, y, 0), Quaternion.identity).GetComponent<T>();
    }

    /// <summary>The instances of a prefab now spawned in a pool.</summary>
    public static int Count(string pool, Component prefab)
    {
        return PoolManager.Pools[pool].GetPrefabPool(prefab.transform).spawned.Count;
    }

    /// <summary>
    /// The room the run is in as far as deaths go (it numbers them for the blood pools); inactive,
    /// so it spawns nothing itself.
    /// </summary>
    public static RoomSpawnCoordinator Room()
    {
        GameObject go = new GameObject("Room");
        go.SetActive(false);
        RoomSpawnCoordinator room = go.AddComponent<RoomSpawnCoordinator>();
        GameCoordinator.Instance.activeRoom = room;
        return room;
    }
}
