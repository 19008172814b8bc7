// Stand-in for the 2D lighting asset: a stopwatch on the engine's real (unscaled) time.
using UnityEngine;

public class TimerHelper
{
    float start;

    /// <summary>A timer started now.</summary>
    public static TimerHelper Create() => new TimerHelper { start = Time.unscaledTime };

    /// <summary>Milliseconds since Create or the last Reset.</summary>
    public double GetMillisecs() => (Time.unscaledTime - start) * 1000.0;

    public void Reset() => start = Time.unscaledTime;
}
