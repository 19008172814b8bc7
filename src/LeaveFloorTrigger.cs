/*
 * An exit that, once every PlayerController in the scene has touched it, stores each active
 * player's health and super countdown in GameCoordinator and asks it to load the next floor. Each
 * time it is enabled it places an arrow prefab two units below itself, rotated 90 degrees about z.
 * The touching list fills on contact and empties on separation, so the floor changes only when the
 * whole group is at the exit together.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaveFloorTrigger : MonoBehaviour
{
    [Tooltip("Arrow prefab.")]
    [SerializeField] private Transform arrowPrefab;

    private List<PlayerController> playersTouching;

    private void Awake()
    {
        playersTouching = new List<PlayerController>();
    }

    private void OnEnable()
    {
        float arrowDirection = 90f;
        Vector2 arrowPosition = new Vector2(0f, -2);
        Instantiate(arrowPrefab, new Vector3(transform.position.x + arrowPosition.x, transform.position.y + arrowPosition.y, transform.position.z), Quaternion.Euler(new Vector3(0, 0, arrowDirection)));
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        PlayerController otherPlayer = collision.gameObject.GetComponent<PlayerController>();
        // Any collider is added here; a non-player adds a null entry, which never matches a player
        // in the check below.
        playersTouching.Add(otherPlayer);

        PlayerController[] players = FindObjectsOfType<PlayerController>();

        // Returns until every player found in the scene is in the touching list.
        foreach (PlayerController player in players)
        {
            if (!playersTouching.Contains(player))
            {
                return;
            }
        }

        // Save the health of existing players
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            // Only players that exist and are active are saved, so an absent player's saved values
            // keep whatever they held before.
            GameCoordinator.Instance.savedPlayer1Health = GameCoordinator.Instance.player1.GetComponent<PlayerHealth>().currentHealth;
            GameCoordinator.Instance.savedPlayer1Super = GameCoordinator.Instance.player1.GetComponent<PlayerSuper>().superCountdown;
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.savedPlayer2Health = GameCoordinator.Instance.player2.GetComponent<PlayerHealth>().currentHealth;
            GameCoordinator.Instance.savedPlayer2Super = GameCoordinator.Instance.player2.GetComponent<PlayerSuper>().superCountdown;
        }

        GameCoordinator.Instance.GoToNextFloor(true);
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
