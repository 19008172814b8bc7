// Shared test base: a fresh engine, a save folder of the test's own, a fixed random sequence, frames
// of a fixed length, the players' controllers, the inspector's view of fields and the game's damage
// call.
using System;
using System.IO;
using Rewired;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected const float Step = 1f / 60f;
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        EngineLoop.Reset();
        UnityEngine.Random.InitState(12345);
        EngineLoop.RethrowExceptions = true;
    }

    /// Runs frames of a fixed length for that many seconds of real time.
    protected static void Run(float seconds) => EngineLoop.Run(seconds, Step);

    protected static Player P1 => ReInput.players.GetPlayer(0);
    protected static Player P2 => ReInput.players.GetPlayer(1);

    /// Runs frames until done holds, for that many seconds at most, and asserts that it does.
    protected static void RunUntil(Func<bool> done, float seconds = 3f)
    {
        for (float time = 0; time < seconds && !done(); time += Step)
        {
            EngineLoop.Frame(Step);
        }
        Assert.True(done());
    }

    /// Whether the animator plays that state of its controller.
    protected static bool InState(Animator animator, string state) =>
        animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer." + state);

    /// Sets a field as the inspector does.
    protected static void Set(object target, string field, object value) => GameAssets.Set(target, field, value);

    /// Reads a field as the inspector shows it, private and inherited ones too.
    protected static T Get<T>(object target, string field) => TestWorld.Get<T>(target, field);

    /// The game's damage call, as a shot of that player with no knockback would make it.
    protected static void Hit(Enemy enemy, float damage, int playerId = 0) =>
        enemy.ReceiveDirectDamage(damage, enemy.transform.position, Quaternion.identity, Vector2.zero, 0f, 0f, true, playerId);

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }
}
