// Stand-in for the A* pathfinding library: the path requester beside an AIPath (its `enabled` is all the game touches).
using UnityEngine;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
    }
}
