// Shared test base: a fresh engine, a save folder of the test's own, and frames of a fixed length.
using System;
using System.IO;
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
        EngineLoop.RethrowExceptions = true;
    }

    /// Runs frames of a fixed length for that many seconds of real time.
    protected static void Run(float seconds) => EngineLoop.Run(seconds, Step);

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }
}
