// Stand-in for the A* pathfinding library: the scene's pathfinding object (open ground, so scanning builds nothing).
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    /// <summary>The AstarPath of the loaded scene, set in its Awake.</summary>
    public static AstarPath active;

    static AstarPath()
    {
        EngineLoop.Resetting += () => active = null;
    }

    void Awake() => active = this;

    void OnDestroy()
    {
        if (active == this)
            active = null;
    }

    /// <summary>Rebuilds the graphs synchronously (there are none to build).</summary>
    public void Scan() { }
}
