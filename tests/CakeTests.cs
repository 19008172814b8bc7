// Defending the cake from fruit.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test here builds a cake with two health pips. Spawned fruit bite it, and the checks cover
/// the pips, the time scale, the game-over menu and the player's controls.
/// </summary>
public class CakeTests : GameTest
{
    [Fact]
    public void FruitHeadsForTheCakeEachTakesAPipAndTheLastOneEndsTheGame()
    {
        PlayerController groom = TestWorld.StartRun();
        Sprite on = new Sprite { name = "on" }, off = new Sprite { name = "off" };
        GameObject go = new GameObject("Cake");
        // The cake stays inactive while its pip renderers and on/off sprites are set by field
        // name. Its own setup then only runs once those fields are filled.
        go.SetActive(false);
        go.transform.position = new Vector3(6f, -4f, 0f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
        Cake cake = go.AddComponent<Cake>();
        SpriteRenderer[] pips = { new GameObject("Pip").AddComponent<SpriteRenderer>(), new GameObject("Pip").AddComponent<SpriteRenderer>() };
        GameAssets.Set(cake, "healthSpriteRenderers", pips);
        GameAssets.Set(cake, "healthOn", on);
        GameAssets.Set(cake, "healthOff", off);
        go.SetActive(true);

        Fruit prefab = TestEnemies.Enemy<Fruit>("Apple");
        GameAssets.Set(prefab, "canCollideWithCake", true);
        Pickup crystal = TestEnemies.Drops(prefab, 100f);
        MoveTowardsTarget chase = TestEnemies.Add<MoveTowardsTarget>(prefab);
        // A 100-second wait before any random detour keeps each fruit on its chase for the whole
        // two-second bite.
        GameAssets.Set(chase, "timeUntilRandomMovement", 100f);

        Fruit first = Bite(prefab);
        // The fruit is sent half a unit below the cake's centre, so (6, -4) becomes (6, -4.5).
        Assert.Equal(new Vector3(6f, -4.5f, 0f), first.GetComponent<Pathfinding.AIPath>().destination);
        Assert.Equal(LayerMask.NameToLayer("Dead"), first.gameObject.layer);
        Assert.Equal(new[] { on, off }, pips.Select(pip => pip.sprite));
        // A fruit that bites the cake counts as dead but not as a kill. Its 100% crystal drop and
        // any score stay at zero.
        Assert.Equal(0, GUIContainer.Instance.ScoreGUI.leftPointValue);
        Assert.Equal(0, TestEnemies.Count("Extra", crystal));
        Assert.Equal(1f, Time.timeScale);

        // With two pips, the second bite empties the last one. That stops time, opens one
        // game-over menu and takes controls away from the player.
        Bite(prefab);
        Assert.Equal(new[] { off, off }, pips.Select(pip => pip.sprite));
        Assert.Equal(0f, Time.timeScale);
        Assert.Single(Object.FindObjectsOfType<GameOverMenu>());
        Assert.False(groom.controlsEnabled);

        // A further bite after the game is over must not open a second menu.
        cake.receiveFruitDamage();
        Run(0.5f);
        Assert.Single(Object.FindObjectsOfType<GameOverMenu>());
        // Unpausing is what gives control back; the game-over state alone does not.
        groom.GameUnpaused();
        Assert.True(groom.controlsEnabled);
    }

    /// <summary>Sends a fruit from above the cake and runs until it has hit it.</summary>
    static Fruit Bite(Fruit prefab)
    {
        // The fruit starts at (6, -1), three units above the cake at (6, -4), and has two seconds
        // to reach it.
        Fruit fruit = TestEnemies.Spawn(prefab, 6f, -1f);
        RunUntil(() => fruit.hasDied, 2f);
        return fruit;
    }
}
