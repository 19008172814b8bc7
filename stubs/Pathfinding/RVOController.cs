// Stand-in for the A* pathfinding library: local avoidance between agents (no effect here; priority is kept).
using UnityEngine;

namespace Pathfinding.RVO
{
    public class RVOController : MonoBehaviour
    {
        /// <summary>How strongly others give way to this agent, 0 to 1.</summary>
        public float priority = 0.5f;
    }
}
