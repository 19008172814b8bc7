// Stand-in for UnityEngine.EventSystems.MoveDirection: the navigation directions.
namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }
}
