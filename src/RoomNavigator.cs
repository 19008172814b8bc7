/*
 * Holds a floor's rooms in a grid indexed by x and y, keeps the current room active and publishes
 * it to GameCoordinator as activeRoom. StartFloor must run after rooms and currentRoom are set,
 * because it enables the starting room and registers this navigator with GameCoordinator.
 * GoToNextRoom then disables the current room, steps one cell in the given direction and enables
 * the room it lands on.
 */
using UnityEngine;

public class RoomNavigator : MonoBehaviour
{
    public RoomSpawnCoordinator[,] rooms;

    /// <summary>
    /// Right adds 1 to x and Top adds 1 to y; for example, going Left from (2, 3) lands on (1, 3).
    /// </summary>
    public Vector2Int currentRoom;

    public void StartFloor()
    {
        rooms[currentRoom.x, currentRoom.y].gameObject.SetActive(true);
        GameCoordinator.Instance.roomNavigator = this;
        GameCoordinator.Instance.activeRoom = rooms[currentRoom.x, currentRoom.y];
    }

    public void GoToNextRoom(HallwayTrigger.HallwayTriggerDirection direction)
    {
        rooms[currentRoom.x, currentRoom.y].gameObject.SetActive(false);

        switch (direction)
        {
            case HallwayTrigger.HallwayTriggerDirection.Right:
                currentRoom = new Vector2Int(currentRoom.x + 1, currentRoom.y);
                break;
            case HallwayTrigger.HallwayTriggerDirection.Left:
                currentRoom = new Vector2Int(currentRoom.x - 1, currentRoom.y);
                break;
            case HallwayTrigger.HallwayTriggerDirection.Top:
                currentRoom = new Vector2Int(currentRoom.x, currentRoom.y + 1);
                break;
            case HallwayTrigger.HallwayTriggerDirection.Bottom:
                currentRoom = new Vector2Int(currentRoom.x, currentRoom.y - 1);
                break;
            default:
                // Only single directions step to a new cell; any other value returns here.
                return;
        }

        // The grid is indexed without bounds checks, so a step off the grid throws
        // IndexOutOfRangeException, and every doorway must lead to an existing cell.
        rooms[currentRoom.x, currentRoom.y].gameObject.SetActive(true);
        GameCoordinator.Instance.activeRoom = rooms[currentRoom.x, currentRoom.y];
    }

    public void GoToPreviousRoom(HallwayTrigger.HallwayTriggerDirection direction)
    {

    }


}
