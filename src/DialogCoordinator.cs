/*
 * Runs the game's conversations: shop talk with an NPC, timed boss lines, per-floor chat and the
 * closing scene. A start method picks a Dialogue array, opens a DialogBox through MenuPresenter
 * and shows entry 0. Between calls, currentDialogStep points at the next entry, so entry
 * currentDialogStep - 1 is the one on screen. An entry's trigger can open the shop choices menu or
 * chain timed boss lines through coroutines. Shop and closing talks hold player input in dialogue
 * mode through PlayerInputManager, and the shop's progress is saved with ES3.
 */
using System.Collections;
using UnityEngine;
using Rewired;
using yaSingleton;

[CreateAssetMenuAttribute(fileName = "DialogCoordinator", menuName = "Systems/DialogCoordinator")]
public class DialogCoordinator : Singleton<DialogCoordinator>
{
    public Dialogue[] shopIntroDialogue;
    public Dialogue[] shopNormalDialogue;

    public Dialogue[] floor1Dialogue;
    public Dialogue[] floor2Dialogue;
    public Dialogue[] floor3Dialogue;
    public Dialogue[] floor4Dialogue;

    public Dialogue[] peachBossDialogue;
    public Dialogue[] queenBossDialogue;
    public Dialogue[] kingBossDialogue;
    public Dialogue[] cakeBossDialogue;
    public Dialogue[] finalDialogue;

    /// <summary>
    /// 0 until the intro's shop trigger has been shown once, then 1 (saved under ShopDialogueStep).
    /// StartShopDialogue starts the intro for 0 and the normal lines for 1, and starts nothing for
    /// any other value.
    /// </summary>
    private int shopDialogueStep;

    private DialogBox dialogBox;
    private DialogChoicesMenu dialogChoicesMenu;

    /// <summary>
    /// Index of the next entry to show. Each start resets it to 0, and it is advanced right after
    /// every ShowNextDialogue call.
    /// </summary>
    private int currentDialogStep = 0;
    private Dialogue[] currentDialogue;

    private float dialogBoxStartingYPosition;

    /// <summary>
    /// Name color for the fixed confirmation prompts, which don't come from a Dialogue entry.
    /// </summary>
    private Color defaultColor = new Color(145f / 255f, 143f / 255f, 221f / 255f);

    /// <summary>
    /// Each boss starter overwrites this. A boss chain shows its next line after half of it and
    /// closes the box a full duration after the last line.
    /// </summary>
    private float bossDialogDuration = 5f;
    /// <summary>
    /// Every boss starter sets this false, so boss boxes open at the bottom.
    /// </summary>
    private bool bossDialogTop = false;

    private Player currentPlayer;
    private InteractableObject currentNpc;

    private bool completedFinalDialogue = false;

    protected override void Initialize()
    {
        base.Initialize();
        // A missing key means a fresh save, so the shop opens with its intro.
        shopDialogueStep = ES3.Load<int>("ShopDialogueStep", 0);
        currentDialogStep = 0;
        completedFinalDialogue = false;
    }

    public void StartShopDialogue(Player player, InteractableObject npc)
    {
        PlayerInputManager.Instance.StartDialogue(player);
        currentPlayer = player;
        currentNpc = npc;

        if (shopDialogueStep == 0)
        {
            StartDialogue(shopIntroDialogue, npc);
        }
        else if (shopDialogueStep == 1)
        {
            StartDialogue(shopNormalDialogue, npc);
        }
    }

    public void AdvanceDialogue()
    {
        // A press while text is still typing only completes it, so one press never skips past a
        // line that hasn't finished showing.
        if (!dialogBox.finishedShowingText)
        {
            dialogBox.FinishText();
        }
        else if (currentDialogStep >= currentDialogue.Length)
        {
            // Every entry has been shown. The closing scene sets the flag that ends
            // CheckForFinalInput, fades the cake and closes the box without ending dialogue input.
            // Any other dialogue closes the box and ends dialogue input mode.
            if (currentDialogue == finalDialogue)
            {
                completedFinalDialogue = true;
                FindObjectOfType<InfestedCake>().FadeOut();
                MenuPresenter.Instance.DestroyMenu(dialogBox);
            }
            else
            {
                MenuPresenter.Instance.DestroyMenu(dialogBox);
                PlayerInputManager.Instance.StopDialogue();
            }
        }
        else
        {
            // Show, then increment, which keeps the step one past the visible entry. E.g. with 3
            // entries, after the start shows entry 0, two presses show entries 1 and 2 and a third
            // closes the box (each press made once the text has finished typing).
            ShowNextDialogue();
            currentDialogStep++;
        }
    }

    public void Reset()
    {
        ES3.Save<int>("ShopDialogueStep", 0);
        shopDialogueStep = 0;

        // Stops the pending boss timers, the closing-scene input loop and any delayed input
        // changes started by this object.
        StopAllCoroutines();

        completedFinalDialogue = false;
    }

    private void StartDialogue(Dialogue[] dialogue, InteractableObject npc)
    {
        currentDialogStep = 0;
        // A missing or empty array ends dialogue input instead of opening a box.
        if (dialogue == null || dialogue.Length == 0)
        {
            Debug.LogError("No dialogue specified.");
            PlayerInputManager.Instance.StopDialogue();
            return;
        }

        dialogBox = MenuPresenter.Instance.OpenDialogBox();
        if (dialogBox == null)
        {
            Debug.LogError("Could not obtain instance of DialogBox to display.");
            PlayerInputManager.Instance.StopDialogue();
            return;
        }

        // Set what side it should be positioned on, if NPC, match with its position
        // Otherwise, base it off of boss dialog settings
        if (npc)
        {
            // A coordinate of exactly 0 counts as the upper half, which gives the bottom position.
            if (npc.transform.position.y < 0)
            {
                dialogBox.SetTopPosition();
            }
            else
            {
                dialogBox.SetBottomPosition();
            }
        }
        else
        {
            if (bossDialogTop)
            {
                dialogBox.SetTopPosition();
            }
            else
            {
                dialogBox.SetBottomPosition();
            }
        }

        // currentDialogue is replaced only after both checks pass, so a failed start leaves the
        // previous array in place with the step already at 0.
        currentDialogue = dialogue;
        ShowNextDialogue();
        currentDialogStep++;
    }

    private void ShowNextDialogue()
    {
        // A speaker named "player" (in any case) is replaced by the upper-cased character type of
        // the current player. Id 0 uses player 1's type and id 1 uses player 2's; any other id
        // shows PLAYER.
        if (currentDialogue[currentDialogStep].characterName.ToLower() == "player")
        {
            var name = string.Empty;
            if (currentPlayer.id == 0)
            {
                name = PlayerInputManager.Instance.player1CharacterType.ToUpper();
            }
            else if (currentPlayer.id == 1)
            {
                name = PlayerInputManager.Instance.player2CharacterType.ToUpper();
            }
            else
            {
                name = "PLAYER";
            }

            // The last argument is true only for entries with an empty trigger; triggered lines
            // pass false.
            dialogBox.ShowText(
                name,
                currentDialogue[currentDialogStep].characterDialogue,
                currentDialogue[currentDialogStep].nameColor,
                currentDialogue[currentDialogStep].trigger == string.Empty);
        }
        else
        {
            dialogBox.ShowText(
                currentDialogue[currentDialogStep].characterName,
                currentDialogue[currentDialogStep].characterDialogue,
                currentDialogue[currentDialogStep].nameColor,
                currentDialogue[currentDialogStep].trigger == string.Empty);
        }

        // Check for special triggers, such as opening the perk purchase menu
        if (currentDialogue[currentDialogStep].trigger.ToLower() == "shop")
        {
            // Trigger names match case-insensitively. If the choices menu can't be obtained, the
            // intro counter and the pause flag stay untouched.
            dialogChoicesMenu = MenuPresenter.Instance.OpenDialogChoicesMenu();
            if (dialogChoicesMenu == null)
            {
                Debug.LogError("Could not obtain instance of DialogChoicesMenu to display.");
                return;
            }

            // Only the intro advances the counter, and it is saved at once, so later visits start
            // the normal lines even after a restart.
            if (currentDialogue == shopIntroDialogue)
            {
                shopDialogueStep++;
                ES3.Save<int>("ShopDialogueStep", shopDialogueStep);
            }

            // Check which side this dialog is on, match it with its NPC
            if (currentNpc.transform.position.y < 0)
            {
                // The menu goes to the corner diagonally opposite the NPC. E.g. an NPC at (-3, -2)
                // gets bottom-right and one at (4, 1) gets top-left. A coordinate of exactly 0
                // counts as upper or right.
                if (currentNpc.transform.position.x < 0)
                {
                    dialogChoicesMenu.SetBottomRightPosition();
                }
                else
                {
                    dialogChoicesMenu.SetBottomLeftPosition();
                }
            }
            else
            {
                if (currentNpc.transform.position.x < 0)
                {
                    dialogChoicesMenu.SetTopRightPosition();
                }
                else
                {
                    dialogChoicesMenu.SetTopLeftPosition();
                }
            }

            // Cleared again by UnpauseDialogue when a floor talk starts.
            PlayerInputManager.Instance.dialoguePaused = true;
        }
        else if (currentDialogue[currentDialogStep].trigger.ToLower() == "boss")
        {
            // Boss lines chain themselves. Each boss-trigger entry schedules the next one after
            // half the duration, and the last closes the box after a full duration. E.g. duration
            // 6 with 3 entries shows them at 0, 3 and 6 seconds and closes the box at 12. A
            // following entry without the boss trigger ends the chain.
            if(currentDialogue.Length > (currentDialogStep + 1))
            {
                StartCoroutine(ShowNextBossDialogAfter(bossDialogDuration / 2));
            }
            else
            {
                StartCoroutine(DismissDialogBoxAfterTime(bossDialogDuration));
            }
        }
    }

    private IEnumerator DismissDialogBoxAfterTime(float time)
    {
        yield return new WaitForSeconds(time);

        MenuPresenter.Instance.DestroyMenu(dialogBox);
    }

    private IEnumerator ShowNextBossDialogAfter(float time)
    {
        yield return new WaitForSeconds(time);

        // Same show-then-increment order as AdvanceDialogue. The wait uses scaled time, so the
        // chain holds while Time.timeScale is 0.
        ShowNextDialogue();
        currentDialogStep++;
    }

    public void DismissDialogChoices(bool showPerkMenu)
    {
        // Closes both menus. Choosing the perk menu keeps dialogue input mode on; otherwise input
        // mode ends after a short delay.
        MenuPresenter.Instance.DestroyMenu(dialogBox);
        MenuPresenter.Instance.DestroyMenu(dialogChoicesMenu);

        if (showPerkMenu)
        {
            MenuPresenter.Instance.OpenPerkMenu();
        }
        else
        {
            StartCoroutine(ResetPlayerInput());
        }
    }

    public void ResumeDialogue()
    {
        // Opens a fresh box, shows the last displayed entry again with its speaker name as stored,
        // and reopens the choices menu.
        dialogBox = MenuPresenter.Instance.OpenDialogBox();

        ShowLastDialog();

        dialogChoicesMenu = MenuPresenter.Instance.OpenDialogChoicesMenu();
    }

    public void ShowPerkPurchaseConfirmation()
    {
        // The price grows with each purchase: perkCrystalCost + perksPurchased *
        // extraPerkCrystalCost. With the defaults, after two purchases that is 50 + 2 * 50 = 150.
        // The color tag is rich text rendered by the box.
        dialogBox.ShowText(
                "NIVA",
                "Awaken a Power Card for <color=#87CEFA>" + (GameCoordinator.Instance.perkCrystalCost + (PerkContainer.Instance.perksPurchased * GameCoordinator.Instance.extraPerkCrystalCost)) + "</color> Minerals?",
                defaultColor,
                false);
    }

    public void ShowWarpConfirmation()
    {
        dialogBox.ShowText(
                "NIVA",
                "Convert <color=#87CEFA>" + GameCoordinator.Instance.warpCrystalCost + "</color> Minerals into warp energy to travel to the next floor?",
                defaultColor,
                false);
    }

    public void ShowHintPurchaseConfirmation()
    {
        dialogBox.ShowText(
                "NIVA",
                "Reveal the identity of a Power Card for <color=#87CEFA>" + GameCoordinator.Instance.hintCrystalCost + "</color> Minerals?",
                defaultColor,
                false);
    }

    public void ShowLastDialog()
    {
        // At step 0 no entry has been displayed yet, so nothing is shown.
        if (currentDialogStep > 0)
        {
            dialogBox.ShowText(
                currentDialogue[currentDialogStep - 1].characterName,
                currentDialogue[currentDialogStep - 1].characterDialogue,
                currentDialogue[currentDialogStep - 1].nameColor,
                false);
        }
    }

    public void ShowPeachDialog(float duration)
    {
        // Each boss starter stores its duration, places the box at the bottom and passes no NPC,
        // so StartDialogue uses the boss position.
        bossDialogDuration = duration;
        bossDialogTop = false;
        StartDialogue(peachBossDialogue, null);
    }

    public void ShowQueenDialog(float duration)
    {
        bossDialogDuration = duration;
        bossDialogTop = false;
        StartDialogue(queenBossDialogue, null);
    }

    public void ShowKingDialog(float duration)
    {
        bossDialogDuration = duration;
        bossDialogTop = false;
        StartDialogue(kingBossDialogue, null);
    }

    public void ShowCakeDialog(float duration)
    {
        bossDialogDuration = duration;
        bossDialogTop = false;

        // Picks the Rewired player for the first active controller, so "player" lines resolve a
        // name. If neither controller is active, the previous currentPlayer stays.
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            currentPlayer = ReInput.players.Players[0];
        }
        else if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            currentPlayer = ReInput.players.Players[1];
        }

        StartDialogue(cakeBossDialogue, null);
    }

    public void ShowFloor1TalkDialogue()
    {
        // Swaps the shop lines for this floor's lines inside the box that is already open. The
        // choices menu closes, the pause clears after 0.1 s of real time, and entry 0 shows
        // without reopening or repositioning the box.
        MenuPresenter.Instance.DestroyMenu(dialogChoicesMenu);

        StartCoroutine(UnpauseDialogue());

        currentDialogStep = 0;
        currentDialogue = floor1Dialogue;
        ShowNextDialogue();
        currentDialogStep++;
    }

    public void ShowFloor2TalkDialogue()
    {
        // Same sequence as the floor 1 talk, using floor2Dialogue.
        MenuPresenter.Instance.DestroyMenu(dialogChoicesMenu);

        StartCoroutine(UnpauseDialogue());

        currentDialogStep = 0;
        currentDialogue = floor2Dialogue;
        ShowNextDialogue();
        currentDialogStep++;
    }

    public void ShowFloor3TalkDialogue()
    {
        MenuPresenter.Instance.DestroyMenu(dialogChoicesMenu);

        StartCoroutine(UnpauseDialogue());

        currentDialogStep = 0;
        currentDialogue = floor3Dialogue;
        ShowNextDialogue();
        currentDialogStep++;
    }

    public void ShowFloor4TalkDialogue()
    {
        MenuPresenter.Instance.DestroyMenu(dialogChoicesMenu);

        StartCoroutine(UnpauseDialogue());

        currentDialogStep = 0;
        currentDialogue = floor4Dialogue;
        ShowNextDialogue();
        currentDialogStep++;
    }

    public void ShowFinalDialogue()
    {
        // Cleared before the input loop starts; if a previous finish had left it true, the loop
        // would exit at once.
        completedFinalDialogue = false;
        StartDialogue(finalDialogue, null);
        StartCoroutine(CheckForFinalInput());
    }

    private IEnumerator CheckForFinalInput()
    {
        // Checks every frame and passes any button press from any controller to AdvanceDialogue,
        // until AdvanceDialogue reaches the end and sets the flag.
        while(!completedFinalDialogue)
        {
            if (ReInput.controllers.GetAnyButtonDown())
            {
                AdvanceDialogue();
            }

            yield return null;
        }
    }

    private IEnumerator UnpauseDialogue()
    {
        // Real-time wait, so it still elapses while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(0.1f);

        PlayerInputManager.Instance.dialoguePaused = false;
    }

    private IEnumerator ResetPlayerInput()
    {
        yield return new WaitForSecondsRealtime(0.1f);

        // Ends dialogue input mode after 0.1 s of unscaled time.
        PlayerInputManager.Instance.StopDialogue();
    }
}
