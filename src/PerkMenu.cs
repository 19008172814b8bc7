/*
 * Shows a grid of perk cards and drives the choice among them in four modes read from
 * PlayerInputManager: status viewing, hint, level-up and a plain perk gain. Awake shuffles the
 * serialized perk list once, and each spawn hands that list to DisplayPerks, which fills the grid
 * children in order and picks the card to focus. ReduceToOneInteractable, MakeAllInteractable and
 * ReduceToOneButton narrow the grid; the last one shows the chosen perk's details and applies its
 * heart-container or fire-while-dashing effect. Update polls for input, and CancelPressed ends
 * whichever mode is active and returns the menu to MenuPresenter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class PerkMenu : GameMenu
{
    [SerializeField] private CardButton cardButtonPrefab;
    [SerializeField] private Text perkNameText;
    [SerializeField] private Text perkDescriptionText;
    [SerializeField] private Text selectPerkText;
    [SerializeField] private Text matchTwoNameText;
    [SerializeField] private Text matchTwoDescriptionText;
    [SerializeField] private GridLayoutGroup grid;
    /// <summary>
    /// Shuffled in place by Reset, so its order sets which perk each grid slot shows.
    /// </summary>
    [SerializeField] private List<Perk> tempPerkList;
    [SerializeField] private Image perkDetailBackgroundImage;
    public bool hasFlippedHint;

    /// <summary>
    /// Fisher-Yates shuffle. Unity's integer Random.Range excludes its upper bound, so randomIndex
    /// runs from i to Count - 1. With three perks and i = 0, any of the three can be swapped into
    /// slot 0, and the last pass can only swap a perk with itself.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < tempPerkList.Count; i++)
        {
            Perk temp = tempPerkList[i];
            int randomIndex = Random.Range(i, tempPerkList.Count);
            tempPerkList[i] = tempPerkList[randomIndex];
            tempPerkList[randomIndex] = temp;
        }
    }

    private void Awake()
    {
        Reset();
    }

    private void OnSpawned()
    {
        perkNameText.enabled = false;
        perkDescriptionText.enabled = false;
        matchTwoNameText.enabled = false;
        matchTwoDescriptionText.enabled = false;
        hasFlippedHint = false;
        perkDetailBackgroundImage.enabled = false;

        // The first mode that is set wins, in the order status, hint, level-up.
        if (PlayerInputManager.Instance.statusInProgress)
        {
            selectPerkText.text = string.Empty; // leave blank because it responds to UICancel via HandleStatusCancel() called in Update() instead of CheckForAnyButton()
        } else if (PlayerInputManager.Instance.hintInProgress)
        {
            selectPerkText.text = "PICK A CARD TO REVEAL ITS IDENTITY";
        } else if (PlayerInputManager.Instance.levelUpInProgress)
        {
            selectPerkText.text = "FIRST, WHICH CARD DO YOU WANT TO REVEAL?";
        } else // gaining a new perk via ExperiencePrizeRoomUnlockable
        {
            selectPerkText.text = "AWAKEN A CARD TO ACQUIRE ITS POWER";
        }

        // The same shuffled list is shown on every spawn; its order changes only when Reset is
        // called again.
        DisplayPerks(tempPerkList);
    }

    private void OnDespawned()
    {
        // Hides every card; DisplayPerks makes each one active again on the next spawn.
        foreach (Transform child in grid.transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        CheckForAnyButton();
    }

    /// <summary>
    /// perkList needs at least as many entries as the grid has children, since slot i takes
    /// perkList[i]; extra entries are ignored. Example: if SetPerk returns false, true, true for
    /// three cards, status mode focuses the second card and any other mode focuses the first.
    /// </summary>
    public void DisplayPerks(List<Perk> perkList)
    {
        Button interactableButton = null;

        if (EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
        int i = 0;
        foreach (Transform child in grid.transform)
        {
            Perk perk = perkList[i];
            child.gameObject.SetActive(true);
            CardButton cardButton = child.GetComponent<CardButton>();
            bool perkSet = cardButton.SetPerk(perk);

            if (PlayerInputManager.Instance.statusInProgress)
            {
                // it's definitely the first perk we've been given in a statusInProgress cutscene so of course it's in our perkDict
                // if it's the first perk in a statusInProgress cutscene we want to select it
                // this changes if the first perk's interactable = true because we checked the perk in an unlockedPerkList, but we want to keep it selected only if it remains false
                if (perkSet && interactableButton == null)
                {
                    interactableButton = cardButton.GetComponent<Button>();
                }
            }
            else
            {
                // a perk will be false if it needs to be selected in a levelUpInProgress scenario, but we do not we want to select that button yet
                // interactableButton == true keeps it null until we get the first perk we want to select
                if (!perkSet && interactableButton == null)
                {
                    interactableButton = cardButton.GetComponent<Button>();
                }
            }
            i++;
        }

        // if there are no interactableButtons, just select the first button
        if (interactableButton == null)
        {
            // Needs the grid to have at least one child.
            interactableButton = grid.transform.GetChild(0).GetComponent<Button>();
        }

        StartCoroutine(SelectButton(interactableButton));
    }

    /// <summary>
    /// Only blocks interaction; the other cards stay visible, unlike ReduceToOneButton, which
    /// deactivates them.
    /// </summary>
    public void ReduceToOneInteractable(CardButton button)
    {
        foreach (Transform child in grid.transform)
        {
            if (child.GetComponent<CardButton>() != button)
            {
                child.GetComponent<Button>().interactable = false;
            }
        }
    }

    public void MakeAllInteractable()
    {
        foreach (Transform child in grid.transform)
        {
            child.GetComponent<Button>().interactable = true;
        }
        // In level-up mode this follows the reveal step, so the prompt moves on to choosing which
        // card to awaken.
        if (PlayerInputManager.Instance.levelUpInProgress)
        {
            selectPerkText.text = "NOW, WHICH CARD'S POWER DO YOU WANT TO AWAKEN?";
        }
    }

    public void ReduceToOneButton(CardButton button)
    {
        foreach (Transform child in grid.transform)
        {
            if (child.GetComponent<CardButton>() != button)
            {
                child.gameObject.SetActive(false);
            }
        }

        // Once the detail text is enabled, CheckForAnyButton treats the menu as showing details:
        // any button closes it, or in status mode UICancel returns to the grid.
        MenuPresenter.Instance.SelectionImage.SetActive(false);
        perkNameText.text = button.perk.perkName;
        perkDescriptionText.text = button.perk.perkDescription;
        perkNameText.enabled = true;
        perkDescriptionText.enabled = true;

        // matchTwoBonus
        if (button.perk.matchTwoBonus)
        {
            matchTwoNameText.text = "MATCH-TWO BONUS:";
            matchTwoNameText.enabled = true;
            matchTwoDescriptionText.text = button.perk.matchTwoBonus.matchTwoDescription;
            matchTwoDescriptionText.enabled = true;

            Color matchTwoColor = matchTwoDescriptionText.color;
            // Full alpha when PerkContainer reports the match-two bonus (a result of 0 or more),
            // and alpha 0.25 otherwise. Only alpha changes; the colour keeps its RGB.
            if (PerkContainer.Instance.HasMatchTwoBonus(button.perk.matchTwoBonus.matchTwoType) >= 0)
            {
                matchTwoDescriptionText.color = new Color(matchTwoColor.r, matchTwoColor.g, matchTwoColor.b, 1f);
            }
            else
            {
                matchTwoDescriptionText.color = new Color(matchTwoColor.r, matchTwoColor.g, matchTwoColor.b, 0.25f);
            }
        }

        selectPerkText.text = "PRESS ANY BUTTON TO CONTINUE";

        // In status mode the card is only being viewed, so health is not raised. Otherwise each
        // PlayerHealth gains perkTypeValue in both maximum and current health.
        if (!PlayerInputManager.Instance.statusInProgress && button.perk.perkType == Perk.PerkType.HeartContainer)
        {
            PlayerHealth[] playerHealths = FindObjectsOfType<PlayerHealth>();
            foreach (PlayerHealth playerHealth in playerHealths)
            {
                playerHealth.IncrementMaxHealth(button.perk.perkTypeValue);
                playerHealth.IncrementHealth(button.perk.perkTypeValue, false, false);
            }
        }

        // This flag is set on every PlayerController whatever the mode.
        if (button.perk.perkType == Perk.PerkType.FireWhileDashing)
        {
            PlayerController[] playerControllers = FindObjectsOfType<PlayerController>();
            foreach (PlayerController playerController in playerControllers)
            {
                playerController.canFireWhileDashing = true;
            }
        }

        perkDetailBackgroundImage.enabled = true;
    }

    /// <summary>
    /// Only the first matching mode among dialogue, status and level-up is ended. In every case the
    /// menu then plays the back sound, hides the selection image and is destroyed.
    /// </summary>
    public void CancelPressed()
    {
        if (PlayerInputManager.Instance.dialogueInProgress)
        {
            DialogCoordinator.Instance.ResumeDialogue();
            PlayerInputManager.Instance.hintInProgress = false;

            if (PerkContainer.Instance.hasAllPerks)
            {
                PerkContainer.Instance.ResetExperienceBar();
            }
        }
        else if (PlayerInputManager.Instance.statusInProgress) 
        {
            PlayerInputManager.Instance.statusInProgress = false;
            Time.timeScale = 1;
            if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
            {
                GameCoordinator.Instance.player1.GameUnpaused();
            }
            if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
            {
                GameCoordinator.Instance.player2.GameUnpaused();
            }
        }
        else if (PlayerInputManager.Instance.levelUpInProgress)
        {
            PlayerInputManager.Instance.levelUpInProgress = false;
            PerkContainer.Instance.ResetExperienceBar();
            GameCoordinator.Instance.activeRoom.DoneWithPerkSelection();

            // Unlike the status branch, time is restored through GameCoordinator after 0.1 rather
            // than by setting Time.timeScale here.
            GameCoordinator.Instance.UnpauseAfterTime(0.1f);
        }
        MenuPresenter.Instance.PlayMenuBack();
        MenuPresenter.Instance.SelectionImage.SetActive(false);
        MenuPresenter.Instance.DestroyMenu(this);
    }

    public void ShowText(string text)
    {
        selectPerkText.text = text.ToUpper();
    }

    /// <summary>
    /// Waits in real time so it still completes while Time.timeScale is 0, and the null check
    /// covers a button that was never found.
    /// </summary>
    private IEnumerator SelectButton(Button button)
    {
        yield return new WaitForSecondsRealtime(0.01f);
        if (button)
        {
            button.GetComponent<CardButton>().InitialSelect();
        }
    }

    private void CheckForAnyButton()
    {
        // Status mode listens only for UICancel. Other modes close on any button from any
        // controller, but only after a card's details are showing.
        if (PlayerInputManager.Instance.statusInProgress)
        {
            HandleStatusCancel();
        } 
        else if (perkNameText.isActiveAndEnabled && ReInput.controllers.GetAnyButtonDown())
        {
            CancelPressed();
        }
    }

    /// <summary>
    /// Player 1 is checked first and player 2 only in two-player games; one press from either is
    /// enough.
    /// </summary>
    public void HandleStatusCancel()
	{
        bool cancelButtonPressed = false;

        Player player1 = ReInput.players.GetPlayer(0);
        if (player1.GetButtonDown("UICancel"))
        {
            cancelButtonPressed = true;
        } 
        else if (GameCoordinator.Instance.isTwoPlayer)
        {
            Player player2 = ReInput.players.GetPlayer(1);
            if (player2.GetButtonDown("UICancel"))
            {
                cancelButtonPressed = true;
            }
        }

        if (cancelButtonPressed)
        {
            // From the detail view, cancel reopens a fresh perk menu to return to the grid instead
            // of ending status mode.
            if (perkNameText.isActiveAndEnabled)
            {
                MenuPresenter.Instance.DestroyMenu(this);
                MenuPresenter.Instance.OpenPerkMenu();
                MenuPresenter.Instance.PlayMenuBack();
            } else
            {
                CancelPressed();
            }
        }
    }
}
