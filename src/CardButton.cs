/*
 * A card button in the perk menu. It starts face-down, flips to show a perk, and can flip back.
 * What a click does depends on which mode PlayerInputManager reports: status, hint or level-up. A
 * click plays the "Clicked" animation, and the animator later calls FlipAnimationFinished or
 * UnflipAnimationFinished to move the card on. The card then either collects the perk and shrinks
 * the menu to itself, or shows the name and unflips. OnEnable clears every flag and the perk, so
 * SetPerk has to run after the card is enabled. LateUpdate swaps the card face to the perk icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Perk perk;

    [SerializeField] private AudioClip clickSound;
    [SerializeField] private float clickSoundVolume = 0.3f;
    [SerializeField] private Image goldBorderImage;

    /// <summary>
    /// Face-down sprite read in Awake; OnEnable puts it back.
    /// </summary>
    private Sprite originalSprite;

    private Button button;

    private bool perkCollected;
    private bool animationFinished;
    private bool unflipAnimationFinished;
    private bool buttonClicked;
    private bool unflipInProgress;
    private bool reducedToOneButton;
    /// <summary>
    /// Cleared by InitialSelect for a single selection, then set again by OnSelect.
    /// </summary>
    private bool playSelectSound = true;

    /// <summary>
    /// Stores the perk and reports whether it is already in collectedPerkList. Only a collected
    /// perk can show the gold border.
    /// </summary>
    public bool SetPerk(Perk perk)
    {
        this.perk = perk;
        if(PerkContainer.Instance.collectedPerkList.Contains(this.perk))
        {
            perkCollected = true;

            // A negative result from HasMatchTwoBonus leaves the border hidden, as does a perk
            // without matchTwoBonus.
            if(this.perk.matchTwoBonus && PerkContainer.Instance.HasMatchTwoBonus(this.perk.matchTwoBonus.matchTwoType) >= 0) // Already has this type
            {
                goldBorderImage.gameObject.SetActive(true);
            }
        }

        return perkCollected;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering selects the button, so mouse and keyboard both reach OnSelect.
        GetComponent<Button>().Select();
    }

    public void OnPointerExit(PointerEventData eventData)
    {   
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Skips the sound for one selection after InitialSelect, then turns it back on so later
        // selections play it.
        if(playSelectSound)
        {
            MenuPresenter.Instance.PlayMenuSelect();
        }
        else
        {
            playSelectSound = true;
        }

        // perkCollected alone does not skip; the card must also have finished flipping.
        if(animationFinished && perkCollected)
        {
            // We skip the highlight here because they've been flipped through,
            // so this would just make the screen look odd.
            return;
        }

        ShowHighlight(true);

        // In status mode, only collected cards show their name; the rest show "???".
        if(PlayerInputManager.Instance.statusInProgress)
        {
            if(perkCollected)
            {
                FindObjectOfType<PerkMenu>().ShowText(perk.perkName);
            }
            else
            {
                FindObjectOfType<PerkMenu>().ShowText("???");
            }
        }   
    }

    public void OnDeselect(BaseEventData eventData)
    {
        ShowHighlight(false);
    }

    /// <summary>
    /// Works as an ordered chain of early returns. Status mode is handled first. Then comes closing
    /// a reduced, collected card, then starting an unflip, then blocking repeat clicks. Only a card
    /// that passes all of these is clicked.
    /// </summary>
    public void ClickedButton()
    {
        // In status mode the first click on a collected card shrinks the menu to it, and the
        // second click rebuilds the perk menu.
        if(PlayerInputManager.Instance.statusInProgress)
        {
            if(!perkCollected)
            {
                MenuPresenter.Instance.PlayMenuError();
                return;
            }

            if(buttonClicked)
            {
                // User selected the perk they had not collected, cancel out
                MenuPresenter.Instance.DestroyMenu(GetComponentInParent<PerkMenu>());
                MenuPresenter.Instance.OpenPerkMenu();
                MenuPresenter.Instance.PlayMenuBack(Vector3.zero);
            }
            else
            {
                buttonClicked = true;
                MenuPresenter.Instance.PlayMenuClick();
                GetComponentInParent<PerkMenu>().ReduceToOneButton(this);
            }

            return;
        }

        // Once the card is collected and alone, a click closes the menu.
        if(animationFinished && perkCollected && reducedToOneButton)
        {
            FindObjectOfType<PerkMenu>().CancelPressed();
            return;
        }

        // A card that flipped in hint or level-up mode but was not collected is flipped back.
        // unflipInProgress stops further clicks until UnflipAnimationFinished.
        if(!perkCollected && animationFinished && !unflipAnimationFinished && !unflipInProgress)
        {
            if(PlayerInputManager.Instance.hintInProgress || PlayerInputManager.Instance.levelUpInProgress)
            {
                GetComponent<Animator>().SetTrigger("Unflip");
                unflipInProgress = true;
                return;        
            }
        }

        // Collected or already clicked cards play the error sound, unless an unflip is running.
        if(perkCollected || buttonClicked)
        {
            if(!unflipInProgress)
            {
                MenuPresenter.Instance.PlayMenuError();
                return;
            }
        }

        // During an unflip, clicks return with no sound and no state change.
        if(unflipInProgress) // Fix random bug
        {
            return;
        }

        // A valid first click plays the flip animation and leaves only this card interactable.
        buttonClicked = true;
        AudioHandler.Instance.PlayClipAtLocation(clickSound, Vector3.zero, clickSoundVolume, 1f, false);
        GetComponent<Animator>().SetTrigger("Clicked");
        FindObjectOfType<PerkMenu>().ReduceToOneInteractable(this);
    }

    /// <summary>
    /// Called when the flip animation ends. In hint mode, or in level-up mode before any hint flip,
    /// it only shows the name and does not collect. Otherwise it adds the perk and, 0.5 real
    /// seconds later, shrinks the menu to this card.
    /// </summary>
    public void FlipAnimationFinished()
    {
        animationFinished = true;

        if(PlayerInputManager.Instance.hintInProgress)
        {
            FindObjectOfType<PerkMenu>().ShowText(perk.perkName);
            return;
        }
        else if(PlayerInputManager.Instance.levelUpInProgress && !FindObjectOfType<PerkMenu>().hasFlippedHint)
        {
            FindObjectOfType<PerkMenu>().ShowText(perk.perkName);
            return;
        }

        // Can confirm the perk was collected!
        PerkContainer.Instance.AddPerk(perk);

        // Also makes LateUpdate keep the perk icon on the card.
        perkCollected = true;
        if(this.perk.matchTwoBonus && PerkContainer.Instance.HasMatchTwoBonus(this.perk.matchTwoBonus.matchTwoType) >= 0) // Already has this type
        {
            goldBorderImage.gameObject.SetActive(true);
        }

        StartCoroutine(RemoveOtherButtons());
    }

    /// <summary>
    /// Called when the unflip animation ends. Clearing animationFinished stops LateUpdate from
    /// forcing the icon. Hint mode then closes the menu after 0.5 seconds.
    /// </summary>
    public void UnflipAnimationFinished()
    {
        unflipAnimationFinished = true;
        animationFinished = false;
        unflipInProgress = false;

        if(PlayerInputManager.Instance.hintInProgress)
        {
            StartCoroutine(CancelHint());
        }
        else if(PlayerInputManager.Instance.levelUpInProgress)
        {
            // In level-up mode every card becomes clickable again. hasFlippedHint makes the next
            // flip in level-up mode collect the perk.
            FindObjectOfType<PerkMenu>().MakeAllInteractable();
            buttonClicked = false;
            FindObjectOfType<PerkMenu>().hasFlippedHint = true;
        }
    }

    /// <summary>
    /// Selects the card without the select sound.
    /// </summary>
    public void InitialSelect()
    {
        playSelectSound = false;
        GetComponent<Button>().Select();
    }

    ///////////////////////////
    // Private
    ///////////////////////////

    private void Awake()
    {
        button = GetComponent<Button>();
        originalSprite = button.image.sprite;
    }

    /// <summary>
    /// Resets every flag, the sprite and the border, so a card that is enabled again starts
    /// face-down and unclicked.
    /// </summary>
    private void OnEnable()
    {
        button.interactable = true;
        button.image.sprite = originalSprite;
        perkCollected = false;
        animationFinished = false;
        unflipAnimationFinished = false;
        perk = null;
        buttonClicked = false;
        unflipInProgress = false;
        reducedToOneButton = false;
        goldBorderImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// perk must be set whenever animationFinished or perkCollected is true, because its icon is
    /// read here every frame.
    /// </summary>
    private void LateUpdate()
    {
        // The crazy code around this is to update front of card sprite once the animation finished.
        // The animation finished event prefers to run in LateUpdate, but we need this to work in Update for
        // the update loop, so doing it when animationFinished = true and not doing it in Update.
        if(animationFinished || perkCollected)
        {
            if(!unflipInProgress)
            {
                // Writes the sprite only when it differs, so the image is not reassigned each
                // frame.
                if(button.image.sprite != perk.perkIconSprite)
                {
                    button.image.sprite = perk.perkIconSprite;
                }
            }
        }
    }

    private IEnumerator CancelHint()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay still runs while game time
        // is scaled or paused.
        yield return new WaitForSecondsRealtime(0.5f);
        FindObjectOfType<PerkMenu>().CancelPressed();
    }

    private IEnumerator RemoveOtherButtons()
    {
        // reducedToOneButton is set before the menu shrinks, so a later click takes the close path
        // in ClickedButton.
        yield return new WaitForSecondsRealtime(0.5f);
        reducedToOneButton = true;
        GetComponentInParent<PerkMenu>().ReduceToOneButton(this);
    }

    /// <summary>
    /// One shared SelectionImage is moved onto the selected card; deselecting any card hides it.
    /// </summary>
    private void ShowHighlight(bool shouldShow)
    {
        if(shouldShow)
        {
            MenuPresenter.Instance.SelectionImage.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        }

        MenuPresenter.Instance.SelectionImage.SetActive(shouldShow);
    }

    /// <summary>
    /// In status mode, cancel always goes to the menu; in hint mode it goes only after the flip has
    /// finished.
    /// </summary>
    public void CancelPressed()
    {
        if(PlayerInputManager.Instance.statusInProgress)
        {
            FindObjectOfType<PerkMenu>().HandleStatusCancel();
        }
        else if(PlayerInputManager.Instance.hintInProgress && animationFinished)
        {
            FindObjectOfType<PerkMenu>().CancelPressed();
        }
    }
}
