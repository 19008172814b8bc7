/*
 * Shows an interact prompt while at least one InteractableChecker has registered as in range, and
 * passes the checker list to PlayerInputManager whenever it changes. Checkers register and
 * unregister through SetPlayerInteracting and RemovePlayerInteracting. Update then hides the
 * prompt during dialogue and picks its sprite from the player of the most recently added checker.
 * Interact hands the pressing player to DialogCoordinator to open the shop dialogue.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
    [SerializeField] private GameObject interactPrompt;
    [SerializeField] private Sprite keyboardKeySprite;

    private List<InteractableChecker> checkersInRange;
    /// <summary>
    /// Set on add or remove, so PlayerInputManager is updated once per change rather than every
    /// frame.
    /// </summary>
    private bool checkersChanged;
    private SpriteRenderer interactSpriteRenderer;
    
    private void Awake()
    {
        checkersInRange = new List<InteractableChecker>();
        interactSpriteRenderer = interactPrompt.GetComponent<SpriteRenderer>();
    }

    public void SetPlayerInteracting(InteractableChecker player)
    {
        // The Contains check keeps each checker in the list only once.
        if (!checkersInRange.Contains(player))
        {
            checkersInRange.Add(player);
            checkersChanged = true;
        }
    }

    public void RemovePlayerInteracting(InteractableChecker player)
    {
        if (checkersInRange.Contains(player))
        {
            checkersInRange.Remove(player);
            checkersChanged = true;
        }
    }

    private void Update()
    {
        if (checkersInRange.Count > 0)
        {
            interactPrompt.SetActive(!PlayerInputManager.Instance.dialogueInProgress);

            if (checkersChanged)
            {
                PlayerInputManager.Instance.SetCheckersInRange(checkersInRange, this);
                checkersChanged = false;
            }

            if (interactPrompt.activeInHierarchy)
            {
                // The last list entry is the most recently added checker, so that player's
                // mouse-aim setting decides which sprite branch runs.
                if (checkersInRange[checkersInRange.Count - 1].GetComponentInParent<PlayerController>().setLookDirectionByMousePosition)
                {
                    interactSpriteRenderer.sprite = keyboardKeySprite;
                }
                else
                {
                    bool spriteChanged = interactSpriteRenderer.sprite != keyboardKeySprite;
                    interactSpriteRenderer.sprite = keyboardKeySprite;
                    if (keyboardKeySprite && spriteChanged)
                    {
                        // Turning the prompt off and on in one frame runs its OnDisable and
                        // OnEnable handlers again, once for each change of sprite.
                        interactPrompt.SetActive(false);
                        interactPrompt.SetActive(true);
                    }
                }
            }
        }
        else
        {
            // With no checkers in range, the prompt is hidden and this object's registration is
            // cleared every frame.
            interactPrompt.SetActive(false);
            PlayerInputManager.Instance.RemoveCheckersForObject(this);
        }
    }

    public void Interact(Rewired.Player player)
    {
        DialogCoordinator.Instance.StartShopDialogue(player, this);
    }
}
