/*
 * Base for actions that run when a room ends. Subclasses override PerformRoomEndAction and can
 * start TellRoomSpawnCoordinatorFinished, which waits timeAfterFinishedToReturnControl seconds and
 * then notifies the RoomSpawnCoordinator on the same GameObject.
 */
using System.Collections;
using UnityEngine;

public abstract class RoomEndBehavior : MonoBehaviour
{
    [Header("Room End")]
    [SerializeField] private float timeAfterFinishedToReturnControl = 1f;

    public virtual void PerformRoomEndAction() { }

    protected IEnumerator TellRoomSpawnCoordinatorFinished()
    {
        yield return new WaitForSeconds(timeAfterFinishedToReturnControl);
        GetComponent<RoomSpawnCoordinator>().FinishedRoomEndBehavior();
    }
}
