/*
 * Checks that a pooled effect with DestroyAfterTime goes back to its pool only after scaled time
 * passes, so stopped time never counts toward its lifetime.
 */
using PathologicalGames;
using UnityEngine;
using Xunit;

public class PooledEffectTests : GameTest
{
    [Fact]
    public void AnEffectGoesBackToItsPoolAfterItsTimeAndNotWhileTimeIsStopped()
    {
        SpawnPool extra = new GameObject("Extra").AddComponent<SpawnPool>();
        GameObject effect = EngineLoop.CreatePrefab("Puff");
        effect.AddComponent<DestroyAfterTime>();

        Transform puff = PoolManager.Pools["Extra"].Spawn(effect.transform, Vector3.zero, Quaternion.identity);
        Time.timeScale = 0;
        Run(2f);
        Assert.True(extra.IsSpawned(puff));

        Time.timeScale = 1;
        Run(0.9f);
        Assert.True(extra.IsSpawned(puff));
        // 1.1 s of scaled time in all, so the lifetime lies between 0.9 and 1.1 s.
        Run(0.2f);
        Assert.False(extra.IsSpawned(puff));
        Assert.False(puff.gameObject.activeSelf);
    }
}
