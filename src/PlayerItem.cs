/*
 * Holds the owning player's id for an item, -1 by default.
 */
using UnityEngine;

public class PlayerItem : MonoBehaviour
{
    [HideInInspector]
    public int playerId = -1;
}
