/*
 * Opens a passage by disabling its Collider2D and closes it by enabling it, tagged with the
 * hallway direction it blocks.
 */
using UnityEngine;

public class RemoveableCollider : MonoBehaviour
{
    public HallwayTrigger.HallwayTriggerDirection direction;

    public void ToggleOpen(bool open)
    {
        gameObject.GetComponent<Collider2D>().enabled = !open;
    }
}
