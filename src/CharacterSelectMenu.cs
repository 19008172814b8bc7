/*
 * Runs the two-player character select screen, where each Rewired player joins, switches between
 * the groom and the bride, and locks in a choice. PlayerJoined, SwappedCharacter, SelectCharacter
 * and BackButtonPressed are called from outside on player input, and all of them read and write
 * the same joined, selected and name fields, so the effect of each call depends on what the others
 * have already set. Both players can never lock the same character, and a portrait is dimmed when
 * its current pick clashes with the other player's locked one. A second select press after locking
 * starts the first floor, and pressing back with nothing locked returns to the main menu.
 * OnSpawned resets all of this state each time the menu appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class CharacterSelectMenu : GameMenu {
    [Header("Sprites")]

    [SerializeField]
    private Sprite groomSprite;

    [SerializeField]
    private Sprite brideSprite;

    /// <summary>
    /// Shown in place of the plain portrait once that character is locked in; BackButtonPressed
    /// swaps the plain sprite back.
    /// </summary>
    [SerializeField]
    private Sprite groomSpriteOutline;

    [SerializeField]
    private Sprite brideSpriteOutline;

    /// <summary>
    /// Portraits that OnSpawned sets before either player has joined.
    /// </summary>
    [SerializeField]
    private Sprite p1Sprite;

    [SerializeField]
    private Sprite p2Sprite;

    /// <summary>
    /// Ready prompt art; the choice always follows player 1's controller type, even when player 2
    /// makes the last selection.
    /// </summary>
    [SerializeField]
    private Sprite readyPromptMouse;

    [SerializeField]
    private Sprite readyPromptController;

    /// <summary>
    /// Control icons shown beside each joined player: keyboardImage when the joining controller is
    /// a keyboard or mouse, controllerImage otherwise.
    /// </summary>
    [SerializeField]
    private Sprite controllerImage;

    [SerializeField]
    private Sprite keyboardImage;

    [Header("UI")]

    [SerializeField]
    private Image player1Portrait;

    [SerializeField]
    private Image player2Portrait;

    [SerializeField]
    private GameObject player1JoinPrompt;

    [SerializeField]
    private GameObject player2JoinPrompt;

    /// <summary>
    /// Visible while that player is joined but not locked in; hidden on select and shown again on
    /// back.
    /// </summary>
    [SerializeField]
    private GameObject player1SelectObject;

    [SerializeField]
    private GameObject player2SelectObject;

    [SerializeField]
    private Image player1Control;

    [SerializeField]
    private Image player2Control;

    /// <summary>
    /// Shown only once every joined player has locked in; a new join or a back press hides it
    /// again.
    /// </summary>
    [SerializeField]
    private GameObject readyPrompt;

    [SerializeField]
    private Image readyPromptImage;

    [Header("Audio")]

    [SerializeField]
    private AudioClip selectClip;

    [SerializeField]
    private float selectClipVolume = 0.5f;

    [SerializeField]
    private AudioClip playerJoinClip;

    [SerializeField]
    private float playerJoinVolume = 0.5f;

    /// <summary>
    /// Set when player id 1 joins; it decides whether player 1 alone can start the game.
    /// </summary>
    private bool player2Joined;

    /// <summary>
    /// Locked-in flags. While one is set, SwappedCharacter ignores that player, and a further
    /// select press from them tries to start the game.
    /// </summary>
    private bool player1Selected;
    private bool player2Selected;

    /// <summary>
    /// Compared to tell which character a player holds, and passed on to
    /// PlayerInputManager.CharactersSelected.
    /// </summary>
    private const string kGroomString = "Groom";
    private const string kBrideString = "Bride";

    private const string kKeyboardMouseString = "Keyboard+Mouse";

    /// <summary>
    /// Each holds kGroomString or kBrideString once that player has joined, and string.Empty after
    /// OnSpawned.
    /// </summary>
    private string player1Name;
    private string player2Name;

    /// <summary>
    /// Stored when player 1 joins and read to choose the ready prompt sprite; null until player 1
    /// joins.
    /// </summary>
    private Controller player1Controller;

    /// <summary>
    /// Only ids 0 and 1 are handled; other ids do nothing. Player 1 always starts as the groom, and
    /// player 2 starts as whichever character player 1 does not currently hold.
    /// </summary>
    public void PlayerJoined(Player player, Controller controller) {
        if (player.id == 0) {
            player1Portrait.sprite = groomSprite;
            player1Portrait.gameObject.SetActive(true);
            player1Controller = controller;
            player1JoinPrompt.SetActive(false);
            player1SelectObject.SetActive(true);

            player1Control.enabled = true;

            // Keyboard and mouse both count as the keyboard layout for the control icon.
            if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse) {
                player1Control.sprite = keyboardImage;
            } else {
                player1Control.sprite = controllerImage;
            }

            player1Name = kGroomString;

            // Player 2 may have joined and locked the groom first.
            if (player2Selected && player1Name == player2Name) {
                player1Portrait.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            }

            AudioHandler.Instance.PlayClipAtLocation(playerJoinClip, player1Portrait.transform.position, playerJoinVolume, 1f);
        } else if (player.id == 1) {
            player2Joined = true;

            // Example: player 1 swapped to the bride, so player1Name is Bride and player 2 starts
            // as the groom. If player 1 has not joined yet, player1Name is empty, and player 2
            // also gets the groom.
            if (player1Name == kGroomString) {
                player2Portrait.sprite = brideSprite;
                player2Name = kBrideString;
            } else {
                player2Portrait.sprite = groomSprite;
                player2Name = kGroomString;
            }

            player2Portrait.gameObject.SetActive(true);
            player2JoinPrompt.SetActive(false);
            // The new second player has not locked in yet, so a ready prompt shown for a lone
            // player 1 is hidden.
            readyPrompt.SetActive(false);
            player2SelectObject.SetActive(true);

            player2Control.enabled = true;

            if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse) {
                player2Control.sprite = keyboardImage;
            } else {
                player2Control.sprite = controllerImage;
            }

            AudioHandler.Instance.PlayClipAtLocation(playerJoinClip, player2Portrait.transform.position, playerJoinVolume, 1f);
        }
    }

    /// <summary>
    /// Switches the character of a player who is not locked in. After the switch, the portrait is
    /// dimmed to half grey and half alpha if the other player has already locked the same
    /// character.
    /// </summary>
    public void SwappedCharacter(Player player) {
        if (player.id == 0 && !player1Selected) {
            MenuPresenter.Instance.PlayMenuSelect();

            if (player1Name == kGroomString) {
                player1Portrait.sprite = brideSprite;
                player1Name = kBrideString;
            } else {
                player1Portrait.sprite = groomSprite;
                player1Name = kGroomString;
            }

            // Example: player 2 locked Bride and player 1 switches from Groom to Bride, so player
            // 1's portrait turns grey until they switch back.
            if (player2Selected && player1Name == player2Name) {
                player1Portrait.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            } else {
                player1Portrait.color = Color.white;
            }

        } else if (player.id == 1 && !player2Selected) {
            MenuPresenter.Instance.PlayMenuSelect();

            if (player2Name == kGroomString) {
                player2Portrait.sprite = brideSprite;
                player2Name = kBrideString;
            } else {
                player2Portrait.sprite = groomSprite;
                player2Name = kGroomString;
            }

            if (player1Selected && player1Name == player2Name) {
                player2Portrait.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            } else {
                player2Portrait.color = Color.white;
            }
        }
    }

    /// <summary>
    /// A press from an unlocked player tries to lock their character, and a press from a locked
    /// player tries to start the game. Player 1 can start alone only if player 2 never joined;
    /// player 2 can start only once player 1 has also locked in.
    /// </summary>
    public void SelectCharacter(Player player) {
        if (player.id == 0) {
            if (player1Selected) {
                if (player2Joined) {
                    if (player2Selected) {
                        GoToFirstFloor();
                    }
                } else {
                    GoToFirstFloor();
                }
            } else {
                // Locking is refused with an error sound when the other player has already locked
                // the same character.
                if (player2Selected && player1Name == player2Name) {
                    Debug.Log("Can't select the same character.");
                    MenuPresenter.Instance.PlayMenuError();
                    return;
                }

                player1Selected = true;
                player1SelectObject.SetActive(false);

                // The outline sprite marks the portrait as locked.
                if (player1Name == kGroomString) {
                    player1Portrait.sprite = groomSpriteOutline;
                } else {
                    player1Portrait.sprite = brideSpriteOutline;
                }

                AudioHandler.Instance.PlayClipAtLocation(selectClip, player1Portrait.transform.position, selectClipVolume, 1f);

                // If player 2 is still choosing, their portrait is dimmed when it now clashes with
                // player 1's locked pick, or set back to white when it does not.
                if (player2Joined) {
                    if (player2Selected) {
                        readyPrompt.SetActive(true);
                        // The prompt art follows player 1's controller, which was stored in
                        // PlayerJoined.
                        if (player1Controller.type == ControllerType.Keyboard || player1Controller.type == ControllerType.Mouse) {
                            readyPromptImage.sprite = readyPromptMouse;
                        } else {
                            readyPromptImage.sprite = readyPromptController;
                        }
                    } else {
                        // Highlight P2 Portrait

                        if (player1Name == player2Name) {
                            player2Portrait.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                        } else {
                            player2Portrait.color = Color.white;
                        }
                    }
                } else {
                    // With no second player, player 1's lock alone is enough for the ready prompt.
                    readyPrompt.SetActive(true);
                    if (player1Controller.type == ControllerType.Keyboard || player1Controller.type == ControllerType.Mouse) {
                        readyPromptImage.sprite = readyPromptMouse;
                    } else {
                        readyPromptImage.sprite = readyPromptController;
                    }
                }
            }
        } else if (player.id == 1) {
            if (player2Selected) {
                if (player1Selected) {
                    GoToFirstFloor();
                }
            } else {
                if (player1Selected && player1Name == player2Name) {
                    Debug.Log("Can't select the same character.");
                    MenuPresenter.Instance.PlayMenuError();
                    return;
                }

                player2SelectObject.SetActive(false);

                if (player2Name == kGroomString) {
                    player2Portrait.sprite = groomSpriteOutline;
                } else {
                    player2Portrait.sprite = brideSpriteOutline;
                }

                player2Selected = true;
                AudioHandler.Instance.PlayClipAtLocation(selectClip, player2Portrait.transform.position, selectClipVolume, 1f);
                // With both players locked, the ready prompt is shown. Otherwise player 1's
                // portrait is dimmed if it clashes with player 2's new lock.
                if (player1Selected) {
                    readyPrompt.SetActive(true);
                    if (player1Controller.type == ControllerType.Keyboard || player1Controller.type == ControllerType.Mouse) {
                        readyPromptImage.sprite = readyPromptMouse;
                    } else {
                        readyPromptImage.sprite = readyPromptController;
                    }
                } else {
                    // Highlight P1 Portrait
                    player2SelectObject.SetActive(false);

                    if (player1Name == player2Name) {
                        player1Portrait.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                    } else {
                        player1Portrait.color = Color.white;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The Rewired system player always leaves straight to the main menu. For players 0 and 1, back
    /// first unlocks a locked choice, and with nothing locked it leaves the menu.
    /// </summary>
    public void BackButtonPressed(Player player) {
        if (player == ReInput.players.GetSystemPlayer()) {
            BackOutToMainMenu();
            return;
        }
        if (player.id == 0) {
            if (player1Selected) {
                player1Selected = false;
                player1SelectObject.SetActive(true);
                // Unlocking hides the ready prompt and sets the other portrait back to white,
                // because that portrait is only dimmed against a locked pick.
                readyPrompt.SetActive(false);
                player2Portrait.color = Color.white;
                if (player1Name == kGroomString) {
                    player1Portrait.sprite = groomSprite;
                } else {
                    player1Portrait.sprite = brideSprite;
                }
                MenuPresenter.Instance.PlayMenuBack(player1Portrait.transform.position);
            } else {
                BackOutToMainMenu();
            }
        } else if (player.id == 1) {
            if (player2Selected) {
                player2Selected = false;
                player2SelectObject.SetActive(true);
                readyPrompt.SetActive(false);
                player1Portrait.color = Color.white;
                if (player2Name == kGroomString) {
                    player2Portrait.sprite = groomSprite;
                } else {
                    player2Portrait.sprite = brideSprite;
                }
                MenuPresenter.Instance.PlayMenuBack(player2Portrait.transform.position);
            } else {
                BackOutToMainMenu();
            }
        }
    }

    /// <summary>
    /// Resets every flag, name, portrait and prompt to the state before anyone joined, so each
    /// showing of the menu starts fresh.
    /// </summary>
    private void OnSpawned() {
        player2Joined = false;

        player1Selected = false;
        player2Selected = false;

        player1Name = string.Empty;
        player2Name = string.Empty;

        player1Portrait.color = Color.white;
        player2Portrait.color = Color.white;

        player1Portrait.sprite = p1Sprite;
        player2Portrait.sprite = p2Sprite;

        player1Control.enabled = false;
        player2Control.enabled = false;

        player1Controller = null;

        player1JoinPrompt.SetActive(true);
        player2JoinPrompt.SetActive(true);
        player1SelectObject.SetActive(false);
        player2SelectObject.SetActive(false);

        readyPrompt.SetActive(false);

        StartFlashingText();

        StartCoroutine(StartCharacterSelect());
    }

    /// <summary>
    /// WaitForSecondsRealtime keeps the 0.1 second delay running even when Time.timeScale is zero.
    /// </summary>
    private IEnumerator StartCharacterSelect() {
        yield return new WaitForSecondsRealtime(0.1f);

        PlayerInputManager.Instance.StartCharacterSelect();
    }

    private void OnDespawned() {
        // Stops a pending StartCharacterSelect so it cannot run after the menu is despawned.
        StopAllCoroutines();
    }

    private void StartFlashingText() {

    }

    /// <summary>
    /// Removes this menu and passes both chosen names to PlayerInputManager; player2Name is empty
    /// when playing alone. It then loads the first entry of floorSceneNames through the loading
    /// screen.
    /// </summary>
    private void GoToFirstFloor() {
        MenuPresenter.Instance.DestroyMenu(this);

        PlayerInputManager.Instance.CharactersSelected(player1Name, player2Name);

        // Needs more than one scene in the build and at least one floor scene name; otherwise it
        // only logs an error.
        if (SceneManager.sceneCountInBuildSettings > 1 && GameCoordinator.Instance.floorSceneNames.Length > 0) {
            LoadingScreen.Instance.Show(GameCoordinator.Instance.floorSceneNames[0]);
        } else {
            Debug.LogError("No game scene to go to.");
        }
    }

    private void BackOutToMainMenu() {
        MenuPresenter.Instance.PlayMenuBack(new Vector3());

        // Backing out passes empty names rather than any partial picks.
        PlayerInputManager.Instance.CharactersSelected(string.Empty, string.Empty);

        MenuPresenter.Instance.DestroyMenu(this);
        MenuPresenter.Instance.OpenMainMenu();
    }
}
