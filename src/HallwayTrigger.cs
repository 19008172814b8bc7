/*
 * Waits until every PlayerController in the scene is touching this open doorway. It then asks the
 * room navigator to switch rooms in this trigger's direction and moves every player to the
 * opposite side of the new room. Touching players are added to a list while the trigger is open
 * and removed whenever they leave. The trigger stays open until the whole group has arrived, and it
 * closes once it has fired, so it fires again only after something sets isOpen back to true.
 */
using System.Collections.Generic;
using UnityEngine;

public class HallwayTrigger : MonoBehaviour
{
    /// <summary>
    /// Each value is a single bit, but the switch below and RoomNavigator only match one direction,
    /// so None or a combined value moves no one.
    /// </summary>
    [System.Flags]
    public enum HallwayTriggerDirection
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        Top = 1 << 2,
        Bottom = 1 << 3
    }

    public bool isOpen;
    public HallwayTriggerDirection direction;

    /// <summary>
    /// Players in contact with the trigger. Contacts are added only while it is open, and exits are
    /// removed whether it is open or not, so no one who left counts as touching once it reopens.
    /// </summary>
    private List<PlayerController> playersTouching;
    
    void Awake()
    {
        playersTouching = new List<PlayerController>();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        PlayerController otherPlayer = collision.gameObject.GetComponent<PlayerController>();
        
        if (otherPlayer)
        {
            if (isOpen)
            {
                playersTouching.Add(otherPlayer);

                // Every active player is checked on each contact. With two players, the first
                // contact returns early, and the second one triggers the move.
                PlayerController[] players = FindObjectsOfType<PlayerController>();

                foreach(PlayerController player in players)
                {
                    if (!playersTouching.Contains(player))
                    {
                        return;
                    }
                }

                switch (direction)
                {
                    case HallwayTriggerDirection.Left:
                        GameCoordinator.Instance.roomNavigator.GoToNextRoom(HallwayTriggerDirection.Left);
                        foreach (PlayerController player in players)
                        {
                            // Leaving to the left places players at x = 14 in the next room,
                            // keeping their y so they come out level with where they entered.
                            player.transform.position = new Vector3(14, player.transform.position.y, 0);
                        }
                        break;
                    case HallwayTriggerDirection.Right:
                        GameCoordinator.Instance.roomNavigator.GoToNextRoom(HallwayTriggerDirection.Right);
                        foreach (PlayerController player in players)
                        {
                            player.transform.position = new Vector3(-14, player.transform.position.y, 0);
                        }
                        break;
                    case HallwayTriggerDirection.Top:
                        GameCoordinator.Instance.roomNavigator.GoToNextRoom(HallwayTriggerDirection.Top);
                        foreach (PlayerController player in players)
                        {
                            // Vertical exits use y = -10.5 going up and y = 9 going down, keeping
                            // each player's x.
                            player.transform.position = new Vector3(player.transform.position.x, -10.5f, 0);
                        }
                        break;
                    case HallwayTriggerDirection.Bottom:
                        GameCoordinator.Instance.roomNavigator.GoToNextRoom(HallwayTriggerDirection.Bottom);
                        foreach (PlayerController player in players)
                        {
                            player.transform.position = new Vector3(player.transform.position.x, 9, 0);
                        }
                        break;
                }

            }

            // Reached only after a room change or when already closed, because the early return
            // above skips it while some players are still missing.
            isOpen = false;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        PlayerController otherPlayer = collision.gameObject.GetComponent<PlayerController>();

        if (otherPlayer)
        {
            playersTouching.Remove(otherPlayer);
        }
    }
}
