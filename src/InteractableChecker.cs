/*
 * The player's interaction sensor: a trigger collider on a child of the player. Entering the
 * trigger of an InteractableObject registers this checker with it (SetPlayerInteracting), which
 * shows the prompt and hands the checker list to PlayerInputManager; leaving it unregisters
 * (RemovePlayerInteracting). The objects in range are remembered so that a checker switched off
 * while inside, e.g. when its player dies, also leaves them, as no exit callback comes then.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractableChecker : MonoBehaviour
{
    private List<InteractableObject> objectsInRange;

    private void Awake()
    {
        objectsInRange = new List<InteractableObject>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        InteractableObject interactable = collision.GetComponentInParent<InteractableObject>();

        if (interactable)
        {
            interactable.SetPlayerInteracting(this);

            if (!objectsInRange.Contains(interactable))
            {
                objectsInRange.Add(interactable);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        InteractableObject interactable = collision.GetComponentInParent<InteractableObject>();

        if (interactable)
        {
            interactable.RemovePlayerInteracting(this);
            objectsInRange.Remove(interactable);
        }
    }

    private void OnDisable()
    {
        foreach (InteractableObject interactable in objectsInRange)
        {
            // An object destroyed meanwhile compares equal to null and is skipped.
            if (interactable)
            {
                interactable.RemovePlayerInteracting(this);
            }
        }

        objectsInRange.Clear();
    }
}
